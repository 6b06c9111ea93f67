using Cyvirel.ImageMath;
using FenteRia;

namespace Mango.Data
{
	/// <summary>
	/// This class has nothing to do with unmixing -- it comes from a library of
	/// colorspace conversion functions we use. 
	/// </summary>
	public partial class ColorimetryHelper
	{
		/// <summary>
		/// Monitors the specified lights.
		/// THIS NUMBER IS NOT ACCURATE -- do not use it for anything. It is
		/// here for historical reasons.
		/// </summary>
		/// <returns>The monitor.</returns>
		public static double[,] Monitor 
		{
            get
            {
                double[,] diagGun = null;
                // Builds a diagonal matrix from the gun strengths so the multiply scales each
                // primary column by its gun.
                Algebra.Diagonal (ref diagGun, GunStrength);

                double[,] toRet = null;
                Algebra.MatrixMultiply (ref toRet, BlendedPrimaries, diagGun);
                return toRet;
			}
		}

		/// <summary>
		/// Inverses the monitor.
		/// THIS NUMBER IS NOT ACCURATE -- do not use it for anything. It is
		/// here for historical reasons.
		/// </summary>
		/// <returns>The monitor.</returns>
		public static double[,] InverseMonitor
		{
			get
			{
                double[,] toRet = null;
                // Uses a pseudo-inverse, so a non-square or singular monitor matrix still gives a
                // result.
                Algebra.PInvert(ref toRet, Monitor);
                return toRet;
			}
		}
		
		/// <summary>
		/// Gets an array of standard wavelengths
		/// </summary>
		/// <value>The wavelength set.</value>
		public static double[] WavelengthSet
		{
			get { 
				// 31 samples from 400 to 700 in steps of 10: index 0 is 400, index 30 is 700.
				double[] wavelength = new double[31];
				for(int i=0;i<wavelength.Length;i++)
					wavelength[i] = 400+10*i;
				return wavelength; 
			}
		}

        internal static double[,] SOWILL
        {
            get
            {
                double[,] S0wL = null;
                // Scales each column of SO by the D65 value at the same index.
                Algebra.Diagonal(ref S0wL, D65);
                double[,] toRet = null;
                Algebra.MatrixMultiply(ref toRet, SO, S0wL);
                return toRet;
            }
        }


        /// <summary>
        /// White-bal, then color project
        /// 
        /// THIS NUMBER IS NOT ACCURATE -- do not use it for anything. It is
		/// here for historical reasons.
        /// </summary>
        public static double[,] QFAWILL
		{
			get
			{
                double[,] toRet = null;
                // Applies SOWILL first, then the inverse monitor, since the rightmost matrix acts
                // on the vector first.
                Algebra.MatrixMultiply(ref toRet, InverseMonitor, SOWILL);
				return toRet;
			}
		}

		/// <summary>
		/// Basically color project only -- there is no white balance
		/// THIS NUMBER IS NOT ACCURATE -- do not use it for anything. It is
		/// here for historical reasons.
		/// </summary>
		/// <value>The QF a.</value>
		public static double[,] QFA
		{
			get
			{
                double[,] toRet = null;
                // Same as QFAWILL but with SO in place of SOWILL, so the D65 scaling is left out.
                Algebra.MatrixMultiply(ref toRet, InverseMonitor, SO);
				return toRet;
			}
		}
	}
}
