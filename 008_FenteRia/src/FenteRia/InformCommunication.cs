/*
 * Checks that a recent enough build of the external imaging application is installed, starts it if
 * no process with that name is running, and hands it a file path over a local named-pipe service.
 * SendFileToInform runs the steps in a fixed order: version check, launch, optional window raise,
 * then send, so the pipe call is only tried once a qualifying install has been found. Each failure
 * is logged and rethrown as InformCommunicationException, so callers can catch that one type.
 */
namespace FenteRia
{
	using System;
	using System.Diagnostics;
	using System.Linq;
	using System.Threading;

	using System.ServiceModel;
	using System.ServiceModel.Channels;

	public class InformCommunication
	{
		Version m_minimumInformVersion;
		string m_inform = "inForm";

		/// <summary>
		/// Matches processes by name without the extension, so any running instance counts,
		/// whatever its version or install path.
		/// </summary>
		bool InformIsRunning { get { return Process.GetProcessesByName(m_inform).Any(); } }

		InstalledVersionInfo InstalledInform { get { return InstalledApplications.GetLatestVersion(m_inform); } }

		/// <summary>
		/// InstalledInform returns null when none is found, so this returns false in that case.
		/// </summary>
		public bool HasValidInformVersion { get { var installed = InstalledInform; return installed != null && installed.Version >= m_minimumInformVersion; } }

		/// <summary>
		/// Throws if no process has this name, so use it only after LaunchInformIfNeeded.
		/// </summary>
		Process InformProcess { get { return Process.GetProcessesByName(m_inform).First(); } }

		public InformCommunication(Version minimumVersion)
		{
			m_minimumInformVersion = minimumVersion;
		}

		public void SendFileToInform(string fullFilePath, bool bringToFront = false)
		{
			// Throws before anything is started when no install is found or the newest one is
			// below the minimum.
			ValidateInformVersion();
			LaunchInformIfNeeded();
			if (bringToFront)
				WindowUtil.BringWindowToFront(InformProcess.MainWindowHandle);
			SendFile(fullFilePath);
		}

		private void ValidateInformVersion()
		{
			if (!HasValidInformVersion)
			{
				// ToString(3) prints major.minor.build, e.g. 2.4.1, and throws if the minimum
				// version has fewer than three parts.
				var msg = String.Format("inForm must be upgraded; this feature requires inForm version {0}.", m_minimumInformVersion.ToString(3));
				Log.TraceError(msg);
				throw new InformCommunicationException(msg);
			}
		}
		private void LaunchInformIfNeeded()
		{
			if (!InformIsRunning)
			{
				try
				{
					// Any failure inside this try, including a null install lookup or a failed
					// start, ends up as the same "could not start" exception.
					var informProcess = Process.Start(InstalledInform.InstalledPath);
					var waits = 0;
					// Polls about once a second until the main window title contains the
					// application name. After 31 sleeps it breaks without error, so sending still
					// goes ahead if the window never appeared.
					while (!informProcess.MainWindowTitle.Contains(m_inform))
					{
						waits++;
						Thread.Sleep(1000);
						informProcess.Refresh();
						if (waits > 30)
							break;
					}
				}
				catch (Exception e)
				{
					Log.TraceError("Could not start an instance of inForm.", e);
					throw new InformCommunicationException("Could not start an instance of inForm.");
				}
			}
		}

		private void SendFile(string filePath)
		{
			try
			{
				var addr = new EndpointAddress("net.pipe://localhost/inForm/LoadImage");
				var callbacks = new CallBacks();
				InstanceContext context = new InstanceContext(callbacks);
				Binding binding = new NetNamedPipeBinding();
				// A duplex factory is needed because the contract has a callback side; CallBacks
				// only logs the message that comes back.
				var pipeFactory = new DuplexChannelFactory<IImageIPCContract>(context, binding, addr);
				try
				{
					var pipeProxy = pipeFactory.CreateChannel();
					pipeProxy.SendImageToPanel(filePath);
					// Closing the factory also closes the channel it made.
					pipeFactory.Close();
				}
				catch
				{
					// Abort tears the factory down without the graceful close, which could itself
					// throw on a faulted channel; the original error is then rethrown and wrapped
					// below.
					pipeFactory.Abort();
					throw;
				}
			}
			catch (Exception e)
			{
				Log.TraceError("Unable to send file to inForm: " + filePath, e);
				throw new InformCommunicationException("Error sending file to inForm.");
			}
		}
	}

	/// <summary>
	/// An exception defined for communication with inForm imaging software.
	/// </summary>
	public class InformCommunicationException : Exception
	{
		public InformCommunicationException(string msg) : base(msg) { }
	}


	/// <summary>
	/// A Callback for standardized communication with inForm imaging software.
	/// </summary>
	public class CallBacks : IImageIPCCallback
	{
		public void ImageReceivedByinForm(string message)
		{
			Log.TraceInformation(message);
		}
	}
}
