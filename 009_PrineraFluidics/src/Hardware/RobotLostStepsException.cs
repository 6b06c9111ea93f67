/*
 * Exception that records which kind of axis lost steps, set once at construction through
 * InitializeStrings, along with settable XY and Z distances. Each constructor passes its message
 * and inner exception to Exception and stores the axis type. DistanceXY starts as SizeD.Empty and
 * DistanceZ as 0 until a caller assigns them.
 */
using System;
using System.Security.Permissions;
using FenteRia;

namespace Prinera.Fluidics.Hardware
{
    public class RobotLostStepsException : Exception
    {
        #region Constructors
        /// <summary>
        /// Read-only from outside through AxisType; only InitializeStrings writes it.
        /// </summary>
        private LostStepsAxisType m_AxisType;
        private SizeD m_DistanceXY = SizeD.Empty;
        private int m_DistanceZ;
        /// <summary>
        /// Without a message argument, Message falls back to the default text supplied by
        /// Exception.
        /// </summary>
        public RobotLostStepsException(LostStepsAxisType axisType)
        {
            InitializeStrings(axisType);
        }
        public RobotLostStepsException(LostStepsAxisType axisType, string message)
            : base(message)
        {
            InitializeStrings(axisType);
        }
        public RobotLostStepsException(LostStepsAxisType axisType, string message, Exception innerException)
            : base(message, innerException)
        {
            InitializeStrings(axisType);
        }
        #endregion

        #region Properties
        public LostStepsAxisType AxisType
        {
            get { return m_AxisType; }
        }
        private void InitializeStrings(LostStepsAxisType axisType)
        {
            m_AxisType = axisType;
        }
        public SizeD DistanceXY
        {
            get
            {
                return m_DistanceXY;
            }
            set
            {
                m_DistanceXY = value;
            }
        }
        public int DistanceZ
        {
            get
            {
                return m_DistanceZ;
            }
            set
            {
                m_DistanceZ = value;
            }
        }
        #endregion

    }
}
