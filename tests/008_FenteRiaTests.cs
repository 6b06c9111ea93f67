using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using FenteRia;
using Mango.Serialization;
using Xunit;

namespace Tests
{
    public class FenteRiaTests
    {
        internal static string TempDir()
        {
            return Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
        }

        public class Graph : IMangoSerializable
        {
            public void Serialize(Serializer ser)
            {
                ser.Serialize(Grid, "Grid");
                ser.Serialize(Names, "Names");
                ser.Serialize(Counts, "Counts");
                ser.Serialize(Point, "Point");
                ser.Serialize(Flags, "Flags");
            }

            public void Deserialize(Serializer ser)
            {
                Grid = ser.Deserialize<double[,]>("Grid");
                Names = ser.Deserialize<List<string>>("Names");
                Counts = ser.Deserialize<Dictionary<string, int>>("Counts");
                Point = ser.Deserialize<PointD_3D>("Point");
                Flags = ser.Deserialize<bool[]>("Flags");
            }

            public double[,] Grid;
            public List<string> Names;
            public Dictionary<string, int> Counts;
            public PointD_3D Point;
            public bool[] Flags;
        }

        [Fact]
        public void SerializerRoundTripsAnObjectGraphAndDeepCopies()
        {
            var graph = new Graph
            {
                Grid = new double[,] { { 1.5, -2 }, { 3, 4.25 }, { 0, 1e-9 } },
                Names = new List<string> { "a", "b c" },
                Counts = new Dictionary<string, int> { { "x", 1 }, { "y", -7 } },
                Point = new PointD_3D(1, 2, 3),
                Flags = new[] { true, false, true },
            };
            var path = Path.Combine(TempDir(), "graph.xml");
            Serializer.SerializeToFile(path, graph, "graph");
            var back = Serializer.DeserializeFromFile<Graph>(path, "graph");
            var copy = (Graph)Serializer.DeepCopyOf(graph);

            foreach (var g in new[] { back, copy })
            {
                Assert.Equal(graph.Grid, g.Grid);
                Assert.Equal(graph.Names, g.Names);
                Assert.Equal(graph.Counts, g.Counts);
                Assert.Equal(graph.Point, g.Point);
                Assert.Equal(graph.Flags, g.Flags);
            }
            Assert.NotSame(graph.Grid, copy.Grid);
            Assert.NotSame(graph.Names, copy.Names);
        }

        [Fact]
        public void SerializerReadsALargePrimitiveArrayInChunks()
        {
            var data = Enumerable.Range(0, 100000).Select(i => (ushort)(i * 7)).ToArray();
            var path = Path.Combine(TempDir(), "big.xml");
            Serializer.SerializeToFile(path, data, "big");
            Assert.Equal(data, Serializer.DeserializeFromFile<ushort[]>(path, "big"));
        }

        [Fact]
        public void LogInitWritesToTheFileItsConfigNames()
        {
            var dir = TempDir();
            var logFile = Path.Combine(dir, "out.log");
            var config = Path.Combine(dir, "NLog.config");
            File.WriteAllText(config,
                "<nlog xmlns=\"http://www.nlog-project.org/schemas/NLog.xsd\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\">" +
                "<targets><target xsi:type=\"File\" name=\"f\" fileName=\"" + logFile + "\" /></targets>" +
                "<rules><logger name=\"*\" minlevel=\"Debug\" writeTo=\"f\" /></rules></nlog>");
            Log.Init(config);
            Log.TraceInformation("hello {0}", "log");
            Log.Flush();
            Assert.Contains("hello log", File.ReadAllText(logFile));
        }

        [Fact]
        public void ReaderWriterLockKeepsASecondWriterOutUntilRelease()
        {
            var path = Path.Combine(TempDir(), "lock.xml");
            var first = new ReaderWriterLock(path, id: "first");
            var second = new ReaderWriterLock(path, id: "second");
            Assert.True(first.AcquireWrite());
            Assert.False(second.AcquireWrite(1, 3));
            Assert.False(second.AcquireRead(1, 3));
            first.Release();
            Assert.True(second.AcquireWrite(1, 3));
            second.Release();
        }

        [Fact]
        public void ArrayPoolHandsAFreedBufferBackButTheDummyNever()
        {
            var pool = new ArrayPool<int>();
            var a = pool.Alloc(16);
            pool.Free(a);
            Assert.Same(a, pool.Alloc(16));
            Assert.NotSame(a, pool.Alloc(16));

            var dummy = new DummyArrayPool<int>();
            var d = dummy.Alloc(16);
            dummy.Free(d);
            Assert.NotSame(d, dummy.Alloc(16));
        }

        [Fact]
        public void DelaunayOfFivePointsGivesFourTriangles()
        {
            var points = new[] { new PointD(0, 0), new PointD(10, 0), new PointD(10, 10), new PointD(0, 10), new PointD(5, 4) };
            var triangulation = new DelaunayTriangulation<PointD>(points, p => p);
            Assert.Equal(4, triangulation.Triangles.Count);
            Assert.True(triangulation.Triangles.All(t => t.IncludesVertex(points[4])));
        }

        [Fact]
        public void RectanglesAndRangesIntersectWithClosedBounds()
        {
            Assert.True(new Range<int>(1, 2).IntersectsWith(new Range<int>(2, 3)));
            Assert.False(new Range<int>(1, 2).IntersectsWith(new Range<int>(3, 4)));
            Assert.True(new Range<int>(0, 10).IntersectsWith(new Range<int>(3, 4)));
            Assert.Throws<ArgumentException>(() => new Range<int>(2, 1));

            var a = new RectangleD(0, 0, 4, 4);
            Assert.Equal(new RectangleD(2, 1, 2, 3), RectangleD.IntersectWith(a, new RectangleD(2, 1, 5, 5)));
            Assert.Equal(RectangleD.Empty, RectangleD.IntersectWith(a, new RectangleD(5, 5, 1, 1)));
        }

        [Fact]
        public void SegmentsAreEqualWhicheverWayRound()
        {
            var a = new PointD(0, 0);
            var b = new PointD(1, 2);
            Assert.Equal(new SegmentD<PointD>(a, b), new SegmentD<PointD>(b, a));
            Assert.NotEqual(new SegmentD<PointD>(a, b), new SegmentD<PointD>(a, new PointD(2, 1)));
        }
    }
}
