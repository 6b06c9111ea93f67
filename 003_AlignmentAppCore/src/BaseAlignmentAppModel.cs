using FenteRia;
using Lego.Acquisition;
using Lego.Data;
using Lego.Util;
using CommunityToolkit.Mvvm.Messaging;
using Mango.Data;
using Dralaren.Acquisition;
using Scanner.Data;
using Scanner.Hardware;
using Scanner.Properties;

namespace AlignmentApp.Core
{
   /// <summary>
   /// Common base for the scanner-based pieces of the AlignmentApp.
   /// </summary>
   public class BaseAlignmentAppModel
   {
      #region Construction

      /// <summary><inheritdoc cref="BaseAlignmentAppModel"/></summary>
      /// <param name="scanner"><inheritdoc cref="ILegoServiceScanner"/></param>
      public BaseAlignmentAppModel(ILegoServiceScanner scanner)
      {
         // The scanner is stored as given, with no null check, so every member except the
         // connection checks in derived models assumes a non-null scanner.
         Scanner = scanner;
      }

      #endregion Construction

      #region Data

      /// <summary>
      /// Get the scanner.
      /// </summary>
      protected ILegoServiceScanner Scanner { get; set; }

      #endregion Data

      #region Methods

      /// <summary>
      /// Bring the objectives in and the slide stage to z-limit, where most equipment in the
      /// scanner will not interfere, then make them compliant with other software in the system.
      /// </summary>
      public void MakeScannerSafe()
      {
         Scanner.MakeSafeFor(HardwareAction.ReturnToSafety);
      }

      /// <summary>
      /// Make the appropriate live view taker for the given format.
      /// </summary>
      protected ILiveViewTaker<ushort[,]> MakeBFLiveViewTaker(string objectiveName, float expTimeMs, ColorWheelColor color)
      {
         return Scanner.BFMonoInPlaceTaker(objectiveName, expTimeMs, color);
      }

      /// <summary>
      /// Builds a fresh tabulator on each call, with the resolution taken from the named objective
      /// and the colour passed by its enum name.
      /// </summary>
      internal SharpnessTabulatorBF MakeSharpnessTabulatorBF(string objectiveName, ColorWheelColor color)
      {
         return new SharpnessTabulatorBF(Scanner, new AcqResolution(Scanner.ScopeInfo.GetObjectiveByName(objectiveName)), color.ToString());
      }

      /// <summary>
      /// Move to the appropriate place to perform the function designated by member fields.
      /// </summary>
      protected void MoveToAlignmentRegion(int slideIndex, PointD site, SizeD range)
      {
         // Move into z soft limit, no xy limit
         WeakReferenceMessenger.Default.Send(new XYStageLimitsMessage(RectangleD.Empty));

         // Move to the center of the indicated slide
         Scanner.MoveToSlideCenter(slideIndex, EImagingMode.im_Brightfield);

         // Now go to this (cached) position
         Scanner.MoveToXY(site);

         // Apply a bounding box aligned with the FOV
         RectangleD camRange = site.RectangleOnCenter(range);
         // The limits are cleared before the moves and re-applied afterwards, so the slide-centre
         // move is not clipped by a box left over from an earlier region; the new box is centred
         // on the site and spans the given range.
         WeakReferenceMessenger.Default.Send(new XYStageLimitsMessage(camRange));
      }

      #endregion Methods
   }
}
