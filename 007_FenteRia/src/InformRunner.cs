/*
 * Builds and launches command lines for an external executable that runs an algorithm file over a
 * set of images and writes results to an output path. The executable path is fixed at
 * construction, either from the newest installed version that meets a minimum or from an explicit
 * path, and in both cases it must exist on disk. CreateCommand validates every argument relative
 * to an optional working directory and assembles the argument string. RunInformCommand rejects
 * over-long command lines and starts the process without waiting. The RunInformCommandAndWait
 * overloads block until the process exits and return its exit code.
 */
using System;
using System.Collections.Generic;

namespace FenteRia
{
    public class InformRunner
    {
        /// <summary>
        /// Set only through SetPathToInformExe in either constructor, so every instance holds a
        /// path that existed when the instance was built.
        /// </summary>
        private string PathToInformExe;

        #region Construction

        public InformRunner(System.Version minimumVersion)
        {
            InstalledVersionInfo info = InstalledApplications.GetLatestVersion("Inform");

            // Throws before touching the file system when no install is found. A found install
            // older than minimumVersion, for example 4.1 against 4.2, is rejected with both
            // versions in the message.
            if (info == null)
            {
                throw new InformNotFoundException("Inform could not be located");
            }
            else if (info.Version.CompareTo(minimumVersion) < 0)
            {
                throw new InformNotFoundException(string.Format("This module requires a higher version of Inform to function ({0} or higher).  Found Version: {1}", minimumVersion, info.Version));
            }

            SetPathToInformExe(info.InstalledPath);
        }

        public InformRunner(string pathToExe)
        {
            SetPathToInformExe(pathToExe);
        }

        private void SetPathToInformExe(string pathToExe)
        {
            if (!System.IO.File.Exists(pathToExe))
            {
                throw new InformNotFoundException(string.Format("Inform could not be located ({0})", pathToExe));
            }

            this.PathToInformExe = pathToExe;
        }

        /// <summary>
        /// Writes each image path on its own line into a fresh temporary file and passes that file
        /// as the image list, with imagePaths set to null. This keeps the two image inputs mutually
        /// exclusive, as CreateCommand requires. The file is deleted only after the process exits,
        /// so it stays available for the whole run.
        /// </summary>
        public int RunInformCommandAndWait(string algorithmPath, string outputPath, System.Collections.Generic.List<string> imagePaths, string spectralLibraryPath, string workingDirectory)
        {
            //The max length inform can handle is 2003 characters.  However, this is not well controlled at the moment (buffer length is 10000) so I've left the check in RunInformCommand alone.
            string tempPath = System.IO.Path.GetTempFileName();
            using (System.IO.StreamWriter writer = new System.IO.StreamWriter(tempPath))
            {
                foreach (string path in imagePaths)
                {
                    writer.WriteLine(path);
                }
            }

            System.Diagnostics.Process process = RunInformCommand(algorithmPath, outputPath, null, tempPath, spectralLibraryPath, workingDirectory);
            process.WaitForExit();
            System.IO.File.Delete(tempPath);

            return process.ExitCode;
        }

        /// <summary>
        /// Unlike the overload above, this passes both image inputs through unchanged, so the
        /// caller must supply exactly one of them.
        /// </summary>
        public int RunInformCommandAndWait(string algorithmPath, string outputPath, System.Collections.Generic.List<string> imagePaths, string imageListFilePath, string spectralLibraryPath, string workingDirectory)
        {
            System.Diagnostics.Process process = RunInformCommand(algorithmPath, outputPath, imagePaths, imageListFilePath, spectralLibraryPath, workingDirectory);
            process.WaitForExit();
            return process.ExitCode;
        }

        public System.Diagnostics.Process RunInformCommand(string algorithmPath, string outputPath, List<string> imagePaths, string imageListFilePath, string spectralLibraryPath, string workingDirectory)
        {
            string command = CreateCommand(algorithmPath, outputPath, imagePaths, imageListFilePath, spectralLibraryPath, workingDirectory);
            // The counted length is the executable path, one separating space and the arguments.
            // For example, a 60-character path with a 1950-character command gives 2011, which is
            // over the 2003 limit, so it throws before any process starts.
            if (this.PathToInformExe.Length + 1 + command.Length > 2003)
            {
                throw new ArgumentException("Unable to run inform command with executable: " + PathToInformExe + System.Environment.NewLine + "And command: " + command);
            }
            Log.TraceDebug("About to run inform command with executable: {0} \nand command: {1}", PathToInformExe, command);
            System.Diagnostics.Process newProcess = new System.Diagnostics.Process();
            newProcess.StartInfo.FileName = this.PathToInformExe;
            newProcess.StartInfo.Arguments = command;
            // A null or empty working directory leaves the StartInfo default in place.
            if (!string.IsNullOrEmpty(workingDirectory))
            {
                newProcess.StartInfo.WorkingDirectory = workingDirectory;
            }
            // The started process is returned without waiting. The caller decides whether to wait
            // and should read ExitCode only after the process exits.
            newProcess.Start();

            return newProcess;
        }

        public static string CreateCommand(string algorithmPath, string outputPath, List<string> imagePaths, string imageListFilePath, string spectralLibraryPath, string workingDirectory)
        {
            #region Args Processing

            // A non-empty working directory must exist. Null becomes an empty string so the
            // validators' Path.Combine calls return relative paths unchanged when there is no
            // working directory. An absolute path passed in overrides the working directory inside
            // Path.Combine.
            if (!string.IsNullOrEmpty(workingDirectory) && !System.IO.Directory.Exists(workingDirectory))
            {
                throw new ArgumentException(string.Format("Cannot run Inform command; the working directory {0} does not exist", workingDirectory));
            }
            if (workingDirectory == null)
            {
                workingDirectory = string.Empty;
            }
            if (!ValidAlgorithmPath(algorithmPath, workingDirectory))
            {
                throw new ArgumentException("Algorithm path is not valid: " + algorithmPath);
            }
            // The output path is only checked for emptiness; unlike the other paths, it does not
            // have to exist.
            if (string.IsNullOrEmpty(outputPath))
            {
                throw new ArgumentException("Output path is not valid: " + outputPath);
            }
            if (!IsImageArgumentValid(imagePaths, imageListFilePath, workingDirectory))
            {
                throw new ArgumentException("Either both image input formats were empty or both were specified.  Please specify only one image input argument.");
            }
            if (!IsSpectraModelPathValid(spectralLibraryPath, workingDirectory))
            {
                throw new ArgumentException("Spectral model path is not valid: " + spectralLibraryPath);
            }

            #endregion

            // The algorithm path is written straight after the dash, then the output path; a path
            // containing a space is quoted so it stays a single argument.
            string command = String.Format("-{0} {1}", QuoteIfNeeded(algorithmPath), QuoteIfNeeded(outputPath));

            // Options follow a fixed order after the algorithm and output paths: -SLM first, then
            // -List, then -Images.
            if (!string.IsNullOrEmpty(spectralLibraryPath))
            {
                command = string.Format("{0} -SLM {1}", command, QuoteIfNeeded(spectralLibraryPath));
            }
            if (!string.IsNullOrEmpty(imageListFilePath))
            {
                command = string.Format("{0} -List {1}", command, QuoteIfNeeded(imageListFilePath));
            }
            if (imagePaths != null && imagePaths.Count > 0)
            {
                // The image paths are joined with commas into one argument and quoted as a whole
                // if any of them contains a space. For example, a.im3 and b c.im3 become a.im3,b
                // c.im3 inside a single pair of quotes.
                string imagePathString = string.Join(",", imagePaths.ToArray());
                command = string.Format("{0} -Images {1}", command, QuoteIfNeeded(imagePathString));
            }

            return command;
        }
        #endregion

        #region CLI Validation Helper Methods -- should all be static!

        /// <summary>
        /// Only arguments that contain a space are wrapped in double quotes. A trailing backslash
        /// is doubled before quoting so that, under the usual Windows argument parsing, it does not
        /// escape the closing quote. For example, C:\out dir\ becomes "C:\out dir\\". The argument
        /// must not be null; callers reach this method only after validation.
        /// </summary>
        private static string QuoteIfNeeded(string arg)
        {
            if (arg.IndexOf(' ') < 0)
            {
                return arg;
            }
            if (arg.EndsWith("\\"))
            {
                arg += "\\";
            }
            return "\"" + arg + "\"";
        }

        private static bool ValidAlgorithmPath(string algorithmPath, string workingDirectory)
        {
            if (!string.IsNullOrEmpty(algorithmPath))
            {
                // The extension test is case-sensitive, so only the all-lower and all-upper forms
                // are accepted and a file named run.Isl is rejected.
                if (algorithmPath.EndsWith(".isl") || algorithmPath.EndsWith(".ISL"))
                {
                    return System.IO.File.Exists(System.IO.Path.Combine(workingDirectory, algorithmPath));
                }
            }

            return false;
        }

        private static bool IsImageArgumentValid(List<string> imagePaths, string imageListFilePath, string workingDirectory)
        {
            bool isImagePathsArgSpecified = imagePaths != null && imagePaths.Count > 0;
            // A list file counts as given only if it also exists, relative to the working
            // directory.
            bool isImageListFileArgSpecified = !string.IsNullOrEmpty(imageListFilePath) && System.IO.File.Exists(System.IO.Path.Combine(workingDirectory, imageListFilePath));

            // The exclusive or passes when exactly one image input is given and fails when both or
            // neither are given.
            return isImagePathsArgSpecified ^ isImageListFileArgSpecified;
        }

        private static bool IsSpectraModelPathValid(string path, string workingDirectory)
        {
            // The spectral library is optional, so a null or empty path is valid. Otherwise the
            // path must end in lower-case .slm and exist relative to the working directory.
            if (string.IsNullOrEmpty(path))
            {
                return true;
            }
            else
            {
                if (path.EndsWith(".slm"))
                {
                    return System.IO.File.Exists(System.IO.Path.Combine(workingDirectory, path));
                }
            }
            return false;
        }
        #endregion
    }
}
