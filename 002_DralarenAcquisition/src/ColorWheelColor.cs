/*
 * Defines color wheel positions; negative values are states such as spinning, not positions.
 */
namespace Dralaren.Acquisition
{
   public enum ColorWheelColor
   {
      Uninitialized = -3,
      Spinning = -2,
      Indeterminate = -1,
      Red = 0,
      Clear = 1,
      Green = 2,
      Reserved3 = 3,
      Blue = 4,
      Reserved5 = 5,
      /// <summary>
      /// Aliases of the values above, so RED equals Red.
      /// </summary>
      RED = Red,
      CLEAR = Clear,
      GREEN = Green,
      BLUE = Blue,
      Bad = 6,
      Blank,
      Brightfield,
      Empty,
      FL_Open,
      Purple,
      TL_1,
      TL_3,
      W,
      White,
      Yellow
   }
}
