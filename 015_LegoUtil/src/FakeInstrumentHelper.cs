/*
 * Builds a simulated scanner and a simulated fluidics instrument by loading DLLs from the
 * application folder and creating types by name through reflection. Optional overrides come from
 * command-line arguments of the form prefix=value. The scanner is connected before it is returned.
 * GetConfigPath reads the config path back from a fluidics instance of the simulated type.
 */
using System;
using System.Linq;
using System.Reflection;
using System.IO;
using Prinera.Fluidics;

namespace Lego.Util
{
    public static class FakeInstrumentHelper
    {
        public static string FUSION_CONFIG_PREFIX = "-FusionConfig";
        public static string STORES_FOLDER_PREFIX = "-StoresFolder";
        public static string FLUIDICS_CONFIG_PREFIX = "-FluidicsConfig";

        public static Lego.Acquisition.ILegoServiceScanner CreateFakeScanner()
        {
            // GetType returns null if the type name is not found in the loaded DLL.
            Type type = Assembly.LoadFrom(Path.Combine(FenteRia.AssemblyUtil.ApplicationLocation(), "FakeInstruments.dll")).GetType("Lego.Acquisition.FakeScanner");
            string[] args = Environment.GetCommandLineArgs();
            string text = args.FirstOrDefault((string x) => x.StartsWith(STORES_FOLDER_PREFIX));

            // Takes the text after the first '=', e.g. "-StoresFolder=stores" gives "stores". With
            // no matching argument an empty string is passed; a matching argument with no '='
            // throws IndexOutOfRangeException.
            text = string.IsNullOrEmpty(text) ? string.Empty : text.Split('=')[1];

            // Activator picks the constructor that matches the arguments (string, bool).
            Lego.Acquisition.ILegoServiceScanner scanner = (Lego.Acquisition.ILegoServiceScanner)Activator.CreateInstance(type, text, true);

            scanner.Connect();

            return scanner;
        }

        public static IInstrument CreateFakeFluidicsInstrument()
        {
            Type type = Assembly.LoadFrom(Path.Combine(FenteRia.AssemblyUtil.ApplicationLocation(), "FakeFluidicsInstruments.dll")).GetType("Fluidics.Test.FluidicsTester");
            string[] args = Environment.GetCommandLineArgs();
            string configPath = args.FirstOrDefault((string x) => x.StartsWith(FLUIDICS_CONFIG_PREFIX));

            // Without a -FluidicsConfig argument, the instrument's default config file path is
            // used.
            configPath = string.IsNullOrEmpty(configPath) ? Instrument.ConfigFilePath : configPath.Split('=')[1];

            object instrument = Activator.CreateInstance(type, configPath, true);
            ((Fluidics.Test.FluidicsTester)instrument).Pause = 100;

            return (IInstrument)instrument;
        }

        /// <summary>
        /// Assumes the instrument is a FluidicsTester; for any other IInstrument the as-cast gives
        /// null and reading the property throws NullReferenceException.
        /// </summary>
        public static string GetConfigPath( this IInstrument fakeInstrument )
        {
            return ( fakeInstrument as Fluidics.Test.FluidicsTester ).InstrumentConfigFilePath;
        }
    }
}
