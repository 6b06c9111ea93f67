/*
 * Exposes a read-only description string for any implementing type.
 */
namespace Dralaren.Acquisition
{
   public interface IHasDescription
   {
      string Description { get; }
   }
}
