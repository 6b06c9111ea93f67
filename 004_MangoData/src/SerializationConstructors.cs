// Parameterless constructors the Mango serializer needs (it creates objects with
// Activator.CreateInstance(type, true) before calling Deserialize).

namespace MsiEngine
{
    partial class SpectralLibrary
    {
        /// <summary>For the serializer.</summary>
        protected SpectralLibrary() { }
    }
}

namespace Mango.Data
{
    partial class AcquireSettings
    {
        /// <summary>For the serializer.</summary>
        protected AcquireSettings() { }
    }
    partial class AnnotationEvent
    {
        /// <summary>For the serializer.</summary>
        protected AnnotationEvent() { }
    }
    partial class AnnotationTagEvent
    {
        /// <summary>For the serializer.</summary>
        protected AnnotationTagEvent() { }
    }
    partial class Band
    {
        /// <summary>For the serializer.</summary>
        protected Band() { }
    }
    partial class BandProperties
    {
        /// <summary>For the serializer.</summary>
        protected BandProperties() { }
    }
    partial class ReferenceCalibrationTable
    {
        /// <summary>For the serializer.</summary>
        protected ReferenceCalibrationTable() { }
    }
    partial class CameraDescription
    {
        /// <summary>For the serializer.</summary>
        protected CameraDescription() { }
    }
    partial class CellMembraneRegion
    {
        /// <summary>For the serializer.</summary>
        protected CellMembraneRegion() { }
    }
    partial class ClassObjectRegion
    {
        /// <summary>For the serializer.</summary>
        protected ClassObjectRegion() { }
    }
    partial class ComponentImage
    {
        /// <summary>For the serializer.</summary>
        protected ComponentImage() { }
    }
    partial class ComponentRegion
    {
        /// <summary>For the serializer.</summary>
        protected ComponentRegion() { }
    }
    partial class Cube
    {
        /// <summary>For the serializer.</summary>
        protected Cube() { }
    }
    partial class CubeInfo
    {
        /// <summary>For the serializer.</summary>
        protected CubeInfo() { }
    }
    partial class EmissionFilter
    {
        /// <summary>For the serializer.</summary>
        protected EmissionFilter() { }
    }
    partial class ExcitationFilter
    {
        /// <summary>For the serializer.</summary>
        protected ExcitationFilter() { }
    }
    partial class ExcitedFilterPair
    {
        /// <summary>For the serializer.</summary>
        protected ExcitedFilterPair() { }
    }
    partial class FilteredImageInfo<T>
    {
        /// <summary>For the serializer.</summary>
        protected FilteredImageInfo() { }
    }
    partial class FilterPair
    {
        /// <summary>For the serializer.</summary>
        protected FilterPair() { }
    }
    partial class FilterPairKit
    {
        /// <summary>For the serializer.</summary>
        protected FilterPairKit() { }
    }
    partial class FixedFilter
    {
        /// <summary>For the serializer.</summary>
        protected FixedFilter() { }
    }
    partial class FluorescenceReferenceStore
    {
        /// <summary>For the serializer.</summary>
        protected FluorescenceReferenceStore() { }
    }
    partial class ImageInfo
    {
        /// <summary>For the serializer.</summary>
        protected ImageInfo() { }
    }
    partial class InstrumentResponsivity
    {
        /// <summary>For the serializer.</summary>
        protected InstrumentResponsivity() { }
    }
    partial class MultiBandCubeInfo
    {
        /// <summary>For the serializer.</summary>
        protected MultiBandCubeInfo() { }
    }
    partial class NamedComponentRegion
    {
        /// <summary>For the serializer.</summary>
        protected NamedComponentRegion() { }
    }
    partial class PhenotypeResult
    {
        /// <summary>For the serializer.</summary>
        protected PhenotypeResult() { }
    }
    partial class Region
    {
        /// <summary>For the serializer.</summary>
        protected Region() { }
    }
    partial class ROIAnnotation
    {
        /// <summary>For the serializer.</summary>
        protected ROIAnnotation() { }
    }
    partial class RunDataAttribute
    {
        /// <summary>For the serializer.</summary>
        protected RunDataAttribute() { }
    }
    partial class SpectralLibrary
    {
        /// <summary>For the serializer.</summary>
        protected SpectralLibrary() { }
    }
    partial class SpectralLibraryElement
    {
        /// <summary>For the serializer.</summary>
        protected SpectralLibraryElement() { }
    }
    partial class SpectralRegion
    {
        /// <summary>For the serializer.</summary>
        protected SpectralRegion() { }
    }
    partial class SpectralSegment
    {
        /// <summary>For the serializer.</summary>
        protected SpectralSegment() { }
    }
    partial class SpectralSegmentBasis
    {
        /// <summary>For the serializer.</summary>
        protected SpectralSegmentBasis() { }
    }
    partial class SpectralSegmentRules
    {
        /// <summary>For the serializer.</summary>
        protected SpectralSegmentRules() { }
    }
    partial class TMACore
    {
        /// <summary>For the serializer.</summary>
        protected TMACore() { }
    }
    partial class TMACoreAnnotation
    {
        /// <summary>For the serializer.</summary>
        protected TMACoreAnnotation() { }
    }
    partial class UnmixedScanProperties
    {
        /// <summary>For the serializer.</summary>
        protected UnmixedScanProperties() { }
    }
    partial class WhiteReferenceStore
    {
        /// <summary>For the serializer.</summary>
        protected WhiteReferenceStore() { }
    }
    partial class FluorescenceReferenceStore
    {
        partial class FluorescenceReference
        {
            /// <summary>For the serializer.</summary>
            protected FluorescenceReference() { }
        }
    }
    partial class WhiteReferenceStore
    {
        partial class WhiteReference
        {
            /// <summary>For the serializer.</summary>
            protected WhiteReference() { }
        }
    }
}
