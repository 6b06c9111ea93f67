using Mango.Serialization;

namespace Dralaren.Acquisition
{
   /// <summary>
   /// An optics coupler the scanner owns and saves with its hardware settings.
   /// </summary>
   public interface IOpticsCouplerControl : IOpticsCoupler, IMangoSerializable
   {
   }
}
