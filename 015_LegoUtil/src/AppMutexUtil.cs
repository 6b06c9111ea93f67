/*
 * Named mutexes shared across the machine, one per application, control which instrument
 * applications may run at the same time. CreateApplicationMutex opens a named mutex that any
 * account may wait on, and returns it only when this call created it, so null means the name
 * already existed. Each Can...Run method first checks the applications it conflicts with through
 * IsApplicationRunning. It then creates its own mutex, tries to take it without waiting, and hands
 * it back through its out parameter so the caller can keep holding it.
 */
namespace Lego.Util
{
    using FenteRia;
    using System;
    using System.Security.AccessControl;
    using System.Security.Principal;
    using System.Threading;

    public static class AppMutexUtil
    {
        /// <summary>
        /// Mutex names shared between processes; removePrefix reduces each to the text before its
        /// first underscore for log messages.
        /// </summary>
        public static readonly string FUSION_APP_MUTEX = "FUSION_APP_MUTEX";
        public static readonly string PHENO_ALIGNMENT_APP_MUTEX = "PHENO_ALIGNMENT_APP_MUTEX";
        public static readonly string LEGO_ALIGNMENT_APP_MUTEX = "LEGO_ALIGNMENT_APP_MUTEX";
        public static readonly string IMAGING_APP_MUTEX = "IMAGING_APPLICATION_MUTEX";

        public static Mutex CreateApplicationMutex(string mutexName)
        {
            // Create a mutex security object for the mutex
            MutexSecurity securitySettings = new MutexSecurity();
            // The World SID covers every account, so processes running under other users can open
            // and wait on the same named mutex.
            securitySettings.AddAccessRule(new MutexAccessRule(
                new SecurityIdentifier(WellKnownSidType.WorldSid, null),
                MutexRights.Modify | MutexRights.Synchronize,
                AccessControlType.Allow));
            
            // create application mutex to check if app is already running
            bool firstInstance;
            // initiallyOwned is false, so nothing is taken here; firstInstance is true only when
            // the named mutex did not exist before this call.
            Mutex appMutex = new Mutex(false, mutexName, out firstInstance, securitySettings); // make it a named mutex
            
            // A null result tells every caller in this class that the application is already
            // running.
            return firstInstance ? appMutex : null;
        }

        /// <summary>
        /// True only when neither the LEGO alignment nor the FUSION application is running and this
        /// call both created and took the imaging mutex. The out mutex can still be owned when a
        /// conflicting application makes the result false.
        /// </summary>
        public static bool CanCameraBuilderRun(out Mutex imagerAppMutex)
        {
            bool legoAlignmentAppIsRunning = IsApplicationRunning(LEGO_ALIGNMENT_APP_MUTEX);
            bool legoRunning = IsApplicationRunning(FUSION_APP_MUTEX);

            imagerAppMutex = CreateApplicationMutex(IMAGING_APP_MUTEX);
            // A zero timeout makes WaitOne a non-blocking test; a null mutex and a failed acquire
            // both count as another copy already loaded.
            bool isAlreadyLoaded = imagerAppMutex == null || !imagerAppMutex.WaitOne(TimeSpan.Zero, true);

            if (isAlreadyLoaded)
            {
                string error = removePrefix(IMAGING_APP_MUTEX) + " is already running.";
                
                Log.TraceInformation(error); 
            }

            return (!(legoAlignmentAppIsRunning || legoRunning || isAlreadyLoaded));
        }
        
        /// <summary>
        /// Checks pheno alignment, imaging and LEGO alignment, the widest conflict set of the four
        /// Can...Run methods.
        /// </summary>
        public static bool CanLegoRun(out Mutex legoMutex)
        {
            bool phenoIsRunning = IsApplicationRunning(PHENO_ALIGNMENT_APP_MUTEX);
            bool imagerIsRunning = IsApplicationRunning(IMAGING_APP_MUTEX);
            bool alignmentAppIsRunning = IsApplicationRunning(LEGO_ALIGNMENT_APP_MUTEX);

            legoMutex = CreateApplicationMutex(FUSION_APP_MUTEX);
            bool isAlreadyLoaded = legoMutex == null || !legoMutex.WaitOne(TimeSpan.Zero, true);

            if (isAlreadyLoaded)
            {
                Log.TraceInformation(removePrefix(FUSION_APP_MUTEX) + " is already running.");
            }

            return (!(phenoIsRunning || imagerIsRunning || alignmentAppIsRunning || isAlreadyLoaded));
        }

        /// <summary>
        /// Conflicts only with FUSION and imaging; pheno alignment is not checked here.
        /// </summary>
        public static bool CanLegoAlignmentAppRun(out Mutex alignmentAppMutex)
        {
            bool legoRunning = IsApplicationRunning(FUSION_APP_MUTEX);
            bool imagerRunning = IsApplicationRunning(IMAGING_APP_MUTEX);

            alignmentAppMutex = CreateApplicationMutex(LEGO_ALIGNMENT_APP_MUTEX);
            bool isAlreadyLoaded = alignmentAppMutex == null || !alignmentAppMutex.WaitOne(TimeSpan.Zero, true);

            if (isAlreadyLoaded)
            {
                string error = removePrefix(LEGO_ALIGNMENT_APP_MUTEX) + " is already running.";
                Log.TraceInformation(error);
            }

            return (!(legoRunning || imagerRunning || isAlreadyLoaded));
        }

        /// <summary>
        /// FUSION is the only other application checked.
        /// </summary>
        public static bool CanPhenoCyclerAlignmentAppRun(out Mutex phenoAlignementAppMutex)
        {
            bool legoRunning = IsApplicationRunning(FUSION_APP_MUTEX);

            phenoAlignementAppMutex = CreateApplicationMutex(PHENO_ALIGNMENT_APP_MUTEX);
            bool isAlreadyLoaded = phenoAlignementAppMutex == null || !phenoAlignementAppMutex.WaitOne(TimeSpan.Zero, true);

            if (isAlreadyLoaded)
            {
                string error = removePrefix(PHENO_ALIGNMENT_APP_MUTEX) + " is already running.";
                Log.TraceInformation(error);
            }

            return (!(legoRunning || isAlreadyLoaded));
        }

        /// <summary>
        /// Tests another application's name by creating its mutex. If this call created the mutex
        /// and can take it, nothing else holds it, so it is released and disposed at once and the
        /// result is false. A null from CreateApplicationMutex means the name already exists; that
        /// case returns true without logging.
        /// </summary>
        public static bool IsApplicationRunning(string mutexName)
        {
            Mutex appMutexName = CreateApplicationMutex(mutexName);

            bool isRunning = true;
			if ( appMutexName != null )
			{
				isRunning = !appMutexName.WaitOne( TimeSpan.Zero, true );
				if ( !isRunning )
                {
					appMutexName.ReleaseMutex( );
					appMutexName.Dispose( );
                    appMutexName = null;
                }
				else 
				{
                    string error = removePrefix(mutexName) + " is already running.";
					Log.TraceInformation(error);
				}
			}
			return isRunning;
        }

        /// <summary>
        /// Keeps the text before the first underscore, e.g. "IMAGING_APPLICATION_MUTEX" becomes
        /// "IMAGING".
        /// </summary>
        private static string removePrefix(string mutexName)
        {
            return mutexName.Split('_')[0].Replace("_APP_MUTEX",string.Empty);
        }
    }
}
