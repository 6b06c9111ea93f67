/*
 * Runs the external processing application as a command-line batch job. An InformRunner is bound
 * to one executable path, taken either from the newest install at or above a minimum version or
 * from an explicit path that must exist. CreateCommand checks every input and builds the argument
 * string. RunInformCommand starts the process with that string, and the RunInformCommandAndWait
 * overloads block until it exits and return its exit code.
 */
namespace FenteRia
{
	using System;
	using System.Collections.Generic;
	using System.Diagnostics;
	using System.IO;
	using System.Linq;

	public class InformNotFoundException : Exception
	{
		public InformNotFoundException(string message) : base(message)
		{
		}
	}
		
	public class InformRunner
	{
		string m_pathToExe;

		public InformRunner(Version minimumVersion)
		{
			var installed = InstalledApplications.GetLatestVersion("inForm");
			if (installed == null)
			{
				throw new InformNotFoundException("inForm not found");
			}
			
			// Version.CompareTo orders part by part, so 2.4 is below 2.4.0, and a minimum of 2.4.0
			// rejects an install folder named 2.4.
			if (installed.Version.CompareTo(minimumVersion) < 0)
			{
				var msg = string.Format("Required version of inForm ({0}) not found; latest version present is ({1}).",
					minimumVersion, installed.Version);
				throw new InformNotFoundException(msg);
			}
			SetPathToExe(installed.InstalledPath);
		}

		public InformRunner(string pathToExe)
		{
			SetPathToExe(pathToExe);
		}

		void SetPathToExe(string path)
		{
			if (!File.Exists(path))
			{
				throw new InformNotFoundException(string.Format("inForm.exe not found at {0}.", path));
			}
			m_pathToExe = path;
		}

		/// <summary>
		/// Writes the image paths one per line to a new temp file and passes only that file, with
		/// null image paths. This keeps to the rule in ImageSpecIsValid that exactly one of the two
		/// is given. The file is deleted after the process exits.
		/// </summary>
		public int RunInformCommandAndWait(string algorithmPath, string outputPath, List<string> imagePaths,
			string spectralLibraryPath, string workingDirectory)
		{
			var imageListFile = Path.GetTempFileName();
			using (var sw = new StreamWriter(imageListFile))
			{
				foreach (var path in imagePaths)
				{
					sw.WriteLine(path);
				}
			}
			var process = RunInformCommand(algorithmPath, outputPath, null, imageListFile, spectralLibraryPath, workingDirectory);
			process.WaitForExit();
			File.Delete(imageListFile);
			return process.ExitCode;
		}

		/// <summary>
		/// Caller-supplied paths and list file are passed through unchanged, so the caller must
		/// give exactly one of them.
		/// </summary>
		public int RunInformCommandAndWait(string algorithmPath, string outputPath, List<string> imagePaths,
			string imageListFilePath, string spectralLibraryPath, string workingDirectory)
		{
			var process = RunInformCommand(algorithmPath, outputPath, imagePaths, imageListFilePath, spectralLibraryPath, workingDirectory);
			process.WaitForExit();
			return process.ExitCode;
		}

		public Process RunInformCommand(string algorithmPath, string outputPath, List<string> imagePaths, string imageListFilePath,
			string spectralLibraryPath, string workingDirectory)
		{
			var args = CreateCommand(algorithmPath, outputPath, imagePaths, imageListFilePath, spectralLibraryPath, workingDirectory);
			// The executable path, one space and the arguments together must not exceed 2003
			// characters; longer commands are refused before anything is started.
			if (m_pathToExe.Length + 1 + args.Length > 2003)
			{
				throw new ArgumentException("Command line too long: " + m_pathToExe + " " + args);
			}
			Log.TraceDebug("Running \"{0}\" {1}", m_pathToExe, args);

			var process = new Process();
			process.StartInfo.FileName = m_pathToExe;
			process.StartInfo.Arguments = args;
			if (!string.IsNullOrEmpty(workingDirectory))
			{
				process.StartInfo.WorkingDirectory = workingDirectory;
			}
			process.Start();
			return process;
		}

		public static string CreateCommand(string algorithmPath, string outputPath, List<string> imagePaths,
			string imageListFilePath, string spectralLibraryPath, string workingDirectory)
		{
			// A null working directory becomes an empty string, so Path.Combine below leaves
			// relative paths unchanged, and rooted paths such as the temp list file are kept as
			// they are anyway.
			if (!string.IsNullOrEmpty(workingDirectory) && !Directory.Exists(workingDirectory))
			{
				throw new ArgumentException("Working directory does not exist: " + workingDirectory);
			}
			if (workingDirectory == null)
			{
				workingDirectory = "";
			}
			if (!AlgorithmPathIsValid(algorithmPath, workingDirectory))
			{
				throw new ArgumentException("Algorithm file must be specified: " + algorithmPath);
			}
			if (String.IsNullOrEmpty(outputPath))
			{
				throw new ArgumentException("Output directory must be specified: " + outputPath);
			}
			if (!ImageSpecIsValid(imagePaths, imageListFilePath, workingDirectory))
			{
				throw new ArgumentException("Image(s) to process must be specified.");
			}
			if (!SpectralLibraryPathIsValid(spectralLibraryPath, workingDirectory))
			{
				throw new ArgumentException("Invalid spectral library: " + spectralLibraryPath);
			}

			// For example, alg.ifp, out, lib.csl and images a.tif and b.tif give: -a "alg.ifp" -o
			// "out" -s "lib.csl" "a.tif" "b.tif".
			var args = string.Format("-a \"{0}\" -o \"{1}\"", algorithmPath, outputPath);
			if (!string.IsNullOrEmpty(spectralLibraryPath))
			{
				args = string.Format("{0} -s \"{1}\"", args, spectralLibraryPath);
			}
			if (!string.IsNullOrEmpty(imageListFilePath))
			{
				args = string.Format("{0} -i \"{1}\"", args, imageListFilePath);
			}
			if (imagePaths != null && imagePaths.Count > 0)
			{
				// Joining with quote-space-quote, then wrapping the result in one outer pair of
				// quotes, quotes each path separately.
				var paths = string.Join("\" \"", imagePaths.ToArray());
				args = string.Format("{0} \"{1}\"", args, paths);
			}
			return args;
		}

		static bool AlgorithmPathIsValid(string algorithmPath, string workingDirectory)
		{
			if (!String.IsNullOrEmpty(algorithmPath))
			{
				// The extension test is case-sensitive, so a name ending in .IFP fails.
				if (algorithmPath.EndsWith(".ifp") || algorithmPath.EndsWith(".ifr"))
				{
					return File.Exists(Path.Combine(workingDirectory, algorithmPath));
				}
			}
			return false;
		}

		static bool ImageSpecIsValid(List<string> imagePaths, string imageListFilePath, string workingDirectory)
		{
			var pathsSpecified = imagePaths != null && imagePaths.Count > 0;
			var listSpecified = !String.IsNullOrEmpty(imageListFilePath) && File.Exists(Path.Combine(workingDirectory, imageListFilePath));
			// Both given or neither given returns false. A list file counts as given only if it
			// exists.
			return pathsSpecified != listSpecified; // exclusive OR
		}

		static bool SpectralLibraryPathIsValid(string spectralLibraryPath, string workingDirectory)
		{
			if (string.IsNullOrEmpty(spectralLibraryPath))
				return true;
			return spectralLibraryPath.EndsWith(".csl") && File.Exists(Path.Combine(workingDirectory, spectralLibraryPath));
		}
	}
}
