/*
 * Holds the outcome of a magnification calculation: a status with the measured X and Y
 * magnifications. The constructor derives their mean once, and all values are read-only from
 * outside.
 */
using FenteRia;

namespace AlignmentApp.Core
{
  public class MagCalculationResult
  {
    public enum CalculationStatus
    {
      Undefined,
      Success,
      Marginal,
      XYMismatchExcessive
    }

    private CalculationStatus status;
    private double xMagResult;
    private double yMagResult;
    private double meanMagResult;

    public MagCalculationResult(CalculationStatus stat, double xMag, double yMag)
    {
      ActualMagnificationX = xMag;
      ActualMagnificationY = yMag;
      // Plain average of X and Y. For example, 10.0 and 10.2 give 10.1.
      ActualMeanMagnification = (xMag + yMag) / 2.0; 
      Status = stat;
    }

    public CalculationStatus Status { get { return status; } private set { status = value; } }
    public double ActualMagnificationX { get { return xMagResult; } private set { xMagResult = value; } }
    public double ActualMagnificationY { get { return yMagResult; } private set { yMagResult = value; } }
    public double ActualMeanMagnification { get { return meanMagResult; } private set { meanMagResult = value; } }
  }
}
