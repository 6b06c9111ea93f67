using System.IO;
using Mango.Serialization;
using FenteRia;
using System.Reflection;

namespace Scanner.Data
{
	/// <summary>
	/// Locates the Acapella script folder next to the running assembly.
	/// </summary>
	public static class AcapellaScriptRunner
	{
        /// <summary>
        /// The acapella scripts should be copied to the directory containing this
        /// assembly, so adjust path accordingly
        /// </summary>
        public static string ScriptFolder => Path.GetFullPath(
                Path.Combine(
                    new FileInfo(Assembly.GetExecutingAssembly().Location).DirectoryName,
                    "AcapellaScripts"));
	}
}
