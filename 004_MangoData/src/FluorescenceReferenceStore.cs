/*
 * Keeps an in-memory list of fluorescence reference images, each keyed by objective, excited
 * filter pair and a tunable-filter (multispectral) flag, and persists that list through the Mango
 * serializer. Adding a reference first removes any entry with the same key, so each key holds at
 * most one entry. Lookups and targeted clears throw ArgumentException when nothing matches. The
 * FilterPair overloads wrap their filter in an ExcitedFilterPair with excitation 0 and delegate to
 * the ExcitedFilterPair versions. A change of objective turret removes every reference for the
 * affected objectives. The nested FluorescenceReference turns each image into an 8-bit 2D array
 * and records the mean signal of its central region.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Cyvirel.ImageMath;
using FenteRia;
using Mango.Data;
using Mango.Serialization;

namespace Mango.Data
{
    [MangoSerialization(SerializeAs = "FluorescenceReferenceStore")]
    public partial class FluorescenceReferenceStore : IMangoSerializable
    {
        /// <summary>
        /// Empty or null means GetPath substitutes a default location the first time it is asked.
        /// </summary>
        private string filePath;
        /// <summary>
        /// At most one entry per objective, filter and flag, because AddReference clears any match
        /// before adding; GetFLReference relies on this through Single.
        /// </summary>
        private List<FluorescenceReference> references = new List<FluorescenceReference>();
        /// <summary>
        /// The store whose TurretChangedEvent this instance listens to; SetObjectiveStore moves the
        /// subscription when it is replaced.
        /// </summary>
        private ObjectiveStore objStore;
        private bool disableSaveForTesting = false;

        /// <summary>
        /// The path is set before the objective store because SetObjectiveStore calls Load, which
        /// reads the path through GetPath.
        /// </summary>
        public FluorescenceReferenceStore(string storePath, ObjectiveStore store)
        {
            DisableSaveForTesting = false;
            
            SetPath(storePath);
            SetObjectiveStore(store);
        }

        private void SetPath(string p)
        {
            filePath = p;
        }

        private string GetPath()
        {
            // Falls back to a file in the machine-wide CommonApplicationData folder and caches
            // that path, so later calls return the same location.
            if (string.IsNullOrEmpty(filePath))
                filePath = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                                                  C.FLUORESCENCE_REFERENCE_FILENAME);
            return filePath;
        }


        /// <summary>
        /// Used to disable all save functionality in order to run unit tests.
        /// An error dialog will be error caused the code to attempt to save to a file
        /// that doesn't exist.
        /// </summary>
        public bool DisableSaveForTesting
        {
            get { return disableSaveForTesting; }
            set { disableSaveForTesting = value; }
        }

        /// <summary>
        /// Detaching from the previous store first keeps the handler attached to one store only,
        /// which avoids clearing references twice for one turret change.
        /// </summary>
        internal void SetObjectiveStore(ObjectiveStore store)
        {
            try
            {
                if (objStore != null)
                    objStore.TurretChangedEvent -= ObjectiveStoreOnTurretChanged;

                objStore = store;

                if (objStore != null)
                    objStore.TurretChangedEvent += ObjectiveStoreOnTurretChanged;

                // Load runs after the new store is attached, so a file that cannot be read still
                // leaves turret changes clearing the references.
                Load();
            }
            catch (Exception ex)
            {
                // Load already swallows IOException, so errors that reach here come from other
                // causes, such as an unknown file version; they are logged, not rethrown, and the
                // store stays usable.
                Log.TraceError("Failed to read existing reference file", ex);
            }
        }

        /// <summary>
        /// This function removes the references held for each of the
        /// given objectives.
        /// </summary>
        /// <param name="objectives"></param>
        private void ObjectiveStoreOnTurretChanged(Objective[] objectives)
        {
            // Null entries in the array are skipped. The objective match is by IDString through
            // NameHelpers.NamesMatch, the same test FluorescenceReference.Matches uses.
            foreach (var individualObj in objectives)
            {
                if (individualObj != null)
                {
                    references.RemoveAll(r => NameHelpers.NamesMatch(r.Objective.IDString, individualObj.IDString));
                }
            }
        }



        /// <summary>
        /// Only the first spectral segment's excited filter pair and the first exposure time
        /// describe the cube. The reference is stored with the tunable-filter flag set, so it is
        /// kept apart from a simple reference for the same objective and filter.
        /// </summary>
        public void AddMultispectralReference(ICube reference, float? centralSignalLevel = null)
        {
            ICubeInfo info = reference.Info;

            
            FilteredImageInfo<ExcitedFilterPair> imageInfo = new FilteredImageInfo<ExcitedFilterPair>(
                                                        info.SpectralSegments.First().ExcitedFilterPair,
                                                        info.SpectralSegments.ExposureTimes()[0],
                                                        info);

            AddReference(reference.Data, imageInfo, centralSignalLevel, true);

        }


        
        /// <summary>
        /// Stored with the tunable-filter flag cleared; when centralSignalLevel is null, the
        /// reference computes it from the image.
        /// </summary>
        public void AddSimpleReference(Array image, FilteredImageInfo<ExcitedFilterPair> imageInfo, float? centralSignalLevel = null)
        {
            AddReference(image, imageInfo, centralSignalLevel, false);
        }

        
        /// <summary>
        /// Shared by every add path. The multispectral argument becomes the reference's
        /// TunableFilterEngaged flag and is part of its matching key.
        /// </summary>
        private void AddReference(Array image, FilteredImageInfo<ExcitedFilterPair> imageInfo, float? centralSignalLevel, bool multispectral)
        {
            // The objective comes from the image's instrument configuration, not from the
            // objective store.
            Objective obj = imageInfo.InstrumentConfiguration.Objective;

            // create the name of the new reference
            string newName = string.Format(C.FLUORESCENCE_REFERENCE_FORMAT, obj.Name, imageInfo.ImagingFilter.IDString);

            // If a reference for this pair exists, clear it from the store first
            if( ContainsReferenceFor(obj, imageInfo.ImagingFilter, multispectral) )
                ClearReference(obj, imageInfo.ImagingFilter, multispectral);
            

            // Add the new reference
            references.Add(new FluorescenceReference(image, obj, imageInfo.ImagingFilter, imageInfo.ExposureMs,
                                                     imageInfo.CameraSettings, multispectral,
                                                     newName, newName, DateTime.Now, centralSignalLevel));

            // release memory to avoid memory issues
            MemUtil.ReleaseMemory();
        }




        /// <summary>
        /// Throws ArgumentException before removing anything when no entry matches all three keys,
        /// so callers cannot silently clear nothing.
        /// </summary>
        public void ClearReference(Objective o, ExcitedFilterPair excitedFilterPair, bool multispectral)
        {
            CheckObjectiveFilterExist(o, excitedFilterPair, multispectral);
            references.RemoveAll(r => r.Matches(o, excitedFilterPair, multispectral));

            MemUtil.ReleaseMemory();
        }

        /// <summary>
        /// Removes entries with this filter pair across every objective and both flag values.
        /// </summary>
        public void ClearReference(ExcitedFilterPair efp)
        {
            CheckFilterPairExist(efp);
            references.RemoveAll(r => r.Matches(efp));

            MemUtil.ReleaseMemory();
        }

        /// <summary>
        /// Removes every filter and flag entry for the objective. It throws when the objective has
        /// no references at all.
        /// </summary>
        public void ClearReference(Objective o)
        {
            CheckObjectiveFilterExist(o);
            references.RemoveAll(r => r.Matches(o));

            MemUtil.ReleaseMemory();
        }

        /// <summary>
        /// Unlike the other clears, this one does not throw on an empty store.
        /// </summary>
        public void ClearAllReferences()
        {
            references.Clear();

            MemUtil.ReleaseMemory();
        }

        /// <summary>
        /// A null objective or filter yields false instead of an exception, so this is the check to
        /// use before the throwing methods.
        /// </summary>
        public bool ContainsReferenceFor(Objective o, ExcitedFilterPair filter, bool tunableFilterEngaged)
        {
            return o != null && filter != null && references.Any(r => r.Matches(o, filter, tunableFilterEngaged));
        }

        /// <summary>
        /// Used as a guard before Single-based lookups, so a missing key surfaces as
        /// ArgumentException with the key in the message.
        /// </summary>
        private void CheckObjectiveFilterExist(Objective o, ExcitedFilterPair filter, bool tunableFilterEngaged)
        {
            if (!ContainsReferenceFor(o, filter, tunableFilterEngaged))
                throw new ArgumentException(string.Format("Store doesn't contain reference object {0} and filter {1} tunableFilter engaged={2}", o.Name, filter, tunableFilterEngaged ? "True" : "False"));
        }


        private void CheckObjectiveFilterExist(Objective o)
        {
            if (!ContainsObjective(o))
                throw new ArgumentException(string.Format("Store doesn't contain reference for object {0}", o.Name));
        }



        /// <summary>
        /// Null-tolerant check for any reference of this objective, whatever its filter or flag.
        /// </summary>
        private bool ContainsObjective(Objective o)
        {
            return o != null && references.Any(r => r.Matches(o));
        }


        private void CheckFilterPairExist(ExcitedFilterPair efp)
        {
            if (!ContainsFilterPair(efp))
                throw new ArgumentException(string.Format("Store doesn't contain reference for filter pair {0}", efp));
        }


        /// <summary>
        /// Null-tolerant check for any reference with this filter pair, whatever its objective or
        /// flag.
        /// </summary>
        private bool ContainsFilterPair(ExcitedFilterPair efp)
        {
            return efp != null && references.Any(r => r.Matches(efp));
        }

        /// <summary>
        /// The explicit check turns a missing reference into ArgumentException before
        /// GetFLReference's Single runs. The extract is then cut to the ROI and binning and built
        /// by FluorescenceReferenceExtract.
        /// </summary>
        public FluorescenceReferenceExtract GetExtract(Objective o, ExcitedFilterPair filter, CameraSettings camSettings,
                                                       Rectangle extractRoi, byte resampleBinning, bool tunableFilterEngaged)
        {
            CheckObjectiveFilterExist(o, filter, tunableFilterEngaged);

            

            return FluorescenceReferenceExtract.CreateExtract(
                GetFLReference(o, filter, tunableFilterEngaged), filter, camSettings, extractRoi, resampleBinning);
        }

        /// <summary>
        /// Returns the time stored when the reference was added or loaded. It throws
        /// ArgumentException when no entry matches.
        /// </summary>
        public DateTime GetAcquiredTime(Objective objective, ExcitedFilterPair filter, bool tunableFilterEngaged)
        {
            CheckObjectiveFilterExist(objective, filter, tunableFilterEngaged);

            return GetFLReference(objective, filter, tunableFilterEngaged).AcquiredTime;
        }


        /// <summary>
        /// This function is for adding non-multispectral references.
        /// </summary>
        public void AddSimpleReference(Array image, FilteredImageInfo<FilterPair> imageInfo)
        {
            // The plain filter pair is wrapped with excitation 0, the same wrapping the FilterPair
            // lookup overloads use, so those overloads can find references added here.
            FilteredImageInfo<ExcitedFilterPair> ext = new FilteredImageInfo<ExcitedFilterPair>(
                                                        new ExcitedFilterPair(imageInfo.ImagingFilter, 0),
                                                        imageInfo.ExposureMs,
                                                        imageInfo);


            AddReference(image, ext, null, false);
        }

        ///<inheritdoc cref="ClearReference(Mango.Data.Objective,Mango.Data.ExcitedFilterPair,bool)"/>
        public void ClearReference(Objective o, FilterPair filterPair, bool multispectral)
        {
            // Matching is by the IDString of the wrapped pair, so only references whose
            // ExcitedFilterPair IDString name-matches the 0-excitation wrapper are affected.
            ClearReference(o, new ExcitedFilterPair(filterPair, 0), multispectral);
        }

        ///<inheritdoc cref="ClearReference(Mango.Data.ExcitedFilterPair)"/>
        public void ClearReference(FilterPair filterPair)
        {
            ClearReference(new ExcitedFilterPair(filterPair, 0));
        }

        ///<inheritdoc cref="ContainsReferenceFor(Mango.Data.Objective,Mango.Data.ExcitedFilterPair,bool)"/>
        public bool ContainsReferenceFor(Objective o, FilterPair filter, bool tunableFilterEngaged)
        {
            return ContainsReferenceFor(o, new ExcitedFilterPair(filter, 0), tunableFilterEngaged);
        }

        ///<inheritdoc cref="GetExtract(Mango.Data.Objective,Mango.Data.ExcitedFilterPair,Mango.Data.CameraSettings,System.Drawing.Rectangle,byte,bool)"/>
        public FluorescenceReferenceExtract GetExtract(Objective o, FilterPair filter, CameraSettings camSettings,
                                                       Rectangle extractRoi, byte resampleBinning, bool tunableFilterEngaged)
        {

            // The wrapped pair is built once and reused for the check, the lookup and the extract,
            // so all three use the same key.
            ExcitedFilterPair efp = new ExcitedFilterPair(filter, 0);
            CheckObjectiveFilterExist(o, efp, tunableFilterEngaged);

            return FluorescenceReferenceExtract.CreateExtract(GetFLReference(o, efp, tunableFilterEngaged), efp, camSettings, extractRoi, resampleBinning);
        }

        ///<inheritdoc cref="GetAcquiredTime(Mango.Data.Objective,Mango.Data.ExcitedFilterPair,bool)"/>
        public DateTime GetAcquiredTime(Objective objective, FilterPair filter, bool tunableFilterEngaged)
        {
            ExcitedFilterPair efp = new ExcitedFilterPair(filter, 0);
            CheckObjectiveFilterExist(objective, efp, tunableFilterEngaged);

            return GetFLReference(objective, efp, tunableFilterEngaged).AcquiredTime;
        }

        /// <summary>
        /// Single throws InvalidOperationException when no entry or more than one entry matches;
        /// public callers run CheckObjectiveFilterExist first to cover the empty case.
        /// </summary>
        internal FluorescenceReference GetFLReference(Objective o, ExcitedFilterPair filter, bool tunableFilterEngaged)
        {
            return references.Single(r => r.Matches(o, filter, tunableFilterEngaged));
        }

        internal int GetNumberOfReferences()
        {
            return references.Count;
        }

        #region reference stuff

        /// <summary>
        /// The version number and key names written here must match those Deserialize reads.
        /// </summary>
        public void Serialize(Serializer ser)
        {
            ser.Serialize(2, "Version");
            ser.Serialize(references, "Fluscence References");
        }

        // Fluorescence Reference Store Version 2
        // -- multiple references per filter, one per objective object.
        /// <summary>
        /// This function prevents fatal deserialization errors if the object that is going to be serialized is from a
        /// previous version.
        /// </summary>
        public void Deserialize(Serializer ser)
        {
            // Versions 1 and 2 are read; any other value throws ArgumentOutOfRangeException, which
            // Load does not catch.
            int version = ser.Deserialize<int>("Version");

            if (1 == version)
            {
                DeserializeVersion1(ser);
            }
            else if (2 == version)
            {
                // Replaces the whole list, dropping whatever the store held before loading.
                references = ser.Deserialize<List<FluorescenceReference>>("Fluscence References");
            }
            else
            {
                throw new ArgumentOutOfRangeException(string.Format("Cannot read version {0} of FluorescenceReferenceStore.", version));
            }
        }

        /// <summary>
        /// Version 1 stored a map from objective to named references. Each reference takes its
        /// objective from the map key. A reference is skipped when an entry with the same objective
        /// and filter already exists under either flag value, so of two such references, only the
        /// first one enumerated is kept.
        /// </summary>
        private void DeserializeVersion1(Serializer ser)
        {
            var loadedReferences = ser.Deserialize<Dictionary<Objective, Dictionary<string, FluorescenceReference>>>("Fluscence References");

            var objectives = loadedReferences.Keys.ToList();

            references.Clear();
            foreach (var objective in objectives)
                foreach (var reference in loadedReferences[objective].Values.ToList())
                {
                    reference.Objective = objective;
                    if (!ContainsReferenceFor(reference.Objective, reference.ExcitedFilterPair, true) &&
                        !ContainsReferenceFor(reference.Objective, reference.ExcitedFilterPair, false))
                        references.Add(reference);
                }
        }

        /// <summary>
        /// No method in this class calls Save, so adds and clears stay in memory until a caller
        /// saves.
        /// </summary>
        public void Save()
        {
            if (DisableSaveForTesting) return;
            Serializer.SerializeToFile(GetPath(), this, "FluorescenceReferenceStore");
        }

       

        /// <summary>
        /// An IOException, such as a missing file, leaves the current list untouched; other
        /// exceptions pass to the caller.
        /// </summary>
        public void Load()
        {
            try
            {
                var path = GetPath();

                Serializer.DeserializeFromFile(path, this, "FluorescenceReferenceStore");
            }
            catch (System.IO.IOException)
            {
            }
        }

        #endregion



        [MangoSerialization(SerializeAs = "FluorescenceReference")]
        internal partial class FluorescenceReference : IMangoSerializable, IDeepCopyable<FluorescenceReference>
        {
            /// <summary>
            /// Internally settable so version-1 loading can assign the objective from the
            /// dictionary key.
            /// </summary>
            public Objective Objective { get; internal set; }

            private DateTime acquiredTime;
            public DateTime AcquiredTime { get { return acquiredTime; } }
            private void InternalSetAcquiredTime(DateTime value) { acquiredTime = value; }

            /// <summary>
            /// Always an 8-bit 2D image after construction or loading, whatever the source image's
            /// type or rank.
            /// </summary>
            private byte[,] array;
            public byte[,] Array { get { return array; } }
            private void InternalSetArray(byte[,] value) { array = value; }

            private float centralSignalLevel;
            public float CentralSignalLevel { get { return centralSignalLevel; } }
            private void InternalSetCentralSignalLevel(float value) { centralSignalLevel = value; }



            private CameraSettings camSettings;
            public CameraSettings CameraSettings { get { return camSettings; } }
            private void InternalSetCameraSettings(CameraSettings value) { camSettings = value; }

            private string description;
            public string Description { get { return description; } }
            private void InternalSetDescription(string value) { description = value; }

            private float exposureMs;
            public float ExposureMs { get { return exposureMs; } }
            private void InternalSetExposureMs(float value) { exposureMs = value; }

            private ExcitedFilterPair excitedFilterPair;
            public ExcitedFilterPair ExcitedFilterPair { get { return excitedFilterPair; } }
            private void InternalSetExcitedFilterPair(ExcitedFilterPair value) { excitedFilterPair = value; }

            private string name;
            public string Name { get { return name; } }
            private void InternalSetName(string value) { name = value; }

            private bool tunableFilterEngaged;
            public bool TunableFilterEngaged { get { return tunableFilterEngaged; } }
            private void InternalSetTunableFilterEngaged(bool value) { tunableFilterEngaged = value; }


            /// <summary>
            /// The image is stored before the central signal is computed, because FindCentralSignal
            /// reads Array.
            /// </summary>
            internal FluorescenceReference(Array image, Objective objective, ExcitedFilterPair filter, float exposureMs,
                                           CameraSettings camSettings, bool tunableFilterEngaged,
                                           string description, string name, DateTime acquisitionTime, float? centralSignalLevel = null)
            {
                Objective = objective;
                InternalSetExcitedFilterPair(filter);
                InternalSetExposureMs(exposureMs);
                InternalSetCameraSettings(camSettings);
                InternalSetTunableFilterEngaged(tunableFilterEngaged);
                InternalSetDescription(description);
                InternalSetName(name);
                InternalSetAcquiredTime(acquisitionTime);

                InternalSetImageArray(image);

                // split out the optional central signal level argument
                if (centralSignalLevel.HasValue)
                {
                    if (centralSignalLevel.HasValue)
                        InternalSetCentralSignalLevel(centralSignalLevel.Value);
                }
                else
                    InternalSetCentralSignalLevel(FindCentralSignal(Array));
            }

            /// <summary>
            /// True only when the objective, the filter pair and the tunable-filter flag all match.
            /// </summary>
            internal bool Matches(Objective o, ExcitedFilterPair filter, bool tunableFilterEngaged)
            {
                if (Matches(o) && Matches(filter) && tunableFilterEngaged == TunableFilterEngaged)
                    return true;
                return false;
            }

            /// <summary>
            /// Compares IDStrings through NameHelpers.NamesMatch rather than by object identity, so
            /// an objective loaded from file still matches a live one.
            /// </summary>
            internal bool Matches(Objective o)
            {
                return NameHelpers.NamesMatch(o.IDString, Objective.IDString);
            }

            internal bool Matches(ExcitedFilterPair filter)
            {
                return NameHelpers.NamesMatch(filter.IDString, ExcitedFilterPair.IDString);
            }



            /// <summary>
            /// The stored binning must not exceed the requested binning, the stored ROI must
            /// contain the requested ROI, and mirror and rotate must be equal. For example, stored
            /// binning 1 with ROI 0,0,1024x1024 is compatible with binning 2 and ROI
            /// 100,100,200x200.
            /// </summary>
            internal bool CompatibleWith(CameraSettings settings)
            {
                return CameraSettings.Binning <= settings.Binning && CameraSettings.ROI.Contains(settings.ROI)
                    && CameraSettings.MirrorImage == settings.MirrorImage && CameraSettings.RotateImage == settings.RotateImage;
            }

            private void InternalSetImageArray(Array image)
            {
                InternalSetArray(MakeInternalArrayFromImage(image));
            }

            /// <summary>
            /// Any element type other than byte is handled as ushort by MakeInternalArrayFromImage,
            /// so other types fail at its cast.
            /// </summary>
            private bool IsArrayOfBytes(Array image)
            {
                return image.GetType().GetElementType() == typeof(byte);
            }

            /// <summary>
            /// A rank-3 image keeps only plane 0. Ushort data is stretched from the 0 to 4095 input
            /// range into the 0 to 255 byte range; byte data is used as is.
            /// </summary>
            private byte[,] MakeInternalArrayFromImage(Array image)
            {
                byte[,] outarray = null;
                if (IsArrayOfBytes(image))
                {
                    if (image.Rank == 3)
                        Cyvirel.ImageMath.General.ExtractPlane(ref outarray, (byte[,,])image, 0);
                    else
                        outarray = (byte[,])image;
                }
                else
                {
                    ushort[,] internalUshortArray = null;

                    if (image.Rank == 3)
                        Cyvirel.ImageMath.General.ExtractPlane(ref internalUshortArray, (ushort[,,])image, 0);
                    else
                        internalUshortArray = (ushort[,])image;

                    Cyvirel.ImageMath.Transform.Stretch(ref outarray, internalUshortArray,
                                                    (byte)0, (byte)255,
                                                    (ushort)0, (ushort)4095, true);
                }
                return outarray;
            }


            /// <summary>
            /// Returns element 1 of the min, mean and max results, the mean over the central
            /// region.
            /// </summary>
            internal static float FindCentralSignal(byte[,] image)
            {

                Rectangle centralRegion = CentralRegion(ArrayUtil.Rectangle(image));

                float[] vals = null;
                Cyvirel.ImageMath.Inspect.MinMeanMaxForRegion(ref vals, image, CentralMask(centralRegion), centralRegion.Location);

                return vals[1];
            }

            internal static float FindCentralSignal(ushort[,] image)
            {

                Rectangle centralRegion = CentralRegion(ArrayUtil.Rectangle(image));

                float[] vals = null;
                Cyvirel.ImageMath.Inspect.MinMeanMaxForRegion(ref vals, image, CentralMask(centralRegion), centralRegion.Location);

                return vals[1];
            }

            
            /// <summary>
            /// Quarter-size region centred on the ROI. For a 1024x768 image centred at (512,384),
            /// the size is 256x192 and the origin (384,288).
            /// </summary>
            internal static Rectangle CentralRegion(Rectangle roi)
            {
                Size centralRoi = roi.Size.DivideBy(4);
                return new Rectangle(roi.Center() - centralRoi.DivideBy(2), centralRoi);
            }

            /// <summary>
            /// Every mask pixel is 255, so every pixel in the central region counts toward the
            /// mean.
            /// </summary>
            private static byte[,] CentralMask(Rectangle roi)
            {
                byte[,] mask = new byte[roi.Height, roi.Width];
                mask.AssignAll((byte)255);
                return mask;
            }




            #region IDeepCopyable members

            /// <summary>
            /// Copies by a full serialization round trip, so the copy shares no image array with
            /// the original.
            /// </summary>
            public FluorescenceReference DeepCopy()
            {
                return (FluorescenceReference)Serializer.DeepCopyOf(this);
            }

            #endregion

            #region IMangoSerializable

            /// <summary>
            /// Version 3 writes the ExcitedFilterPair key; versions before 3 stored a FilterPair
            /// key, which Deserialize converts.
            /// </summary>
            public void Serialize(Mango.Serialization.Serializer ser)
            {
                ser.Serialize(3, "Version");
                ser.Serialize(Objective, "Objective");
                ser.Serialize(AcquiredTime, "Acquired Time");
                ser.Serialize(CameraSettings, "Camera Settings");
                ser.Serialize(CentralSignalLevel, "Central Signal Level");
                ser.Serialize(Description, "Description");
                ser.Serialize(ExposureMs, "Exposure (ms)");
                ser.Serialize(ExcitedFilterPair, "ExcitedFilterPair");
                ser.Serialize(Name, "Name");
                ser.Serialize(TunableFilterEngaged, "TunableFilterEngaged");
                ser.Serialize(Array, "Image");
            }



            /// <summary>
            /// Accepts versions 1 to 3. Every version reads the tunable flag, name and image. The
            /// stored central signal level is used as is and is not recomputed from the image.
            /// </summary>
            public void Deserialize(Mango.Serialization.Serializer ser)
            {
                int version = ser.Deserialize<int>("Version");

                if (version != 1 && version != 2 && version != 3)
                    throw new ArgumentOutOfRangeException(string.Format("Cannot read version {0} of FluorescenceReference.", version));

                Objective = ser.Deserialize<Objective>("Objective");

                InternalSetAcquiredTime(ser.Deserialize<DateTime>("Acquired Time"));
                InternalSetCameraSettings(ser.Deserialize<CameraSettings>("Camera Settings"));
                InternalSetCentralSignalLevel(ser.Deserialize<float>("Central Signal Level"));

                string descriptionFromFile = ser.Deserialize<string>("Description");

                InternalSetExposureMs(ser.Deserialize<float>("Exposure (ms)"));

                if (version < 3)
                {
                    // Older files hold a plain filter pair, which is converted through
                    // FromLegacyFilterPair.
                    FilterPair filter = ser.Deserialize<FilterPair>("FilterPair");
                    InternalSetExcitedFilterPair(ExcitedFilterPair.FromLegacyFilterPair(filter));

                    // The legacy filter IDString inside the saved description is replaced with the
                    // converted pair's IDString, so the description matches the new key.
                    InternalSetDescription(descriptionFromFile.Replace(ExcitedFilterPair.FilterPair.IDString,
                        ExcitedFilterPair.IDString));
                }
                else
                {
                    InternalSetExcitedFilterPair(ser.Deserialize<ExcitedFilterPair>("ExcitedFilterPair"));
                    InternalSetDescription(descriptionFromFile);
                }
                

                
                InternalSetName(ser.Deserialize<string>("Name"));
                InternalSetTunableFilterEngaged(ser.Deserialize<bool>("TunableFilterEngaged"));
                // The image is read back as an 8-bit 2D array, so MakeInternalArrayFromImage's
                // conversion does not run on load.
                InternalSetArray(ser.Deserialize<byte[,]>("Image"));


                
            }

            #endregion
        }
    }
}
