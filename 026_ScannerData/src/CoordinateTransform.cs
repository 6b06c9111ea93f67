using FenteRia;

namespace Scanner.Data
{
    /// <summary>
    /// Provides methods to transform scan positions into hardware stage positions, and hardware stage positions
    /// into nominal slide positions.
    /// </summary>
    public class CoordinateTransform
    {
        private double thetaShift;
        private PointD originShiftMicrons;

        /// <summary>
        /// Initializes this object with the specified theta shift and origin shift
        /// </summary>
        /// <param name="thetaShift">The theta shift of the slide within the stage</param>
        /// <param name="originShiftMicrons">The origin shift of the slide within the stage</param>
        public CoordinateTransform(double thetaShift, PointD originShiftMicrons)
        {
            this.thetaShift = thetaShift;
            this.originShiftMicrons = originShiftMicrons;
        }

        internal double ThetaShift { get { return thetaShift; } }
        internal PointD OriginShiftMicrons { get { return originShiftMicrons; } }

        /// <summary>
        /// Converts a scan position into a hardware stage position
        /// </summary>
        /// <param name="scanPosition">The scan position</param>
        /// <returns>The corresponding hardware stage position</returns>
        public PointD GetStagePosition(PointD scanPosition)
        {
            // The rotation is applied before the translation. For example, with a zero theta and
            // an origin shift of (100, 50), scan point (10, 20) maps to stage point (110, 70).
            return scanPosition.RotateCoordinates(thetaShift) + originShiftMicrons.ToSizeD;
        }

        /// <summary>
        /// Converts a hardware stage position into a nominal slide position
        /// </summary>
        /// <param name="stageCoords">The hardware stage position</param>
        /// <returns>The corresponding nominal slide position</returns>
        public PointD GetNominalPosition(PointD stageCoords)
        {
            // This is the exact inverse of GetStagePosition: it subtracts the origin first, then
            // rotates by the negated angle. Swapping these two steps would give a wrong position
            // whenever thetaShift is not zero.
            return (stageCoords - originShiftMicrons.ToSizeD).RotateCoordinates(-thetaShift);
        }
    }
}
