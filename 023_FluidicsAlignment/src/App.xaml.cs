using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Threading;
using Prinera.Fluidics;
using AlignmentApp.Core;
using Autofac;
using FenteRia;
using FTD2XX_NET;
using Lego.Data;
using Lego.Util;
using Lego.Widgets;
using Mango.Widgets;
using CommunityToolkit.Mvvm.Messaging;
using ConfigurationException = Dralaren.Acquisition.ConfigurationException;
using Scanner.Data;

namespace Fluidics.Alignment
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        private MainWindow m_mainWindow;
        private System.Threading.Mutex m_mutex;

        /// <summary>
        /// Order matters: the number format and single-instance checks exit before any log or
        /// config file is touched, and logging starts before configuration so config errors can be
        /// traced.
        /// </summary>
        private void OnStartup(object sender, StartupEventArgs e)
        {
            // start by checking the number formats - color info files can't
            // be saved if the format is wrong  
            if (!AppGlobalizationUtil.VerifyNumberFormat())
            {
                MessageBox.Show(AppGlobalizationUtil.WRONG_NUMBER_FORMAT_MSG, AppGlobalizationUtil.WRONG_NUMBER_FORMAT_TITLE, MessageBoxButton.OK, MessageBoxImage.Warning);
                // Exits at once rather than returning, because returning from Startup would still
                // leave the application running with no window.
                Environment.Exit(1);
            }

            // Keeps the mutex in m_mutex so it stays held for the life of the process and is
            // released in OnExit.
            CheckMutex();


            InitializeLogger();

            InitializeConfiguration(e);

            AppExceptionUtil.InitUnhandledExceptionHandler();

            using (var splashScreen = new Mango.Widgets.SplashScreen(Alignment.Properties.Resources.Splash, false))
            {
                var resources = new System.ComponentModel.ComponentResourceManager(typeof(MainWindow));
                splashScreen.Icon = Alignment.Properties.Resources.Icon;
                splashScreen.Show();
                // Pumps the WinForms message loop once so the splash screen paints before the slow
                // instrument setup blocks this thread.
                System.Windows.Forms.Application.DoEvents();


                try
                {
                    // This is in a try-catch block as opposed to a try-finally because
                    // exiting the app should immediately stop running the program when 
                    // any of these checks fail.
                    CreateInstrumentObjects();
                    // Setup communication bus
                    WeakReferenceMessenger.Default.Register(this, new MessageHandler<object, ResetFluidicsInstrumentMessage>((r, m) =>
                    {
                        // A reset message throws away the old container and instrument and builds
                        // new ones, then returns to the home editor so no view keeps the old
                        // instrument.
                        CreateInstrumentObjects();

                        GlobalCommands.GoToEditor(EditorType.Home);
                    }));
                    m_mainWindow = new MainWindow();
                    m_mainWindow.Show();
                }
                catch (Exception ex)
                {
                    // Driver, device-not-found and configuration failures all get the connection
                    // message; any other startup failure gets the generic message.
                    if (ex is FTDIDeviceNotFoundException || ex is ConfigurationException || ex is FTDI.FT_EXCEPTION)
                    {
                        MessageBox.Show(
                            $"Connection to the instrument has been lost. Please verify the EZ CAT cables are securely connected to your computer and power on the instrument. If the instrument is already powered on, the door lock may not be working as expected. Find further instructions here:\n\nCheck your connections and restart your instrument.\n\nIf the issue persists, please contact support@akoyabio.com.",
                            "Connection error!", MessageBoxButton.OK, MessageBoxImage.Warning);
                    }
                    else
                    {
                        MessageBox.Show(
                            $"Unable to startup. Is another instance running?\n\nIf yes, quit the other instance and try again. If no, contact Customer Support.",
                            "Startup", MessageBoxButton.OK, MessageBoxImage.Warning);
                    }

                    Log.TraceError("An error occurred during application startup.", ex);

                    // Exits the process right away; the finally block still closes the splash
                    // screen before the exit takes effect.
                    Environment.Exit(1);
                }
                finally
                {
                    splashScreen.Close();
                }
            }
        }

        private void OnDispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            // Only driver errors wrapped as the inner exception get the driver message; every
            // other unhandled UI exception is logged and shown as generic text. Both paths end the
            // process.
            if (e.Exception.InnerException is FTDI.FT_EXCEPTION exc)
            {
                Log.TraceError(exc.Message, exc);
                MessageBox.Show($"{FenteRia.MagicStrings.FTD2XX_FMT_MSG}{exc.Message}",
                    "FTD2XX Error!", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            else
            {
                Log.TraceError("An unhandled exception occurred.", e.Exception);
                MessageBox.Show($"{e.Exception.Message}.\n\nIf this issue persists, please {FenteRia.MagicStrings.FTD2XX_REPORT_MSG}", 
                    "An error occurred", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            Environment.Exit(1);
        }
        
        #region Methods
        private void InitializeLogger()
        {
            Log.Init(Path.GetFullPath(Path.Combine(AssemblyUtil.ApplicationLocation(), FenteRia.MagicStrings.WORKING_LOGS)));
            Log.TraceInformation($"Application HG revision: {Fluidics.Alignment.Properties.Resources.HgRevision}");
        }

        private void InitializeConfiguration(StartupEventArgs e)
        {
            // Looks for the first argument that starts with the config prefix and passes on the
            // text after the first '='. With no such argument, or no arguments at all, the empty
            // string is passed.
            if (e.Args.Length > 0)
            {
                string configArg = e.Args.FirstOrDefault(s => s.StartsWith(FakeInstrumentHelper.FUSION_CONFIG_PREFIX));

                if (!string.IsNullOrEmpty(configArg))
                {
                    // Split('=')[1] keeps only the part between the first and second '='. For
                    // "prefix=a=b" it passes "a".
                    ConfigHelper.InitConfig(configArg.Split('=')[1]);
                }
                else
                {
                    ConfigHelper.InitConfig(String.Empty);
                }
            }
            else
            {
                ConfigHelper.InitConfig(String.Empty);
            }
        }

        private void CheckMutex()
        {
            var assemblyName = Assembly.GetExecutingAssembly().GetName().Name;
            if (!AppMutexUtil.CanPhenoCyclerAlignmentAppRun(out m_mutex))
            {
                MessageBox.Show(
                    "The PhenoCycler Alignment Application is already running.\n\nIf this instance isn't functioning, you may need to terminate the process using the Task Manager or reboot the computer and try again.",
                    assemblyName + " - Startup Error", MessageBoxButton.OK, MessageBoxImage.Exclamation);

                System.Environment.Exit(1);
            }
        }

        private void CreateInstrumentObjects()
        {
            // Every call disposes the previous container and registers a new instrument, so
            // startup and each reset build a fresh object graph.
            AutoFacAppBuilder.CreateBuilder(new Mango.WPFWidgets.ModalDialogService(), InstantiateInstrument());
        }

        private static IConfigurableInstrument InstantiateInstrument()
        {
            // The fake instrument is used only when the configuration asks for fake hardware, so
            // configuration has to be initialised before this runs.
            var instrument = ConfigHelper.UseFakeHardware ? FakeInstrumentHelper.CreateFakeFluidicsInstrument() as IConfigurableInstrument
                : Instrument.LoadFromFile();
            
            Log.TraceInformation($"Loaded plumbing map revision: {instrument.LayoutVersion}");
            return instrument;
        }

        private void OnExit(object sender, ExitEventArgs e)
        {
            // The current screen is hidden first, so it leaves the instrument as it found it.
            m_mainWindow?.Shutdown();
            // Resolves the single registered instrument from whichever container is current, which
            // after a reset is the newest one.
            IConfigurableInstrument instrument = AutoFacAppBuilder.Container.Resolve<IConfigurableInstrument>();

            if (instrument != null)
            {
                instrument?.Disconnect();
                instrument?.Dispose();
            }
            try
            {
                // ReleaseMutex throws if this thread does not own the mutex, so it is wrapped to
                // log the failure instead of breaking shutdown.
                m_mutex?.ReleaseMutex();
                m_mutex?.Dispose();
            }
            catch (Exception ex)
            {
                Log.TraceError("Unable to delete singleton execution mutex.", ex);
            }
        }
        #endregion Methods
    }
}
