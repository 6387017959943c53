/*
 * Sets up the add-in's process-level services and tears them down again. Bootstrap stores the
 * product name, registers it with the A360 adapter along with a version read from this assembly,
 * hooks process-wide exception handlers, runs mapper setup and registers the sign-in manager's
 * Oxygen observer. If the user is signed in to A360 but not to SMK, it continues that sign-in.
 * Shutdown signs out, then detaches the handlers and the observer that Bootstrap attached.
 */
using System.Diagnostics;
using Autodesk.SmartMonkey.Service.Interface;
using Autodesk.SmartMonkey.Service.Util;
using Autodesk.SmartMonkey.Utility;
using System;
using System.Reflection;
using System.Threading.Tasks;

namespace Autodesk.SmartMonkey.Service.Impl
{
    public class AddonService : IAddonService
    {
        private string _productName = string.Empty;
        /// <summary>
        /// Created by the factory when the service is constructed, so it already exists before
        /// Bootstrap runs.
        /// </summary>
        private ISignInManager _signInManager = Autodesk.SmartMonkey.API.ServiceFactory.CreateSignInManager();

        public void Bootstrap(string productName)
        {
            _productName = productName;
            // The version comes from the file-version resource of the assembly holding this class,
            // not from the host executable.
            string sDesktopClientProductVersion = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).ProductVersion;

            SDK.ServiceClientFacade.GetA360Adapter().AddProductInfo(productName, sDesktopClientProductVersion);
            // These are process-wide events, and each Bootstrap call adds one more subscription.
            // Shutdown removes one per call, using the same method groups.
            AppDomain.CurrentDomain.UnhandledException += OnUnhandledException;
            TaskScheduler.UnobservedTaskException += OnUnobservedTaskException;

            MapperConfig.Initialize();

            _signInManager.RegisterOxygenObserver();

            //support auto login
            if (_signInManager.IsSignedInA360() && !_signInManager.IsSignedInSMK())
            {
                _signInManager.FollowupA360SignIn(false);
            }
        }

        public void Shutdown()
        {
            // Sign-out runs while the handlers are still attached, so a crash during sign-out is
            // still logged.
            _signInManager.SignOutSmartMonkey();

            AppDomain.CurrentDomain.UnhandledException -= OnUnhandledException;
            TaskScheduler.UnobservedTaskException -= OnUnobservedTaskException;
            _signInManager.UnRegisterOxygenObserver();
        }


        public void LogWarn(object obj, string errMsg, Exception ex = null)
        {
            LogUtilities.LogWarn(obj, errMsg, ex);
        }

        public bool IsAppSettingEnabled(string key)
        {
            return CommonUtilities.IsEnabledAppSetting(key);
        }

        /************************************************************************/
        /* IAddonService                                                        */
        /************************************************************************/

        public string ProductName
        {
            get { return _productName; }
        }

        /************************************************************************/
        /* Private methods                                                      */
        /************************************************************************/

        void OnUnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // ExceptionObject is typed as object and may not be an Exception. In that case nothing
            // is logged, but the dump and exit still happen.
            Exception ex = e.ExceptionObject as Exception;
            if (ex != null)
            {
                LogUtilities.LogWarn(this, ex.Message, ex);
            }

            SendMiniDumpAndExit();
        }

        private void OnUnobservedTaskException(object sender, UnobservedTaskExceptionEventArgs e)
        {
            // Marking the exception observed stops the runtime from escalating it. The full
            // ToString, stack trace included, is logged instead.
            e.SetObserved();
            LogUtilities.LogWarn(sender, e.Exception.ToString(), e.Exception);
        }

        private void SendMiniDumpAndExit()
        {
            API.Util.CERMgd.SendMiniDump();

            // The process exits with code 0 right after the dump is sent.
            System.Environment.Exit(0);
        }
    }
}
