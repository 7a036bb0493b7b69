/*
 * Collects installer analytics events and sends them through a GA4 measurement library, stamping
 * each with app and device details gathered once. Init copies the GA4 configuration and caller
 * values into static fields, probes the screen, OS, language and device, and creates the library
 * instance. Then, under pendingsLock, it sets isInitialized and sends every event queued so far.
 * TrackEvent may be called before Init: until then it queues events under the same lock, and
 * afterwards it sends each one directly. Sending runs on thread-pool tasks, where CreateRequest
 * and CreateEvent add the shared properties and parameters to the event the library builds.
 */
using Quarefen.GA4Analytics;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using Xeam.VisualInstaller.Utilities;
using static MiraLor.BrivoVia.AppInfo.AppInfoConstants;

namespace InstallerCommon.Ui.Analytics
{
    public static class DalmeMex
    {
        #region Categories

        /// <summary>
        /// The category, action and label constants are not read inside this class; they are string
        /// names shared with the code that calls TrackEvent.
        /// </summary>
        public const string CATEGORY_APP_INSTALLER = "AppInstaller";
        public const string CATEGORY_PDF_INSTALLER = "PdfInstaller";
        public const string CATEGORY_INSTALLER = "Installer";
        public const string CATEGORY_32_BIT_OPERATING_SYSTEM = "32bit Operating System";
        public const string CATEGORY_64_BIT_OPERATING_SYSTEM = "64bit Operating System";
        public const string CATEGORY_APP_INSTALL = "app.install";
        public const string CATEGORY_APP_UNINSTALL = "app.uninstall";
        public const string CATEGORY_TIME_MEASUREMENT = "Installer Time Measurement";

        #endregion

        #region Actions

        public const string ACTION_CLICK_ON_SETTINGS_ICON = "ClickOnSettings";
        public const string ACTION_MODULE_STARTED_FROM_SHORTCUT = "ModuleStartedFromShortcut";
        public const string ACTION_CHANGE_LANGUAGE = "ChangeLanguage";
        public const string ACTION_CLICK_ON_MODULE_ICONS = "ClickOnModuleIcons";
        public const string ACTION_INSTALLATION_FINISHED = "InstallationFinishedSuccessfully";
        public const string ACTION_INSTALLATION_START = "StartInstallation";
        public const string ACTION_INSTALLATION_CANCEL = "InstallationCanceled";
        public const string ACTION_INSTALLATION_FAILED = "InstallationFailed";
        public const string ACTION_INSTALL_PROGRESS_CANCELLED = "InstallProgressCanceled";
        public const string ACTION_UPDATE_PROGRESS_CANCELLED = "UpdateProgressCanceled";
        public const string ACTION_DESKTOP_SHORTCUTS_UNCHECKED = "CreateDesktopShortcutsUnchecked ";
        public const string ACTION_REPAIR_FINISHED = "RepairFinished";
        public const string ACTION_UNINSTALL_FINISHED = "UninstallFinished";
        public const string ACTION_UNINSTALL_CANCELED = "UninstallCanceled";
        public const string ACTION_REPAIR_CANCELED = "RepairCanceled";
        public const string ACTION_DOWNLOAD_BUTTON_CLICKED = "DownloadButtonClicked";
        public const string ACTION_OFFICESUITE_INSTALL_32_BIT = "Install 32bit OfficeSuite";
        public const string ACTION_OFFICESUITE_INSTALL_64_BIT = "Install 64bit OfficeSuite";

        public const string ACTION_START = "start";
        public const string ACTION_CANCELED = "canceled";
        public const string ACTION_SUCCESSFUL = "successful";
        public const string ACTION_UNINSTALL = "uninstall";
        public const string ACTION_REPAIR = "repair";
        public const string ACTION_UPDATE = "update";
        public const string ACTION_LAUNCH_PDF_EXTRA = "launch pdf extra";
        public const string ACTION_LAUNCH = "launch";
        public const string ACTION_PERMILE_RECEIVED = "PermileReceivedFromWeb";
        public const string ACTION_PERMILE_GENERATED = "PermileGenerated";

        public const string ACTION_INSTALL_MD_OVER_OLD_OS = "InstallMDOverOldOfficeSuite";
        public const string ACTION_CONFIRM_UNINSTALL_VIEW = "ConfirmUninstall.View";
        public const string ACTION_CONFIRM_UNINSTALL_LINK = "ConfirmUninstall.Link";

        #region Time measurements

        public const string ACTION_MSI_DOWNLOADED = "MSI Downloaded";
        public const string ACTION_MSI_CACHED = "MSI Cached";

        public const string ACTION_MSI_EXECUTED_ON_INSTALL = "MSI Executed (Install)";
        public const string ACTION_INSTALL_PACKAGES_COMPLETED_ON_INSTALL = "Install Packages Completed (Install)";

        public const string ACTION_MSI_EXECUTED_ON_UPDATE = "MSI Executed (Update)";
        public const string ACTION_INSTALL_PACKAGES_COMPLETED_ON_UPDATE = "Install Packages Completed (Update)";

        #endregion



        #endregion

        #region Labels

        public const string LABEL_LAUNCH = "launch";
        public const string LABEL_CANCELLED = "cancelled";
        public const string LABEL_PRIVACY_POLICY = "privacy policy";
        public const string LABEL_TERMS_OF_USE = "terms of use";
        public const string LABEL_SUCCESS = "success";
        public const string LABEL_SETTING = "setting";
        public const string LABEL_NO_SHORTCUT = "no-shortcut";
        /// <summary>
        /// Composite format string with two slots; filling {0} with "en-us" and {1} with "de-de"
        /// yields "language-change.en-us.de-de".
        /// </summary>
        public const string LABEL_LANGUAGE_CHANGE = "language-change.{0}.{1}";
        public const string LABEL_FAILED_WITH_CODE = "failed with code";
        public const string LABEL_CHANGE_INSTALL_FOLDER = "change-installation-folder";

        public const string LABEL_INSTALL_MD_OVER_OLD_OS_VIEW = "InstallMDOverOldOfficeSuite.view";
        public const string LABEL_INSTALL_MD_OVER_OLD_OS_UPDATE_CLICKED = "InstallMDOverOldOfficeSuite.UpdateOSButtonClicked";
        public const string LABEL_INSTALL_MD_OVER_OLD_OS_CLOSE_CLICKED = "InstallMDOverOldOfficeSuite.CloseButtonClicked";

        // Installation labels
        public const string LABEL_INSTALL_SUCCESS = "Successful.Fresh.Installation";
        public const string LABEL_UPDATE_SUCCESS = "Successful.Update";

        public const string LABEL_INSTALL_START = "Start.Fresh.Installation";
        public const string LABEL_UPDATE_START = "Start.Update";

        public const string LABEL_INSTALL_CANCELLED = "Canceled.Fresh.Installation";
        public const string LABEL_UPDATE_CANCELLED = "Canceled.Update";

        public const string LABEL_INSTALL_FAILED = "Failed.Fresh.Installation";
        public const string LABEL_UPDATE_FAILED = "Failed.Update";


        public const string LABEL_INSTALL_CANCELLED_NO = "Canceled-No.Fresh.Installation";
        public const string LABEL_UPDATE_CANCELLED_NO = "Canceled-No.Update";

        #endregion

        /// <summary>
        /// MODULE_NAME and DEPLOYMENT_TYPE go into every event's parameters in CreateEvent, while
        /// device_form and os go into every request's properties in CreateRequest.
        /// </summary>
        private const string MODULE_NAME = "Installer";
        private const string DEPLOYMENT_TYPE = "Desktop";
        private const string device_form = "pc";
        private const string os = "Windows";

        /// <summary>
        /// Set by Init and read on every send; they stay null until Init runs, which is why
        /// TrackEvent queues events instead of sending them before then.
        /// </summary>
        private static string clientId;
        private static string referrer;
        private static string abTestGroup;
        private static string measurementId;
        private static string apiSecret;
        private static string appVersion;
        private static string screenResolution;
        private static string osSystemType;
        private static string osVersion;
        private static string language;
        private static string manufacturer;
        private static string model;
        private static string applicationId;
        /// <summary>
        /// Written only inside pendingsLock in Init; TrackEvent reads it once without the lock as a
        /// fast path, and again under the lock before queueing.
        /// </summary>
        private static bool isInitialized;

        private static Logger logger;
        private static IAnalytics ga4AnalyticsLib;

        /// <summary>
        /// Guards pendingEvents and the isInitialized switch together, so an event is either queued
        /// before Init drains the queue or sent directly, and is never left behind in the queue.
        /// </summary>
        private static readonly object pendingsLock = new object();
        private static readonly Queue<PendingEvent> pendingEvents = new Queue<PendingEvent>();


        /// <summary>
        /// Every field is filled before the lock is taken, so any send that sees isInitialized as
        /// true also sees the configuration, the device details and the library instance. ga4Params
        /// must carry a non-null GA4Config, because its MeasurementID and ApiSecret are read here.
        /// </summary>
        public static void Init(GA4Params ga4Params, string applicationIdValue, Logger logger, string appVersion)
        {
            referrer = ga4Params.Referrer;
            clientId = ga4Params.ClientId;
            abTestGroup = ga4Params.AbTestGroup;
            measurementId = ga4Params.GA4Config.MeasurementID;
            apiSecret = ga4Params.GA4Config.ApiSecret;
            DalmeMex.appVersion = appVersion;
            // These probes run only here; each later send reuses the cached strings instead of
            // querying the system again.
            screenResolution = GetScreenResolution();
            osSystemType = GetOSSystemType();
            osVersion = GetOsVersion();
            DalmeMex.logger = logger;
            language = GetLanguage(logger);
            manufacturer = Utils.DeviceInfo.GetManufacturer(logger);
            model = Utils.DeviceInfo.GetModel(logger);
            applicationId = applicationIdValue;
            // The library keeps its session and offline files in this folder, so it must exist first.
            string analyticsFolder = System.IO.Directory.CreateDirectory(System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "QuareFen")).FullName;
            ga4AnalyticsLib = new GA4AnalyticsImpl(analyticsFolder, new UIApplicationActivation());
            // Library log output goes to the installer logger, with error messages as FatalError
            // and release messages as Warning; the text is the second item of the event's tuple
            // argument.
            ga4AnalyticsLib.LogWriteError += (s, e) => logger.Log(e.Item2, LogType.FatalError);
            ga4AnalyticsLib.LogWriteRelease += (s, e) => logger.Log(e.Item2, LogType.Warning);

            // Setting the flag and draining the queue happen inside one lock, so a concurrent
            // TrackEvent cannot enqueue after the drain and leave its event stranded.
            lock (pendingsLock)
            {
                isInitialized = true;

                while (pendingEvents.Count > 0)
                {
                    // pe is declared inside the loop body, so each lambda captures its own event.
                    // The tasks run independently, so queued events may reach the library in any
                    // order.
                    var pe = pendingEvents.Dequeue();
                    Task.Run( () => ga4AnalyticsLib.TrackRequest(CreateRequest(pe.Name, pe.Parameters)));
                }
            }
        }

        private static string GetScreenResolution()
        {
            // SystemParameters gives the primary screen size as doubles in WPF device-independent
            // units, and the cast truncates them; for example, 1536.0 by 864.0 gives "1536x864".
            return $"{(int)SystemParameters.PrimaryScreenWidth}x{(int)SystemParameters.PrimaryScreenHeight}";
        }

        private static string GetOSSystemType()
        {
            // Reports the operating system, not the process, so a 32-bit installer running on
            // 64-bit Windows still reports "64-bit".
            if (Environment.Is64BitOperatingSystem)
                return "64-bit";
            else
                return "32-bit";
        }

        private static string GetOsVersion()
        {
            // If reading the version fails, an empty string is sent as os_version and Init
            // continues.
            try
            {
                return Environment.OSVersion.Version.ToString();
            }
            catch
            {
                return string.Empty;
            }
        }

        private static string GetLanguage(Logger logger)
        {
            try
            {
                // The culture name is lower-cased, so "en-US" becomes "en-us"; the invariant
                // culture has an empty name and yields an empty string.
                return System.Globalization.CultureInfo.CurrentUICulture.Name.ToLower();
            }
            catch (Exception e)
            {
                // The failure is logged and replaced by an empty language, so Init keeps going.
                logger.Log("Could not read current language: " + e.Message, LogType.Warning);
                return string.Empty;
            }

        }

        /// <summary>
        /// Stores a new pending event to be sent later. If GA4 library is already initialized, the event will be sent immediately
        /// </summary>
        /// <param name="name">Event name.</param>
        /// <param name="parameters">Parameters.</param>
        public static async void TrackEvent(string name, Dictionary<string, object> parameters = null)
        {
            // The method returns at once, and the sending happens on a thread-pool task that
            // nothing here waits for or checks for exceptions. A null parameters argument is
            // passed on unchanged to the library's CreateEvent.
            bool send = false;
            if (isInitialized)
            {
                send = true;
            }
            else
            {
                lock (pendingsLock)
                {
                    // Checked again under the lock, because Init may have set the flag and drained
                    // the queue between the first check and taking the lock; without this, the
                    // event would be queued after the drain and never sent.
                    if (isInitialized)
                        send = true;
                    else
                        pendingEvents.Enqueue(new PendingEvent(name, parameters));
                }
            }

            if (send)
            {
                // CreateRequest runs on the task only after isInitialized was seen as true, so it
                // reads the fields that Init filled.
                _ = Task.Run( () => ga4AnalyticsLib.TrackRequest(CreateRequest(name, parameters)));
            }
        }

        private static EventRequest CreateRequest(string name, Dictionary<string, object> parameters = null)
        {
            // The third constructor argument is passed as null; the measurement ID, API secret and
            // client ID all come from Init.
            var request = new EventRequest(measurementId, apiSecret, null, clientId, CreateEvent(name, parameters));

            // AddProperty returns the request, which allows the chain; these device-level
            // properties are the same for every event after Init.
            request
                .AddProperty("referrer", referrer)
                .AddProperty("screen_resolution", screenResolution)
                .AddProperty("os", os)
                .AddProperty("os_version", osVersion)
                .AddProperty("os_system_type", osSystemType)
                .AddProperty("language", language)
                .AddProperty("manufacturer", manufacturer)
                .AddProperty("model", model)
                .AddProperty("device_form", device_form);

            return request;

        }

        private static Event CreateEvent(string name, Dictionary<string, object> parameters = null)
        {
            // The library builds the event from the caller's name and parameters, and the
            // installer-wide parameters below are then appended to it on every call.
            var newParams = ga4AnalyticsLib.CreateEvent(name, parameters);

            newParams.AddParameter("module", MODULE_NAME)
                .AddParameter("ab_test_group", abTestGroup)
                .AddParameter("app_version", appVersion)
                .AddParameter("application_id", applicationId)
                .AddParameter("deployment_type", DEPLOYMENT_TYPE);

            return newParams;
        }
    }
}
