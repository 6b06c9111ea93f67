/*
 * Pairs a fixed trinocular position with its display name, computed on each read by PublicName.
 */
namespace Dralaren.Acquisition
{
   public class TrinocPositionWrapper
   {
      private readonly TrinocPosition mTp;

      public TrinocPositionWrapper(TrinocPosition tp)
      {
         mTp = tp;
      }

      public string Name
      {
          get { return mTp.PublicName(); }
      }

      public TrinocPosition Value
      {
         get { return mTp; }
      }
   }
}
