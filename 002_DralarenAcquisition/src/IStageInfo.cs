using FenteRia;

namespace Dralaren.Acquisition
{
   /// <summary>
   /// Something is a stage if it can be moved, and knows about some special
   /// limit positions.
   /// </summary>
   public interface IStageInfo
   {
      /// <summary>
      /// Retrieves the current stage position.
      /// </summary>
      /// <value>The current position.</value>
      PointD_3D CurrentPosition { get; }

      /// <summary>
      /// For derived interfaces that do not deal with Z axes. 
      /// Query the stage to determine if it has a z axis.
      /// </summary>
      /// <value><c>true</c> if this instance has z axis; otherwise, <c>false</c>.</value>
      bool HasZAxis { get; }

      /// <summary>
      /// Gets the range of x/y positions to which the stage
      /// may be commanded.
      /// </summary>
      /// <value>The x/y range.</value>
      RangeD_2D XYRange { get; }

      /// <summary>
      /// Gets the z range in microns.
      /// </summary>
      /// <value>The z range.</value>
      Range<float> ZRange { get; }

      /// <summary>
      /// Fixed positions that the stage can be moved to by the matching Move methods.
      /// </summary>
      PointD_3D HomePosition { get; }
      PointD_3D LoadPosition { get; }
      PointD_3D NominalZPosition { get; }
      /// <summary>
      /// Center of the region for the given index, as used by MoveToRegionCenter.
      /// </summary>
      PointD RegionCenter(int index);

      /// <summary>
      /// Gets the high-to-low guide tape travel range.
      /// Use for guide tape-driven stages (PS60):
      /// 
      /// The guide tape has an equivalent travel range as
      /// the XYRange above, so there is not a separate property
      /// that provides the guide tape range in microns... Just
      /// in units.
      /// </summary>
      /// <value>The guide tape range.</value>
      Range<float> GuideTapeRange { get; }

      /// <summary>
      /// Gets the ZMechStatus.
      /// </summary>
      ZMechanismStatus ZMechStatus { get; }
   }
}
