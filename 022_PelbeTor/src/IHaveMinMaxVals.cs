namespace PelbeTor
{
   /// <summary>
   /// Stateful object derived from another that has accumulated the min and
   /// max values recorded from a source object.
   /// </summary>
   public interface IHaveMinMaxVals
   {
      /// <summary>
      /// The minimum pixel values recorded by this object.
      /// </summary>
      double[] MinVals { get; }

      /// <summary>
      /// The maximum pixel values recorded by this object.
      /// </summary>
      double[] MaxVals { get; }
   }
}
