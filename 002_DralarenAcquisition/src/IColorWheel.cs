namespace Dralaren.Acquisition
{
   /// <summary>
   /// Read-only view of the color wheel for callers that must not move it.
   /// </summary>
   public interface IColorWheelInfo
   {
      /// <summary>
      /// The maximum rate at which the color wheel is capable of spinning, in revolutions per second.
      /// </summary>
      float MaxRevolutionsPerSecond { get; }

      /// <summary>
      /// The rate at which the color selected is currently spinning, in revolutions per second.
      /// </summary>
      /// <remarks>
      /// Much of the time when this value will be queried, it will have settled down to
      /// either spinning at a constant speed or have arrived.
      /// </remarks>
      float CurrentRevolutionsPerSecond { get; }

      /// <summary>
      /// Returns the color that is in the optical path.
      /// </summary>
      /// <remarks>
      /// The answer is the color that is in the optical path,
      /// even if the wheel has been asked to go spin.
      /// </remarks>
      ColorWheelColor CurrentColor { get; }
   }

   /// <summary>
   /// Adds control of the wheel on top of the read-only view.
   /// </summary>
   public interface IColorWheel : IColorWheelInfo
   {
      /// <summary>
      /// Moves a filter into the optical path, which is distinct from SetSpinning.
      /// </summary>
      void SelectColor(ColorWheelColor color);

      /// <summary>
      /// Starts the filter wheel spinning at the rate specified - not to be confused with moving to a new filter.
      /// </summary>
      /// <param name="revolutionsPerSecond">The speed.</param>
      /// <remarks>If the speed is faster than that possible (see the max rate), the wheel
      /// will spin at the maximum rate.
      /// For example, if 3 revolutions per second are requested, and the wheel has 4 positions
      /// that each take 100 ms, the wheel will spin at a rate of 2.5 revolutions per second.
      /// When the wheel is running at a given speed in revolutions per second, but it is
      /// not in a filter position, the value of the CurrentColor is ColorWheelColor.Spinning.
      /// </remarks>
      void SetSpinning(float revolutionsPerSecond);
   }
}
