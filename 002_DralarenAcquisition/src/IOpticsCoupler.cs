/*
 * Exposes the magnification of an optical coupler as a float.
 */
namespace Dralaren.Acquisition
{
   public interface IOpticsCoupler
   {
      float Magnification { get; }
   }
}
