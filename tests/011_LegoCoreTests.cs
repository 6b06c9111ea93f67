using System;
using System.IO;
using System.Threading;
using Lego.Core;
using Xunit;

namespace Tests
{
    // Jobs not covered yet (their files do not compile until 012's ILegoSlideScanner, 010's tasks,
    // 015's LegoUtil and 026's TaskItem/Protocol are built): CodexDiskSpaceEstimator,
    // MultiSampleOrchestrator, GetReadyModel's preflight check.
    public class LegoCorePostProcessingTests : IDisposable
    {
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "lc011_" + Guid.NewGuid().ToString("N"));

        public LegoCorePostProcessingTests() { Directory.CreateDirectory(_dir); }

        public void Dispose() { Directory.Delete(_dir, true); }

        private string Script(string body)
        {
            string path = Path.Combine(_dir, "pp.sh");
            File.WriteAllText(path, "#!/bin/sh\n" + body + "\n");
            System.Diagnostics.Process.Start("chmod", "+x \"" + path + "\"").WaitForExit();
            return path;
        }

        [Fact]
        public void RegisterTask_RunsThePostProcessingProgramWithItsArguments()
        {
            string outFile = Path.Combine(_dir, "args.txt");
            var task = new RegisterPostProcessingTask("ref.tif", "im.tif", "to.tif", "DAPI",
                1.5, new[] { "Cy5" }, Script("printf '%s\\n' \"$@\" > \"" + outFile + "\""));

            task.Process(CancellationToken.None);

            Assert.Equal(600, task.EstimatedRunTimeSec);
            Assert.Equal(new[] { "-register", "im.tif", "-r", "ref.tif", "-o", "to.tif", "-rb", "DAPI",
                "-sub", "-subamt", 1.5.ToString("F2"), "Cy5" }, File.ReadAllLines(outFile));
        }

        [Fact]
        public void RegisterTask_ProgramFailureFailsTheTask()
        {
            var task = new RegisterPostProcessingTask("ref.tif", "im.tif", "to.tif", "DAPI", 0, null, Script("exit 3"));

            Assert.Throws<InvalidOperationException>(() => task.Process(CancellationToken.None));
        }
    }
}
