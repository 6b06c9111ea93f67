using System;
using System.Collections.Generic;
using System.Linq;
using FenteRia;
using System.IO;

namespace Mango.Data.Synthetic
{
    /// <summary>
    /// The ModelDataManager reads in the files found in a directory (typically under <see cref="DirectoryNames.SyntheticsDirectory"/>) 
    /// and makes available data needed to make specific synthetic orcas (e.g. <see cref="Filter"/>s, <see cref="Fluor"/>s, etc.)
    /// Note that this intentially a subset of the data in such a directory, i.e. it reads in Filters and Fluors, but this class
    /// makes them available to other parts of the system, especially synthetics.
    /// </summary>
    public class ModelDataManager
    {
        private string modelPath;
        private List<Filter> filters;
        private List<Fluor> fluors;

        /// <summary>
        /// Disables file io for testing purposes
        /// </summary>
        public bool DisableSaveForTesting { get; set; }


        /// <summary>
        /// Creates a new <see cref="ModelDataManager"/>.
        /// </summary>
        /// <param name="modelPath"> A directory path. The directory should contain sub folders and files that make up specific directory.</param>
        public ModelDataManager(string modelPath)
        {

            // Failing here, before any field is set, keeps a half-built manager from existing; a
            // missing directory never gets as far as reading filters or fluors.
            if (!Directory.Exists(modelPath))
            {
                throw new DirectoryNotFoundException($"The directory {modelPath} does not exist.");
            }

            this.modelPath = modelPath;

            // Filters are read before fluors, so a bad filter file is reported even when the
            // fluors folder is also broken. Either folder being absent makes the constructor
            // throw.
            ReadInFilters();

            ReadInFluors();
        }

        private string LampCsv()
        {
            return Path.Combine(modelPath, DirectoryNames.RadiometricModelDirectory, "InstrumentLamp.csv");
        }
        private string LampLed()
        {
            return Path.Combine(modelPath, DirectoryNames.RadiometricModelDirectory, "InstrumentLampLED.csv");
        }
        private string LampLegoCsv()
        {
            return Path.Combine(modelPath, DirectoryNames.RadiometricModelDirectory, "InstrumentLamp420.csv");
        }
        private string LampLedSim()
        {
            return Path.Combine(modelPath, DirectoryNames.RadiometricModelDirectory, "InstrumentLampMimicLED.csv");
        }
        private string LctfFlexCsv()
        {
            return Path.Combine(modelPath, DirectoryNames.RadiometricModelDirectory, "InstrumentTFA6.csv");
        }
        private string LctfFlexNoHotMirrorCsv()
        {
            return Path.Combine(modelPath, DirectoryNames.RadiometricModelDirectory, "InstrumentTFA7.csv");
        }
        private string FluorescenceBeadsCsv()
        {
            return Path.Combine(modelPath, DirectoryNames.RadiometricModelDirectory, "FluorescenceBeads.csv");
        }
        private string SensorCsv()
        {
            return Path.Combine(modelPath, DirectoryNames.RadiometricModelDirectory, "BaumerSensor.csv");
        }
        private string SensorLegoCsv()
        {
            return Path.Combine(modelPath, DirectoryNames.RadiometricModelDirectory, "BaumerSensor(Lego).csv");
        }
        private string Sensorimx265()
        {
            return Path.Combine(modelPath, DirectoryNames.RadiometricModelDirectory, "BaumerSensorIMX265.csv");
        }
        private string SensorPMS115Csv()
        {
            return Path.Combine(modelPath, DirectoryNames.RadiometricModelDirectory, "BaumerSensorPMS115.csv");
        }

        private string FiltersDirectory()
        {
            return Path.Combine(modelPath, DirectoryNames.RadiometricModelDirectory, "Filters");
        }

        private string FluorsDirectory()
        {
            return Path.Combine(modelPath, DirectoryNames.FluorsDirectory);
        }

        /// <summary>
        /// Reports whether this model can produce a <see cref="SyntheticResponse"/>  for the given <see cref="InstrumentConfiguration"/>.
        /// </summary>
        /// <param name="config"></param>
        /// <returns></returns>
        public bool SyntheticsAvailableFor(InstrumentConfiguration config)
        {
            // This builds a full response just to test it, so the lamp, filter and sensor files
            // are all opened. Only ArgumentOutOfRangeException, the "unsupported type" signal from
            // the switches below, becomes false. A missing or unreadable model file still
            // propagates to the caller.
            try
            {
                CreateSyntheticResponse(config);
                return true;
            }
            catch (ArgumentOutOfRangeException ae)
            {
                Log.TraceInformation(ae.Message);
                return false;
            }
        }

        /// <summary>
        /// Creates a SyntheticResponse and initializes the Lamp and Sensor.
        /// </summary>
        /// <returns></returns>
        public SyntheticResponse CreateSyntheticResponse(InstrumentConfiguration config)
        {
            Lamp lamp = null;
            // The default branch sits first but is only taken when no case matches, since C# picks
            // a case by value, not by position. Unknown and PriorMimicLed share the PriorLumen200
            // lamp file.
            switch (config.LampType)
            {
                default:
                    throw new ArgumentOutOfRangeException("config", "can't create a synthetic response for lamp type: " + InstrumentTypeHelpers.PublicName(config.LampType));
                case FluorescenceLampType.Unknown:
                case FluorescenceLampType.PriorLumen200:
                case FluorescenceLampType.PriorMimicLed:
                    lamp = Lamp.FromCsv(LampCsv());
                    break;
                case FluorescenceLampType.PriorLumen220:
                    lamp = Lamp.FromCsv(LampLegoCsv());
                    break;
                case FluorescenceLampType.MultiBandLed:
                    // A MultiBandLed lamp depends on the sensor too. With an IMX265 sensor it uses
                    // the mimic-LED file; any other sensor uses the plain LED file.
                    lamp = config.CameraSensorType == SensorType.IMX265 ? Lamp.FromCsv(LampLedSim()) : Lamp.FromCsv(LampLed());
                    break;
            }

            Sensor sensor;

            // The lamp is resolved before the tunable filter, so a config with both an unsupported
            // lamp and an unsupported filter reports the lamp. A NotPresent filter gives null
            // here, and that null is passed on into the response.
            LCTF lctf = LctfForIc(config);

            // Only Jenga instruments look at CameraSensorType, and they reject unlisted sensors.
            // For every other instrument type the sensor file is chosen by instrument type alone,
            // whatever sensor the config names.
            if (config.InstrumentType == InstrumentType.Jenga)
            {
                switch (config.CameraSensorType)
                {
                    default:
                        throw new ArgumentOutOfRangeException("config", "can't create a synthetic response for sensor type: " + config.CameraSensorType.ToPresentationString());
                    case SensorType.Unknown:
                    case SensorType.HamamatsuC11440:
                        sensor = Sensor.FromCsv(SensorPMS115Csv());
                        break;
                    case SensorType.IMX265:
                        sensor = Sensor.FromCsv(Sensorimx265());
                        break;
                }
            }
            else
            {
                if (config.InstrumentType == InstrumentType.Lego)
                {
                    sensor = Sensor.FromCsv(SensorLegoCsv());
                }
                else
                {
                    sensor = Sensor.FromCsv(SensorCsv());
                }
            }

            return new SyntheticResponse(lamp, lctf, sensor, config);
        }

        /// <summary>
        /// Gets the LCTF associated with the given InstrumentConfiguration.
        /// </summary>
        /// <param name="config"></param>
        /// <returns></returns>
        private LCTF LctfForIc(InstrumentConfiguration config)
        {
            // Unknown is treated as MsiVis40Flex. NotPresent returns null rather than throwing, so
            // callers of this method may receive null.
            switch(config.TunableFilterType)
            {
                default:
                    throw new ArgumentOutOfRangeException("config", "can't create a synthetic response for tunable filter type: " + InstrumentTypeHelpers.PublicName(config.TunableFilterType));
                case TunableFilterType.Unknown:
                case TunableFilterType.MsiVis40Flex:
                    return LCTF.FromCsv(LctfFlexCsv());
                case TunableFilterType.MsiVis40FlexNoHotMirror:
                    return LCTF.FromCsv(LctfFlexNoHotMirrorCsv());
                case TunableFilterType.NotPresent:
                    return null;
            }
        }

        /// <summary>
        /// Creates a <see cref="SpectralLibrary"/> containing the given fluors, using the synthetic model represented by this
        /// <see cref="ModelDataManager"/>. Likewise, the returned library will include synthetic SpectralSignatures
        /// appropriate for the given rules.
        /// </summary>
        /// <param name="rules"></param>
        /// <param name="fluorNames"></param>
        /// <param name="config"> Indication the type of instrument to synthesize (excitation) data to. </param> 
        /// <returns></returns>
        public SpectralLibrary CreateSpectralLibrary(IEnumerable<SpectralSegmentRules> rules, List<string> fluorNames, InstrumentConfiguration config)
        {
            // The filters are matched from the rules, and the fluors are listed in the order
            // given. Any unknown fluor name throws ArgumentException before the library is built.
            return (SpectralLibrary) CreateSyntheticResponse(config).CreateSpectralLibrary(rules, MatchFilters(rules), 
                                          fluorNames.Select(a => GetFluor(a)).ToList());
        }

        /// <summary>
        /// Creates a <see cref="SpectralLibrary"/> containing the given fluors, using the synthetic model represented by this
        /// <see cref="ModelDataManager"/>. Likewise, the returned library will include synthetic SpectralSignatures
        /// appropriate for the given rules.
        /// <param name="config"> Indication the type of instrument to synthesize (excitation) data to. </param>
        /// </summary>
        /// <returns></returns>
        public SpectralLibrary CreateSpectralLibrary(IEnumerable<SpectralSegmentRules> rules, List<Guid> fluors, InstrumentConfiguration config)
        {
            return (SpectralLibrary)CreateSyntheticResponse(config).CreateSpectralLibrary(rules, MatchFilters(rules),
                                            fluors.Select(a => GetFluor(a)).ToList());
        }

        /// <summary>
        /// Creates a Stain with one uSignature per channel defined by the given rps, using the given Fluor name.
        /// <param name="config"> Indication the type of instrument to synthesize (excitation) data to. </param> 
        /// Advanced: uses the Rps's FilterPair instances to find matching synthetic filter instances, goes through the generate SpectralSignature machinery
        /// and uses those results to create the final synthetic stain.
        /// </summary>
        /// <param name="rules"></param>
        /// <param name="fluorName"></param>
        /// <param name="categoryName"></param>
        /// <returns></returns>
        public Stain CreateStain(IEnumerable<SpectralSegmentRules> rules, string fluorName, string categoryName, InstrumentConfiguration config)
        {
            return (Stain)CreateSyntheticResponse(config).CreateStain(rules, MatchFilters(rules),
                                        GetFluor(fluorName), categoryName);
        }

        public Stain CreateStain(IEnumerable<SpectralSegmentRules> rules, Guid fluor, string categoryName, InstrumentConfiguration config)
        {
            return (Stain)CreateSyntheticResponse(config).CreateStain(rules, MatchFilters(rules),
                                        GetFluor(fluor), categoryName);
        }

        /// <summary>
        /// <param name="config"> Indication the type of instrument to synthesize (excitation) data to. </param>
        /// Creates a Stain representing synthetic data for multiple autofluorescence signatures for a legacy motif.
        /// Advanced: uses the Rps's FilterPair instances to find matching synthetic filter instances, goes through the generate SpectralSignature machinery
        /// but uses custom synthetic machinery to create an 'ideal'(?) spectral signature result for autofluorescence given that motif configuration, and use that
        /// along with a stain to produce the final synthetic stain.
        /// </summary>
        public Stain CreateMotifAFStain(IEnumerable<SpectralSegmentRules> rules, InstrumentConfiguration config)
        {
            return (Stain)CreateSyntheticResponse(config).CreateMotifAFStain(rules, MatchFilters(rules));
        }

        /// <summary>
        /// The result has one filter per rule, in rule order. The first rule that fails to match
        /// throws, and then no partial list is returned.
        /// </summary>
        public List<Filter> MatchFilters(IEnumerable<SpectralSegmentRules> rules)
        {
            return rules.Select(a => MatchFilter(a)).ToList();
        }

        /// <summary>
        /// Finds the <see cref="Filter"/> in this instance that best matches the given rules'
        /// <see cref="SpectralSegmentRules.FilterPair"/> instance.
        /// </summary>
        /// <param name="rules"></param>
        /// <returns>The <see cref="Filter"/> instance that matches the given rules.</returns>
        /// <exception cref="ArgumentException"> If the rules are not well formed, or no matching filter is found,
        ///  this exception is thrown. </exception>
        public Filter MatchFilter(SpectralSegmentRules rules)
        {
            if (!rules.WellFormed())
            {
                throw new ArgumentException("the given rules were not well formed.");
            }

            string exName;
            // Multi-band excitation has no single fixed filter, so its combined ID string is used
            // as the excitation name instead.
            if (rules.FilterPair.ExcitationBandCount() > 1)
            {
                exName = rules.ExcitedFilterPair.ExcitedFilterIDString;
            }
            else
            {
                exName = rules.FilterPair.ExcitationFilter.FixedFilter.ID;
            }
            var emName = rules.FilterPair.EmissionFilter.FixedFilter.ID;

            return MatchFilter(exName, emName);
        }

        public Filter MatchFilter(string exName, string emName)
        {
            // Both names must be non-blank. A blank name would otherwise be compared against every
            // filter on file.
            if (string.IsNullOrWhiteSpace(exName) || string.IsNullOrWhiteSpace(emName))
            {
                string msg = "An excitation and emission filter name was empty.";
                Log.TraceError(msg);
                throw new ArgumentException(msg);
            }

            // At this point, I know what the given extitation and emission filters are.
            // Next I need to find a match for them among those on file with this instance.
            // If I find a match, then the synthetic filter we make can reflect that match;
            // if not then it is impossible to create the synthetic data I want.
            Filter matchingEx = filters.FirstOrDefault(a => NameHelpers.NamesMatch(exName, a.ExcitationPartNo) && NameHelpers.NamesMatch(emName, a.EmissionPartNo));
            if (matchingEx == null)
            {
                var msg = string.Format("No filter was found in the current state that matches with the pair {0} {1}; unable to create synthetic data for the given input. Check that the filter files are corrupted or exist in the filters folder", exName, emName);
                Log.TraceError(msg);
                throw new ArgumentException(msg);
            }
            return matchingEx;
        }

        /// <summary>
        /// Gets the Names of each Fluor known to this instance.
        /// </summary>
        /// <returns></returns>
        public List<string> AvailableFluors()
        {
            // The names are sorted for display. This does not change the order used by GetFluor
            // lookups.
            return fluors.Select(a => a.Name).OrderBy(a=>a).ToList();
        }

        /// <summary>
        /// Gets the Fluor registered with this instance with the given name. Throws an ArgumentException
        /// if no matching Fluor could be found.
        /// </summary>
        /// <param name="name"></param>
        public Fluor GetFluor(string name)
        {
            try
            {
                // First throws InvalidOperationException when nothing matches. That is turned into
                // the ArgumentException promised by the summary. With several matches, the first
                // fluor read in is returned.
                return fluors.First(a => NameHelpers.NamesMatch(name, a.Name));
            }
            catch (InvalidOperationException)
            {
                var msg = String.Format("No fluor could be found called {0}", name);
                Log.TraceError(msg);
                throw new ArgumentException(msg);
            }
        }

        /// <summary>
        /// Gets the Fluor registered with this instance with the given guid. Throws an ArgumentException
        /// if no matching Fluor could be found.
        /// </summary>
        /// <param name="guid"></param>
        public Fluor GetFluor(Guid guid)
        {
            try
            {
                // Matching is by Guid only, so the error message shows the Guid where a name would
                // usually appear.
                return fluors.First(a => a.Guid.Equals(guid));
            }
            catch (InvalidOperationException)
            {
                var msg = String.Format("No fluor could be found called {0}", guid);
                Log.TraceError(msg);
                throw new ArgumentException(msg);
            }
        }

        /// <summary>
        /// Adds and saves the new filters into the system, must be csv file format and
        /// a unique filter.
        /// </summary>
        /// <param name="incomingFilterPath">path of incoming filter, must be a csv file</param>
        public void AddFilter(string incomingFilterPath)
        {
            var fileName = Path.GetFileName(incomingFilterPath);
            string newFilterPath = Path.Combine(FiltersDirectory(), fileName);

            // A file-name clash is checked first, so a copy can never overwrite an existing filter
            // file.
            if (File.Exists(newFilterPath))
            {
                throw new Exception("A filter with this name already exists.");
            }

            // The file is parsed before anything is copied, so a malformed CSV throws and leaves
            // the folder and the list unchanged.
            Filter newFilter = Filter.FromCsv(incomingFilterPath);
            // A second filter with the same excitation and emission part numbers would be shadowed
            // in MatchFilter, because the first match wins. It is therefore refused even under a
            // different file name.
            bool existingFilters = filters.Any(a => NameHelpers.NamesMatch(newFilter.EmissionPartNo, a.EmissionPartNo)
            && NameHelpers.NamesMatch(newFilter.ExcitationPartNo, a.ExcitationPartNo));

            if (existingFilters)
            {
                throw new ArgumentException("A previously added filter exists with this name and lot number.");
            }

            // With saving disabled, the filter is still added to the in-memory list, so matching
            // sees it but it is not found on the next load.
            if(!DisableSaveForTesting)
            {
                File.Copy(incomingFilterPath, newFilterPath);
            }            
            // The filter is added only after the copy succeeds. A failed copy therefore leaves
            // memory matching disk.
            filters.Add(newFilter);
        }

        /// <summary>
        /// Adds and saves the new fluor into the system, must be csv file format and
        /// a unique fluor.
        /// </summary>
        /// <param name="incomingFluorPath">path of incoming fluor, must be a csv file</param>
        public void AddFluor(string incomingFluorPath)
        {
            var fileName = Path.GetFileName(incomingFluorPath);
            string newFluorPath = Path.Combine(FluorsDirectory(), fileName);

            // Only the file name is checked here. A fluor whose content repeats an existing name
            // or Guid is still added, and GetFluor then returns whichever was read first.
            if (File.Exists(newFluorPath))
            {
                throw new Exception("A fluor with this name already exists.");
            }

            // Parsing happens before the copy, so an unreadable file is never saved into the
            // fluors folder.
            Fluor newFluor = Fluor.FromCsv(incomingFluorPath);
            if(!DisableSaveForTesting)
            {
                File.Copy(incomingFluorPath, newFluorPath);
            }            
            fluors.Add(newFluor);
        }

        /// <summary>
        /// Gets the Supported Wavelengths for the given InstrumentConfiguration's LCTF.
        /// </summary>
        /// <param name="config">The InstrumentConfiguration at which the LCTF is used.</param>
        /// <returns></returns>
        public float[] GetSyntheticLCTFSupportedWls(InstrumentConfiguration config)
        {
            LCTF lctf = LctfForIc(config);
            if (lctf == null)
            {
                return new float[0];
            }
            // The wavelengths come out in the enumeration order of Bands.Keys, one entry per band.
            float[] wls = new float[lctf.Bands.Keys.Count()];
            for (int i = 0; i < lctf.Bands.Keys.Count(); i++)
            {
                wls[i] = lctf.Bands.Keys.ToList()[i];
            }
            return wls;
        }

        /// <summary>
        /// Reads In the files that have been saved to the filters directory 
        /// into the filters datastructure.
        /// </summary>
        private void ReadInFilters()
        {
            filters = new List<Filter>();
            string file;
            // Every file in the folder is parsed, whatever its extension. One unreadable file
            // aborts construction with InvalidOperationException rather than being skipped.
            foreach (var filterFile in Directory.EnumerateFiles(FiltersDirectory()))
            {
                file = filterFile;
                try
                {
                    Filter filter = Filter.FromCsv(file);
                    filters.Add(filter);
                }
                catch (Exception e)
                {
                    var msg = string.Format("Unable to initialize synthetic model from {0}.  Check that the file is not corrupted and that it exists in the filters directory.", file);
                    Log.TraceError(msg, e);

                    throw new InvalidOperationException(msg);
                }
            }
        }

        /// <summary>
        /// Reads In the files that have been saved to the fluors directory 
        /// into the fluors datastructure.
        /// </summary>
        private void ReadInFluors()
        {
            fluors = new List<Fluor>();
            string file;
            // As with filters, every file is parsed and one bad file fails the whole constructor.
            // The original exception is logged, but it is not attached to the exception that is
            // thrown.
            foreach (var fluorFile in Directory.EnumerateFiles(FluorsDirectory()))
            {
                file = fluorFile;
                try
                {
                    Fluor fluor = Fluor.FromCsv(file);
                    fluors.Add(fluor);
                }
                catch (Exception e)
                {
                    var msg = string.Format("Unable to initialize synthetic model from {0}.  Check that the file is not corrupted and that it exists in the fluors directory", file);
                    Log.TraceError(msg, e);

                    throw new InvalidOperationException(msg);
                }
            }
        }

        /// <summary>
        /// This exposes the live list, so callers see filters added later by AddFilter.
        /// </summary>
        public IEnumerable<Filter> AvailableFilters => filters;
    }
}
