namespace Dralaren.Acquisition
{
   /// <summary>
   /// Hardware whose connection can be attempted once or polled for, with changes reported through
   /// ConnectionChangedEvent.
   /// </summary>
   public interface IConnectable
   {
      /// <summary>
      /// Determines whether this instance is currently connected.
      /// </summary>
      /// <returns>
      ///   <c>true</c> if this instance is connected; otherwise, <c>false</c>.
      /// </returns>
      bool IsConnected { get; }

      event ConnectionEventHandler ConnectionChangedEvent;
      /// <summary>
      /// Attempts to connect to hardware once.
      /// <returns>if the instance is connected after the call, true; otherwise, false</returns>
      /// </summary>
      bool ConnectNow();
      /// <summary>
      /// Retries the connection every intervalMs milliseconds instead of the single attempt made by
      /// ConnectNow.
      /// </summary>
      void StartConnectionPoll(int intervalMs);
      void Disconnect();
   }
}
