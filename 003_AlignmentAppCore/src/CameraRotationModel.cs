/*
 * Measures how far the camera frame is turned relative to the stage, using brightfield images from
 * the ORV20 objective. SetupForFocus moves to a checkerboard region of the setup grid slide,
 * limits XY travel around it and sets Z to 0. PerformRotationCalculation then takes images
 * alternately at the current position and at a point shifted along X. It coregisters each new
 * image with the one before and reports the result with a size and direction label until
 * cancelled.
 */
using FenteRia;
using Lego.Acquisition;
using Lego.Data;
using Mango.Data;
using Dralaren.Acquisition;
using Scanner.Acquisition;
using Scanner.Data;
using Scanner.Hardware;
using Scanner.Properties;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;

namespace AlignmentApp.Core
{
   /// <summary>
   /// The middle model layer for Camera Rotation Wizard, by which the camera, i.e., the frame, is aligned with the stage.
   /// </summary>
   public class CameraRotationModel : BaseAlignmentAppModel
   {
      /// <summary>
      /// Annotation compares the absolute reported value against these thresholds: 1.5 or more is
      /// large, from 0.8 up to 1.5 is the middle band, and below 0.8 is small.
      /// </summary>
      private const double RedThreshold = 1.5;
      private const double YellowThreshold = 0.8;
      private const int DisplayPrecision = 2;

      private readonly float mCamRotationExpTime = ConfigHelper.BrightfieldExposure10x;    // Exposure time for camrotation

      public CameraRotationModel(ILegoServiceScanner scanner)
         : base(scanner)
      {

      }

      public bool ScannerIsConnected => Scanner?.IsConnected ?? false;

      /// <summary>
      /// True when any objective on the scope has the name ORV20, the objective every taker and
      /// acquisition here uses.
      /// </summary>
      public bool HasRequiredObjective => Scanner.ScopeInfo.Objectives.Any(z => z.Name.Equals(MagCode.ORV20));

      /// <summary>
      /// Get the live view taker.
      /// </summary>
      public ILiveViewTaker<ushort[,]> BFMonoTaker => MakeBFLiveViewTaker(MagCode.ORV20, mCamRotationExpTime, ColorWheelColor.Brightfield);

      internal SharpnessTabulatorBF SharpnessTabulator => MakeSharpnessTabulatorBF(MagCode.ORV20, ColorWheelColor.Brightfield);

      /// <summary>
      /// Boilerplate for finding and moving to the alignment region for camera rotation.
      /// </summary>
      public void SetupForFocus()
      {
         // Slide 1 and slide 3 use their own checkerboard locations. Any other slide falls back to
         // half of 25e3 by 15e3, which is 12.5e3 by 7.5e3. That size is then used as a point.
         SizeD size = ConfigHelper.SetupCarrierGridSlide switch
                      {
                         1 => GridSlideInfo.CheckerBoard1Location,
                         3 => GridSlideInfo.CheckerBoard3Location,
                         _ => new SizeD(25e3, 15e3) / 2
                      };
         PointD loc = size.ToPointD;
         SizeD camRange = new SizeD(3e3, 2e3);
         MoveToAlignmentRegion(ConfigHelper.SetupCarrierGridSlide, loc, camRange);
         // Z is set only after the XY moves and after the travel box is applied.
         Scanner.MoveToZ(0);
      }

      /// <summary>
      /// Repeatedly alternate between two stage positions while calculating the amount of rotation needed.
      /// </summary>
      public void PerformRotationCalculation(CancellationTokenSource cancellationSource, IProgress<string> calcReporting)
      {
         PointD_3D primaryPoint = Scanner.StageInfo.CurrentPosition;
         SizeD mpp = Scanner.Get_MPP(MagCode.ORV20);
         System.Drawing.Rectangle sensorPatch = Scanner.VirtualSensorPatch;
         SizeD fieldOfView = mpp * sensorPatch.Size;
         // The second point is two thirds of a field width along X, so consecutive images overlap
         // by one third. A field 300 wide gives an offset of 200.
         double offset = fieldOfView.Width * 2 / 3;
         PointD_3D secondaryPoint = new PointD_3D(primaryPoint.X + offset, primaryPoint.Y, primaryPoint.Z);

         BFMonoTaker.SetupForAcquisition();

         CancellationToken token = cancellationSource.Token;
         double degError = 0;
         // The closure captures degError, so the log written on cancellation shows the error from
         // the most recent registration.
         token.Register(() => Log.TraceInformation(String.Format(Resources.SolutionCancellation, degError)));

         Queue<MonoImageWithExtent<ushort>> imageQueue = new();
         // The loop has no exit condition. It ends only when the token is cancelled and
         // ThrowIfCancellationRequested throws OperationCanceledException.
         for (bool usePrimaryPoint = true; ; usePrimaryPoint = !usePrimaryPoint)
         {
            token.ThrowIfCancellationRequested();
            PointD_3D location = usePrimaryPoint ? primaryPoint : secondaryPoint;
            MonoImageWithExtent<ushort> imageWithExtent = AcquireAt(location);
            imageQueue.Enqueue(imageWithExtent);

            // When there are two images in the queue, we can do the reg
            if (imageQueue.Count > 1)
            {
               // With two images queued, Dequeue removes the older one and Peek keeps the newer
               // one. One image stays behind to pair with the next acquisition, so after the first
               // pass every new image is registered against the one before it.
               SizeD coregisteredDiff = ImageRegistration.Coregister(imageQueue.Dequeue(), imageQueue.Peek(), 50, ConfigHelper.CameraRotationTolerance, ConfigHelper.CameraRotationBlurPixels, out degError);
               // Divides the vertical part of the registered shift by the height of the ORV20
               // scale.
               double rotDeg = coregisteredDiff.Height / Scanner.Get_MPP(MagCode.ORV20).Height;

               // This is used to calculate rotation angle and show GUI message
               if (usePrimaryPoint)
               {
                  // When the newest image is at the primary point, the pair runs from secondary to
                  // primary. Negating the value keeps the sign the same as for a
                  // primary-to-secondary pair.
                  rotDeg = -rotDeg;
               }
               string reportMessage = String.Format(Resources.CameraRotation, rotDeg.FormatSignificantUpTo(DisplayPrecision, DisplayPrecision), Annotation(rotDeg));
               calcReporting.Report(reportMessage);
            }
         }
      }
      // Core of PerformRotationCalculation.
      private MonoImageWithExtent<ushort> AcquireAt(PointD_3D location)
      {
         Scanner.MoveToXYZ(location);
         ushort[,] rawImage = BFMonoTaker.AcquireAtCurrentLocation();
         // The extent is centered on the commanded XY, and its size is the image's pixel size
         // times the ORV20 scale.
         SizeD rotatedSize = Scanner.Get_MPP(MagCode.ORV20) * rawImage.Size();
         MonoImageWithExtent<ushort> result = new MonoImageWithExtent<ushort>
                                              {
                                                 Image = rawImage,
                                                 Extent = location.XY.RectangleOnCenter(rotatedSize)
                                              };
         return result;
      }

      // Put in annotation to display things beautifully
      private string Annotation(double rotation)
      {
         StringBuilder sb = new StringBuilder();
         // Example: a value of -1.0 has magnitude 1.0, which falls between the thresholds and
         // selects VerySmallRotation.
         if (Math.Abs(rotation) >= RedThreshold)
         {
            sb.Append(Resources.LargeRotation);
         }
         else if (Math.Abs(rotation) >= YellowThreshold)
         {
            sb.Append(Resources.VerySmallRotation);
         }
         else
         {
            sb.Append(Resources.SmallRotation);
         }

         // Negative values are labelled clockwise. Zero and positive values are labelled
         // counterclockwise.
         string rotationDirection = (rotation < 0 ? Resources.ClockwiseRotation : Resources.CounterclockwiseRotation);

         return sb.Append(Resources.Bold + rotationDirection + Resources.BoldEnd).ToString();
      }
   }
}
