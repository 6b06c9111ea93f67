namespace Dralaren.Acquisition
{
   /// <summary>
   /// Represents a device that is connected to the computer and has complex initialization procedure intended to make it ready for use.
   /// </summary>
   public interface IComplexSetup
   {
      /// <summary>
      /// Gets a value indicating whether the device is currently connected.
      /// </summary>
      /// <value>
      ///   <c>true</c> if this device is connected; otherwise, <c>false</c>.
      /// </value>
      bool IsConnected { get; }

      /// <summary>
      /// Gets a value indicating whether the system is safe to be initialized.
      /// </summary>
      /// <value>
      ///   <c>true</c> if this instance is safe to initialize; otherwise, <c>false</c>.
      /// </value>
      bool IsSafeToInitialize { get; }

      /// <summary>
      /// Gets a value indicating whether this device is initialized for use by the system.
      /// </summary>
      /// <value>
      ///   <c>true</c> if this instance is initialized; otherwise, <c>false</c>.
      /// </value>
      bool IsInitialized { get; }

      /// <summary>
      /// Connects to the associated hardware.
      /// </summary>
      void Connect();

      /// <summary>
      /// Makes the system safe to initialize.
      /// </summary>
      void MakeSafeToInitialize();

      /// <summary>
      /// Performs the initialization procedure required after the IsConnected
      /// property has become true.
      /// </summary>
      void InitializeAfterConnect();

      /// <summary>
      /// Performs any shutdown procedure necessary prior to disconnecting the system
      /// from the computer.
      /// </summary>
      void ShutdownBeforeDisconnect();

      /// <summary>
      /// Disconnects the device from the computer.
      /// </summary>
      void Disconnect();

      /// <summary>
      /// Reports that an emergency event is happening or going to happen. Cannot recover from after this happens.
      /// </summary>
      void ReportEmergency();
   }
}
