/*
 * Hands a file path to a separately installed desktop application over a named-pipe WCF channel,
 * and starts that application first if no process with the expected name is running.
 * SendFileToInform drives the whole sequence. It checks the installed version against the minimum
 * given to the constructor, launches the process from its installed path and polls until its main
 * window title appears. It then optionally raises the window, and only after that sends the path.
 * A failure at the version, launch or send stage is logged and rethrown as
 * InformCommunicationException, so callers handle one exception type for these.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.ServiceModel;

namespace FenteRia
{
    public class InformCommunication
    {
        /// <summary>
        /// Serves three roles: the process name to look for, the application name used to search
        /// installed versions, and the text the launch wait expects in the window title.
        /// </summary>
        private readonly string ProcessName = "Inform";
        private System.Version MinimumInformVersion;

        #region Public

        public InformCommunication(System.Version minimumVersion)
        {
            this.MinimumInformVersion = minimumVersion;
        }

        private bool IsInformRunning()
        {
            return System.Diagnostics.Process.GetProcessesByName(ProcessName).Any();
        }

        private FenteRia.InstalledVersionInfo GetInformInfo()
        {
            return FenteRia.InstalledApplications.GetLatestVersion(ProcessName);
        }

        public bool HasValidInformVersion
        {
            get
            {
                bool retVal = false;
                // GetLatestVersion returns null when nothing is installed, so this getter returns
                // false in that case.
                FenteRia.InstalledVersionInfo info = this.GetInformInfo();
                if (info == null)
                {
                    return retVal;
                }
                System.Version thisVersion = info.Version;

                // Version comparison goes component by component, so an install of 3.2.1 passes a
                // minimum of 3.2, while 3.1.9 fails it.
                if (thisVersion >= this.MinimumInformVersion)//This means bigger or equal to
                {
                    retVal = true;
                }

                return retVal;
            }
        }

        private System.Diagnostics.Process GetInformProcess()
        {
            // First throws when no matching process exists, so this is only called after
            // StartInformInstanceIfNonePresent has made sure one is running.
            return System.Diagnostics.Process.GetProcessesByName(ProcessName).First();
        }

        public void SendFileToInform(string fullFilePath, bool bringToFront = false)
        {
            // The version check comes first so that no process is launched for an install that is
            // too old. The start must come before GetInformProcess, which needs a running process.
            EnsureCompatability();
            StartInformInstanceIfNonePresent();

            if(bringToFront)
            {
                WindowUtil.BringWindowToFront(GetInformProcess().MainWindowHandle);
            }

            SendViaIPC(fullFilePath);
        }
        #endregion

        private void EnsureCompatability()
        {
            if (!HasValidInformVersion)
            {
                string message = string.Format("This module requires an updated version of Inform to function ({0} or higher).  This requirement will be fulfilled with the 8.2 SP2 release.", this.MinimumInformVersion.ToString(3));
                Log.TraceError(message);
                throw new InformCommunicationException(message);
            }
        }


        private void StartInformInstanceIfNonePresent()
        {
            Process process;

            if (!IsInformRunning())
            {
                try
                {
                    // When nothing is installed, GetInformInfo returns null and the dereference
                    // here fails. That failure ends in the catch below like any other launch
                    // failure.
                    process = System.Diagnostics.Process.Start(this.GetInformInfo().InstalledPath);

                    //----
                    // Frequently, Inform claims it's started before it actually has due to MainWindowTitle not being set.  So, wait for the title for about 30 seconds.

                    int i = 0;
                    // The loop sleeps and refreshes up to 31 times, because i runs from 1 to 31
                    // before the break, which is roughly 31 seconds. On timeout it falls through
                    // without an error, and the send is still attempted.
                    while (!process.MainWindowTitle.Contains(ProcessName))
                    {
                        i++;
                        System.Threading.Thread.Sleep(1000);
                        process.Refresh();
                        if (i > 30)
                        {
                            break;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Could be because the file couldn't be found
                    Log.TraceError("Could not start Inform", ex);
                    throw new InformCommunicationException("Could not start Inform");
                }
            }
        }
        private void SendViaIPC(string fullFilePath)
        {
            try
            {
                EndpointAddress endpoint = new EndpointAddress("net.pipe://localhost/ImageIPCContract");
                // A new duplex channel is created on every call, with a fresh CallBacks instance
                // as the callback context. The endpoint address must match the one the running
                // application listens on.
                IImageIPCContract client = DuplexChannelFactory<IImageIPCContract>.CreateChannel(new InstanceContext(new CallBacks()), new NetNamedPipeBinding(), endpoint);
                try
                {
                    // The channel is closed after a successful send. On any failure the catch
                    // below aborts it instead, because Close on a faulted channel can throw again.
                    // It then rethrows so the outer catch can log the path and raise
                    // InformCommunicationException.
                    client.SendImageToPanel(fullFilePath);
                    ((ICommunicationObject)client).Close();
                }
                catch
                {
                    ((ICommunicationObject)client).Abort();
                    throw;
                }
            }
            catch(Exception ex)
            {
                Log.TraceError("Error sending file path to Inform: " + fullFilePath, ex);
                throw new InformCommunicationException("There was a problem communicating with Inform");
            }
        }
    }
}
