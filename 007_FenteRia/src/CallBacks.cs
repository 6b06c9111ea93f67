/*
 * Implements the image IPC callback by tracing each received message.
 */
#nullable enable
namespace FenteRia {
  public class CallBacks : IImageIPCCallback {

    public void ImageReceivedByinForm(string message) {
      Log.TraceInformation(message);
    }
  }
}
