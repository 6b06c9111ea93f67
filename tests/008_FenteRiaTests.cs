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
            // A generic argument whose name holds commas (List<int>) is read back whole.
            var nested = new Dictionary<string, List<int>> { { "k", new List<int> { 1, 2 } } };
            Serializer.SerializeToFile(path, nested, "nested");
            Assert.Equal(nested, Serializer.DeserializeFromFile<Dictionary<string, List<int>>>(path, "nested"));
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
        public void TriangleWithZFollowsASteepPlane()
        {
            // On the steep plane z = 2x - y, the point (3, 4) lies at height 2.
            var triangle = new TriangleWithZ<PointD_3D>(new[] { new PointD_3D(0, 0, 0), new PointD_3D(10, 0, 20), new PointD_3D(0, 10, -10) });
            Assert.Equal(2.0, triangle.PlaceOnPlane(new PointD(3, 4)), 9);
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

        public class Item : IMangoSerializable
        {
            public int Value;
            public virtual void Serialize(Serializer ser) { ser.Serialize(Value, "Value"); }
            public virtual void Deserialize(Serializer ser) { Value = ser.Deserialize<int>("Value"); }
        }

        [MangoSerialization(SerializeAs = "FenteRiaTests.Special")]
        public class SpecialItem : Item
        {
            public string Label;
            public override void Serialize(Serializer ser) { base.Serialize(ser); ser.Serialize(Label, "Label"); }
            public override void Deserialize(Serializer ser) { base.Deserialize(ser); Label = ser.Deserialize<string>("Label"); }
        }

        public class Holder : IMangoSerializable
        {
            public Item First, Second, Special, Missing;
            public FileAttributes Flags;
            public int? Maybe;

            public void Serialize(Serializer ser)
            {
                ser.Serialize(First, "First");
                ser.Serialize(Second, "Second");
                ser.Serialize(Special, "Special");
                ser.Serialize(Missing, "Missing");
                ser.Serialize(Flags, "Flags");
                ser.Serialize(Maybe, "Maybe");
            }

            public void Deserialize(Serializer ser)
            {
                First = ser.Deserialize<Item>("First");
                Second = ser.Deserialize<Item>("Second");
                Special = ser.Deserialize<Item>("Special");
                Missing = ser.Deserialize<Item>("Missing");
                Flags = ser.Deserialize<FileAttributes>("Flags");
                Maybe = ser.Deserialize<int?>("Maybe");
            }
        }

        [Fact]
        public void SerializerKeepsSharedObjectsAliasedSubclassesFlagsAndNulls()
        {
            TypeRegistry.Register("FenteRiaTests.Special", typeof(SpecialItem));
            var shared = new Item { Value = 5 };
            var holder = new Holder
            {
                First = shared, Second = shared, Special = new SpecialItem { Value = 2, Label = "s" },
                Flags = FileAttributes.Hidden | FileAttributes.ReadOnly, Maybe = 4,
            };
            var back = (Holder)Serializer.DeepCopyOf(holder);

            Assert.Same(back.First, back.Second);
            Assert.Equal(5, back.First.Value);
            var special = Assert.IsType<SpecialItem>(back.Special);
            Assert.Equal("s", special.Label);
            Assert.Null(back.Missing);
            Assert.Equal(holder.Flags, back.Flags);
            Assert.Equal(4, back.Maybe);
        }

        [Fact]
        public void SerializerRejectsWrongTagsUnknownSubtypesAndTakenAliases()
        {
            var xml = System.Text.Encoding.UTF8.GetBytes(Serializer.CreateMemento(new Holder()));
            Assert.Throws<System.Xml.XmlException>(() => Serializer.DeserializeFromStream<Holder>(new MemoryStream(xml), "Other"));

            var unknown = "<root s_v=\"1\"><First subtype=\"NoSuchAlias\"><Value>1</Value></First></root>";
            Assert.Throws<System.Xml.XmlException>(() => Serializer.DeserializeChildFromString<Item>(unknown, "First"));

            TypeRegistry.Register("FenteRiaTests.Taken", typeof(Item));
            TypeRegistry.Register("FenteRiaTests.Taken", typeof(Item));
            Assert.Throws<ArgumentException>(() => TypeRegistry.Register("FenteRiaTests.Taken", typeof(Holder)));
        }

        [Theory]
        [InlineData(3, 2)]
        [InlineData(6, 5)]
        [InlineData(8, 17)]
        [InlineData(0, 4)]
        public void FileHashLeavesOutExactlyTheExcludedRange(int location, int size)
        {
            var path = Path.Combine(TempDir(), "asset.bin");
            var bytes = Enumerable.Range(0, 40).Select(i => (byte)i).ToArray();
            Func<int, string> hashWithChangeAt = index =>
            {
                var copy = (byte[])bytes.Clone();
                if (index >= 0) copy[index] ^= 0xFF;
                File.WriteAllBytes(path, copy);
                return HashUtil.ComputeHash(path, size, location, 8);
            };
            var original = hashWithChangeAt(-1);

            Assert.Equal(original, hashWithChangeAt(location));
            Assert.Equal(original, hashWithChangeAt(location + size - 1));
            Assert.NotEqual(original, hashWithChangeAt(location + size));
            if (location > 0)
                Assert.NotEqual(original, hashWithChangeAt(location - 1));
        }

        [Fact]
        public void ValidateParentFolderAcceptsABareFileName()
        {
            Assert.Null(Record.Exception(() => DirectoryUtils.ValidateParentFolder("combineData.ctf")));
        }

        [Theory]
        [InlineData(7, 4, 8, 4)]
        [InlineData(-7, 4, -4, -8)]
        [InlineData(8, 4, 8, 8)]
        [InlineData(5, 0, 5, 5)]
        public void RoundUpAndDownMoveToTheMultipleOnTheirSide(int value, int step, int up, int down)
        {
            Assert.Equal(up, value.RoundUp(step));
            Assert.Equal(down, value.RoundDown(step));
        }

        [Theory]
        [InlineData(1, 0, 0)]
        [InlineData(5, 2, 3)]
        [InlineData(8, 3, 3)]
        [InlineData(9, 3, 4)]
        public void Log2RoundsDownAndUp(int number, int floor, int ceiling)
        {
            Assert.Equal(floor, number.FloorLog2());
            Assert.Equal(ceiling, number.CeilingLog2());
        }

        [Fact]
        public void MinAndMaxIndexPickTheFirstExtremeAtFullPrecision()
        {
            Assert.Equal(1, new[] { 3, 1, 1 }.MinIndex());
            Assert.Equal(0, new[] { 3, 1, 3 }.MaxIndex());
            Assert.Equal(1, new[] { 2f, -1f, -1f }.MinIndex());
            Assert.Equal(1, new[] { 1.0, 1.0 - 1e-12, 1.0 - 1e-12 }.MinIndex());
            Assert.Equal(1, new[] { 1.0, 1.0 + 1e-12, 1.0 + 1e-12 }.MaxIndex());
        }

        [Fact]
        public void SlicingAndSelectionKeepTheChosenElementsInOrder()
        {
            var a = Enumerable.Range(0, 10).ToArray();
            Assert.Equal(new[] { 2, 3, 4, 5, 6, 7 }, a.Slice(2, -2));
            Assert.Empty(a.Slice(3, 3));
            Assert.Throws<ArgumentOutOfRangeException>(() => a.Slice(5, 4));
            Assert.Equal(new[] { 0, 2 }, new[] { 0, 1, 2 }.Extract(new[] { true, false, true }));

            var grid = new[,] { { 1, 2, 3, 4 }, { 5, 6, 7, 8 } };
            Assert.Equal(new[,] { { 1, 3 }, { 5, 7 } }, grid.ExtractColumns(new[] { true, false, true, false }));
            Assert.Equal(grid, grid.ToJagged().ToRegular());
            Assert.Throws<ArgumentException>(() => new[] { new[] { 1, 2 }, new[] { 3 } }.ToRegular());
        }

        [Fact]
        public void CircularCollectionRunsMaxIterationsFullPasses()
        {
            Assert.Equal(new[] { 'a', 'b', 'a', 'b' }, new CircularCollection<char>("ab", 2));
            Assert.Empty(new CircularCollection<char>("ab", 0));
            Assert.Throws<ArgumentException>(() => new CircularCollection<char>(""));
        }

        [Fact]
        public void SerializerRoundTripsDoublesAtFullPrecisionAndRange()
        {
            var values = new List<double> { 0.1 + 0.2, 1.0 / 3, double.MaxValue, double.MinValue };
            Assert.Equal(values, (List<double>)Serializer.DeepCopyOf(values));
        }

        [Fact]
        public void SerializerKeepsWhitespaceOnlyStrings()
        {
            var values = new List<string> { " ", "\t", "a" };
            Assert.Equal(values, (List<string>)Serializer.DeepCopyOf(values));
        }

        [Fact]
        public void ConfigPointsReadBackUnderACommaDecimalCulture()
        {
            var previous = System.Threading.Thread.CurrentThread.CurrentCulture;
            ConfigUtils.ConfigFilePath = Path.Combine(TempDir(), "config.xml");
            try
            {
                System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
                ConfigUtils.Set("Offset", new PointD_3D(1.5, -2.25, 0.5));
                ConfigUtils.Reset();
                Assert.Equal(new PointD_3D(1.5, -2.25, 0.5), ConfigUtils.Get("Offset", PointD_3D.Empty));
                var rect = new RectangleD(1.5, -2.25, 3, 0.5);
                Assert.Equal(rect, RectangleD.Parse(rect.ToString()));
            }
            finally
            {
                System.Threading.Thread.CurrentThread.CurrentCulture = previous;
            }
        }
    }
}
