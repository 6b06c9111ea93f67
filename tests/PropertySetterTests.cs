using System;
using System.IO;
using System.Reflection;
using FenteRia;
using Xunit;

namespace Tests
{
    [Collection("ConfigUtils")]
    public class PropertySetterTests
    {
        [Fact]
        public void MainWritesEachPairIntoTheSettingsFileAndKeepsABackup()
        {
            var dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
            var path = Path.Combine(dir, "settings.xml");
            ConfigUtils.ConfigFilePath = path;
            ConfigUtils.Set("Existing", "1");
            ConfigUtils.ConfigFilePath = Path.Combine(dir, "other.xml");

            var main = Assembly.Load("PropertySetter").GetType("PropertySetter.PropertySetter").GetMethod("Main", BindingFlags.Static | BindingFlags.NonPublic);
            main.Invoke(null, new object[] { new[] { path, "Speed", "\"12.5\"", "Name", "robot", "Dangling" } });

            ConfigUtils.Reset();
            Assert.Equal(12.5, ConfigUtils.Get("Speed", 0.0));
            Assert.Equal("robot", ConfigUtils.Get("Name", ""));
            Assert.Equal("1", ConfigUtils.Get("Existing", ""));
            Assert.Equal("none", ConfigUtils.Get("Dangling", "none"));
            Assert.True(File.Exists(path + ".bak"));
        }

        [Fact]
        public void MainWritesASettingsFileNamedWithoutAFolder()
        {
            var dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
            var previous = Environment.CurrentDirectory;
            Environment.CurrentDirectory = dir;
            try
            {
                var main = Assembly.Load("PropertySetter").GetType("PropertySetter.PropertySetter").GetMethod("Main", BindingFlags.Static | BindingFlags.NonPublic);
                main.Invoke(null, new object[] { new[] { "settings.xml", "Name", "robot" } });
            }
            finally
            {
                Environment.CurrentDirectory = previous;
            }

            ConfigUtils.ConfigFilePath = Path.Combine(dir, "settings.xml");
            Assert.Equal("robot", ConfigUtils.Get("Name", ""));
        }
    }
}
