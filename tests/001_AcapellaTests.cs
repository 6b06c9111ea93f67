using System;
using System.Collections.Generic;
using System.IO;
using Acapella;
using Xunit;

namespace Tests
{
    public class AcapellaTests
    {
        [Fact]
        public void ScalarsOfEachElementTypeReadBackTyped()
        {
            using (var c = new AcapellaContainer())
            {
                c.SetScalar(-7, "i32");
                c.SetScalar(4000000000u, "u32");
                c.SetScalar((short)-300, "i16");
                c.SetScalar((ushort)65000, "u16");
                c.SetScalar((byte)200, "u8");
                c.SetScalar(1.5f, "f32");
                c.SetScalar(0.1, "f64");
                c.SetScalar(true, "yes");
                c.SetScalar(false, "no");
                c.SetScalar("<p x=\"1\">µm</p>", "text");

                Assert.Equal(-7, c.GetInt("i32"));
                Assert.Equal(4000000000.0, c.GetDouble("u32"));
                Assert.Equal(-300, c.GetInt("i16"));
                Assert.Equal(65000, c.GetInt("u16"));
                Assert.Equal(200, c.GetInt("u8"));
                Assert.Equal(1.5, c.GetDouble("f32"));
                Assert.Equal(0.1, c.GetDouble("f64"));
                Assert.True(c.GetBoolean("yes"));
                Assert.False(c.GetBoolean("no"));
                Assert.Equal("<p x=\"1\">µm</p>", c.GetString("text"));

                // a later value under the same name replaces the earlier one
                c.SetScalar(2.25, "i32");
                Assert.Equal(2.25, c.GetDouble("i32"));
            }
        }

        [Fact]
        public void MissingNamesWrongKindsAndUnsupportedTypesThrow()
        {
            using (var c = new AcapellaContainer())
            {
                c.SetScalar("abc", "s");
                Assert.Throws<AcapellaException>(() => c.GetDouble("absent"));
                Assert.Throws<AcapellaException>(() => c.GetDouble("s"));
                Assert.Throws<AcapellaException>(() => c.SetScalar(5L, "long"));
                Assert.Throws<AcapellaException>(() => c.SetArray(new bool[2, 2], "flags"));
            }
        }

        [Fact]
        public void TwoDimensionalArrayReadsBackEqual()
        {
            var image = new ushort[3, 5];
            for (int r = 0; r < 3; r++)
                for (int col = 0; col < 5; col++)
                    image[r, col] = (ushort)(r * 1000 + col);
            using (var c = new AcapellaContainer())
            {
                c.SetArray(image, "img");
                image[0, 0] = 9; // the container holds a copy
                var back = c.GetArray<ushort>("img");
                Assert.Equal(3, back.GetLength(0));
                Assert.Equal(5, back.GetLength(1));
                Assert.Equal(0, back[0, 0]);
                Assert.Equal(2004, back[2, 4]);
                Assert.Equal(1003, back[1, 3]);
                Assert.Throws<AcapellaException>(() => c.GetArray<byte>("img"));
            }
        }

        [Fact]
        public void RunningAScriptRaisesAcapellaException()
        {
            using (var engine = new AcapellaEngine())
            using (var vars = new AcapellaContainer())
            {
                var ex = Assert.Throws<AcapellaException>(() => AcapellaTasks.RunCommand(engine, vars, "x = 1;"));
                Assert.Contains("engine", ex.Message);
                // PushImages resets the vector by running a command first, so it fails the same way
                Assert.Throws<AcapellaException>(() =>
                    AcapellaTasks.PushImages(engine, vars, new List<byte[,]> { new byte[2, 2] }, "imgs"));

                var missing = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".m");
                ex = Assert.Throws<AcapellaException>(() => AcapellaTasks.RunScript(engine, vars, missing));
                Assert.Contains(missing, ex.Message);
            }
        }

        [Fact]
        public void OnlyTwoDimensionalArraysReadBackAsArrays()
        {
            using (var c = new AcapellaContainer())
            {
                c.SetScalar(3, "n");
                c.SetArray(new int[] { 1, 2, 3 }, "v");
                Assert.Throws<AcapellaException>(() => c.GetArray<int>("n"));
                Assert.Throws<AcapellaException>(() => c.GetArray<int>("absent"));
                var ex = Assert.Throws<AcapellaException>(() => c.GetArray<int>("v"));
                Assert.Contains("two-dimensional", ex.Message);
            }
        }

        [Fact]
        public void XmlWriterIndentsOneSpaceWithoutDeclaration()
        {
            var sb = new System.Text.StringBuilder();
            using (var w = AcapellaContainer.MakeAcapellaXmlWriter(sb))
            {
                w.WriteStartElement("a");
                w.WriteElementString("b", "1");
                w.WriteEndElement();
            }
            Assert.Equal("<a>\n <b>1</b>\n</a>", sb.ToString().Replace("\r\n", "\n"));
        }
    }
}
