using FenteRia;
using Mango.Data;
using Dralaren.Acquisition;
using Scanner.Data;
using System.Collections.Generic;

namespace Scanner.Acquisition
{
    public interface IServiceSlideScanner : IVectorizedSlideScanner
    {
        /// <summary>Acquire bright-field or fluorescence fiducial images.</summary>
        List<T> Take4xFiducialImages<T>(List<PointD_3D> sites, float exposure, ImagePipelineDelegate<T> projection);

        StageRegionWithOrigin GetStageRegionWithOrigin(StageRegionType regionType);

        /// <summary>
        /// The turret position is passed through as given; no range is checked at this level.
        /// </summary>
        void MakeObjectiveAccessible(int turretPosition);

        void MakeEpiFilterAccessible(int turretPosition);

        /// <summary>
        /// Suspend control of the LCTF motors.
        /// </summary>
        void SuspendLCTFMotorControl();

        /// <summary>
        /// Power on all LCTF motors and return them to a known good state,
        /// typically their home positions.
        /// </summary>
        void ResetAndHomeLCTFMotorControl();
    }
}
