/*
 * Prepares brightfield live view and sharpness measurement at checkerboard locations on the setup
 * grid slide for the 4x, 10x and 20x objectives. UpdateZ records the current stage Z. Each
 * SetupFor method then moves to its checkerboard region at that Z and replaces the stored taker
 * and tabulator, which are exposed through properties that only this class can set.
 */
namespace AlignmentApp.Core
{
    using FenteRia;
    using Lego.Acquisition;
    using Lego.Data;
    using Dralaren.Acquisition;
    using Scanner.Hardware;

    public class OpticalResolutionModel : BaseAlignmentAppModel
    {
        public OpticalResolutionModel(ILegoServiceScanner scanner) : base(scanner) { }

        /// <summary>
        /// This holds 0 until UpdateZ runs, and every setup call moves the stage to this Z.
        /// </summary>
        private double zPosAtOrigin;
        private ILiveViewTaker<ushort[,]> bfLiveViewTaker;
        private SharpnessTabulatorBF sharpnessTabulator;

        public ILiveViewTaker<ushort[,]> BFLiveViewTaker
        {
            get { return bfLiveViewTaker; }
            private set { bfLiveViewTaker = value; }
        }

        internal SharpnessTabulatorBF SharpnessTabulator
        {
            get { return sharpnessTabulator; }
            private set { sharpnessTabulator = value; }
        }

        public void SetupForFourX()
        {
            // 4x uses checkerboard 3, 10x uses checkerboard 2 and 20x uses checkerboard 1, each
            // with its own configured exposure.
            var objName = Localizer.FourX;
            var slideIdx = ConfigHelper.SetupCarrierGridSlide;
            var info = GridSlideInfo.CheckerBoard3Location;
            var exposure = ConfigHelper.BrightfieldExposure4x;
            MakeBFAndSharpnessTaker(objName, slideIdx, info.ToPointD, exposure);
        }
        public void SetupForTenX()
        {
            var objName = Localizer.TenX;
            var slideIdx = ConfigHelper.SetupCarrierGridSlide;
            var info = GridSlideInfo.CheckerBoard2Location;
            var exposure = ConfigHelper.BrightfieldExposure10x;
            MakeBFAndSharpnessTaker(objName, slideIdx, info.ToPointD, exposure);
        }
        public void SetupForTwentyX()
        {
            var objName = Localizer.TwentyX;
            var slideIdx = ConfigHelper.SetupCarrierGridSlide;
            var info = GridSlideInfo.CheckerBoard1Location;
            var exposure = ConfigHelper.BrightfieldExposure20x;
            MakeBFAndSharpnessTaker(objName, slideIdx, info.ToPointD, exposure);
        }
        public void UpdateZ()
        {
            zPosAtOrigin = Scanner.StageInfo.CurrentPosition.Z;
        }

        /// <summary>
        /// Move to the designated position and then create bf/sharp takers
        /// </summary>
        /// <param name="objName">objective name</param>
        /// <param name="slideIdx">slide index</param>
        /// <param name="stagePos">position on the slide</param>
        /// <param name="exposure">brightfield exposure</param>
        private void MakeBFAndSharpnessTaker(string objName, int slideIdx, PointD stagePos, float exposure)
        {
            var size = new SizeD(3000d, 2000d);
            // XY moves first and Z second, so the stage is at the recorded height before the
            // takers are made.
            MoveToAlignmentRegion(slideIdx, stagePos, size);
            Scanner.MoveToZ(zPosAtOrigin);

            // Both are recreated on every call, so after a change of objective the properties
            // refer only to the new objective.
            BFLiveViewTaker = MakeBFLiveViewTaker(objName, exposure, ColorWheelColor.White);
            SharpnessTabulator = MakeSharpnessTabulatorBF(objName, ColorWheelColor.White);
        }
    }
}
