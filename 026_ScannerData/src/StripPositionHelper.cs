namespace Scanner.Data
{
    /// <summary>
    /// Estimates strip X position in microns from stage counter readings. It keeps a smoothed
    /// per-reading velocity and backs the position off by the trigger delay.
    /// </summary>
    public class StripPositionHelper
    {
        private readonly int X0;
        private readonly double CountsPerMicron;

        private double Xmo1;
        private double modt1;
        private double TriggerDelayInFrames;


        public StripPositionHelper(int startXCounts, double countsPerMicron, double triggerDelayInFrames)
        {
            X0 = startXCounts;
            CountsPerMicron = countsPerMicron;
            TriggerDelayInFrames = triggerDelayInFrames;
        }

        /// <summary>
        /// Must be called once per reading, in order; each call updates the velocity state. The
        /// first call starts from zero position and velocity.
        /// </summary>
        public double CalculateXStripOffset(int stageXCounts)
        {
            // convert PC counts to microns
            double XStoreN = (stageXCounts - X0) / CountsPerMicron;

            // Xdif is the distance the stage just traveled since the previous pc count.
            double Xdif = XStoreN - Xmo1;

            // the estimate of the change in velocity
            double accel = (Xdif - modt1) / 2;

            // integrate acceleration to get velocity
            modt1 = modt1 + accel;

            // save the position
            Xmo1 = XStoreN;

            // subtract the trigger offset
            double dtF = TriggerDelayInFrames * modt1;
            double Xf = (Xmo1 - dtF);

            return Xf;
        }
    }
}
