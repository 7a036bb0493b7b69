/*
 * Measures, for one package, how long its MSI download, cache acquire and execution take during a
 * WiX bootstrapper run, and reports them together with the installation type and final status as
 * one analytics event when apply completes. Track must subscribe the handlers before the
 * bootstrapper raises its detect, cache and execute events, or the recorded times stay at zero.
 * The handlers share the stopwatches, the measured seconds, the cancel flags and the
 * related-package information. Reporting happens only in Install mode, and it goes through
 * DalmeMex.TrackEvent, which queues events until analytics is initialized.
 */
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows.Threading;
using Xeam.VisualInstaller;
using Xeam.VisualInstaller.Status;

using REL_OP = Microsoft.Tools.WindowsInstallerXml.Bootstrapper.RelatedOperation;

namespace InstallerCommon.Ui.Analytics
{
    /// <summary>
    /// Class representing the times needed by certain operations within the installation process to run
    /// </summary>
    public class PhasesMeasure
    {
        private readonly MainWindowViewModel mainVm;
        private readonly string packageId;
        private readonly Dispatcher dispatcher;
        /// <summary>
        /// Each stopwatch covers one phase: download and other cache operations of the tracked
        /// package get separate watches, one watch covers the whole execute step, and one covers
        /// the tracked package's own execution.
        /// </summary>
        private Stopwatch msiDownloadAcquireStopWatch;
        private Stopwatch msiCacheAcquireStopWatch;
        private Stopwatch packagesExecuteStopWatch;
        private Stopwatch msiExecuteStopWatch;
        /// <summary>
        /// Filled by the related-package detect handler and used in ApplyComplete to choose
        /// installation_type.
        /// </summary>
        private bool hasOlderVersion;
        private RelatedOperation relatedOperation;
        /// <summary>
        /// Seconds are stored only when a phase finishes successfully; a phase that is skipped or
        /// fails leaves 0, which is reported as "~ 0 second(s)".
        /// </summary>
        private double msiDownloadedTime;
        private double msiCachedTime;
        private double msiExecutedTime;
        /// <summary>
        /// Set when any package, not only the tracked one, completes with Cancel, and never reset
        /// afterwards.
        /// </summary>
        private bool isDownloadCanceled;
        private bool isApplyCanceled;

        /// <summary>
        /// Costructs a new object that records the time needed for certain operations within the installation process to run
        /// </summary>
        /// <param name="mainVm">The IW's window view model</param>
        /// <param name="packageId">The ID of the package we are interested to track</param>
        public PhasesMeasure(MainWindowViewModel mainVm, string packageId)
        {
            // mainVm.MainWindow must be non-null here, because its Dispatcher is read.
            this.mainVm = mainVm;
            this.dispatcher = mainVm.MainWindow.Dispatcher;
            this.packageId = packageId;
            msiDownloadAcquireStopWatch = new Stopwatch();
            msiCacheAcquireStopWatch = new Stopwatch();
            packagesExecuteStopWatch = new Stopwatch();
            msiExecuteStopWatch = new Stopwatch();
        }

        /// <summary>
        /// Method used to add our bootstrapper callbacks for MSI download and MSI install, to have our analytics work
        /// </summary>
        public void Track()
        {
            // Call this once, before detection starts. Subscribing a second time would attach
            // every handler twice, so each event would be counted and reported twice.
            mainVm.Bootstrapper.DetectRelatedMsiPackage += Bootstrapper_DetectRelatedMsiPackage;
            mainVm.Bootstrapper.CacheAcquireBegin += Bootstrapper_CacheAcquireBegin;
            mainVm.Bootstrapper.CachePackageComplete += Bootstrapper_CachePackageComplete;
            mainVm.Bootstrapper.ExecuteBegin += Bootstrapper_ExecuteBegin;
            mainVm.Bootstrapper.ExecuteComplete += Bootstrapper_ExecuteComplete;
            mainVm.Bootstrapper.ExecutePackageBegin += Bootstrapper_ExecutePackageBegin;
            mainVm.Bootstrapper.ExecutePackageComplete += Bootstrapper_ExecutePackageComplete;
            mainVm.Bootstrapper.ApplyComplete += Bootstrapper_ApplyComplete;
        }

        private void Bootstrapper_ApplyComplete(object sender, ApplyCompleteEventArgs e)
        {
            // The Installation_status event is sent only in Install mode; other modes return
            // without reporting.
            if (mainVm.InstallationMode == InstallationMode.Install)
            {
                string installationType = "new";

                // For example, a related package detected with MajorUpgrade gives "major_upgrade",
                // while one detected with any other operation keeps "new" even though
                // hasOlderVersion is true.
                if (hasOlderVersion)
                {
                    if (relatedOperation == REL_OP.MinorUpdate)
                        installationType = "minor_update";
                    else if (relatedOperation == REL_OP.MajorUpgrade)
                        installationType = "major_upgrade";
                }

                // Rounding is away from zero, so 2.5 s becomes 3 and 12.49 s becomes 12, and the
                // value is then sent as text such as "~ 3 second(s)".
                int msiDownloadedSeconds = (int)Math.Round(msiDownloadedTime, MidpointRounding.AwayFromZero);
                int msiCachedSeconds = (int)Math.Round(msiCachedTime, MidpointRounding.AwayFromZero);
                int msiExecutedSeconds = (int)Math.Round(msiExecutedTime, MidpointRounding.AwayFromZero);

                var param = new Dictionary<string, object>
                {
                    {EventParameters.installation_type, installationType},
                    {EventParameters.time_MSI_Downloaded_sec, $"~ {msiDownloadedSeconds} second(s)"},
                    {EventParameters.time_MSI_Cached_sec, $"~ {msiCachedSeconds} second(s)"},
                    {EventParameters.time_MSI_Executed_sec, $"~ {msiExecutedSeconds} second(s)"},
                    {EventParameters.status, mainVm.StatusInfo.FinalResult.Result.ToString()},
                };

                // The error code is included only for Failed and Success; any other result carries
                // the status alone.
                if (mainVm.StatusInfo.FinalResult.Result == InstallationResult.Failed || mainVm.StatusInfo.FinalResult.Result == InstallationResult.Success)
                {
                    param.Add(EventParameters.error_code, mainVm.StatusInfo.FinalResult.ErrorCode);
                }

                if (mainVm.StatusInfo.FinalResult.Result == InstallationResult.Failed)
                {
                    // The download cancel is checked first, so when both flags are set the screen
                    // is reported as MSI_download.
                    if (isDownloadCanceled)
                    {
                        param.Add(EventParameters.cancel_screen, "MSI_download");
                    }
                    else if (isApplyCanceled)
                    {
                        param.Add(EventParameters.cancel_screen, "MSI_install");
                    }
                }

                DalmeMex.TrackEvent(SystemEvents.Installation_status, param);
            }

        }

        private void Bootstrapper_DetectRelatedMsiPackage(object sender, DetectRelatedMsiPackageEventArgs e)
        {
            // Not filtered by package; when several related packages are detected, the last one's
            // operation wins.
            relatedOperation = e.Operation;
            hasOlderVersion = true;
        }

        private void Bootstrapper_CacheAcquireBegin(object sender, CacheAcquireBeginEventArgs e)
        {
            // Other payloads leave the stopwatches untouched. Restart zeroes the watch, so a
            // repeated acquire measures only the last attempt.
            if (e.PayloadId == packageId)
            {
                if (e.Operation == CacheOperation.Download)
                    msiDownloadAcquireStopWatch.Restart();
                else
                    msiCacheAcquireStopWatch.Restart();
            }
        }

        private void Bootstrapper_CachePackageComplete(object sender, CachePackageCompleteEventArgs e)
        {
            // Checked before the package filter, so a cancel on any package marks the download
            // phase as cancelled.
            if (e.Result == Result.Cancel)
            {
                isDownloadCanceled = true;
            }
            if (e.PackageId == packageId)
            {
                // The download watch is tested first, so when a download was timed, its time is
                // recorded and the cache watch is left untouched even if it is running.
                if (msiDownloadAcquireStopWatch.IsRunning)
                {
                    msiDownloadAcquireStopWatch.Stop();

                    // The watch is stopped even on failure, but a time is stored only when the
                    // result counts as successful and the status is 0; otherwise the earlier
                    // value, 0 at first, remains.
                    if (IsOperationSuccessful(e.Result) && IsStatusSuccess(e.Status))
                    {
                        var timeSpan = msiDownloadAcquireStopWatch.Elapsed;
                        msiDownloadedTime = timeSpan.TotalSeconds;

                        //Debug
                        mainVm.Model.Logger.Log($" ===== Track MSi downloaded: Downloaded for {timeSpan}, id: {e.PackageId}, result: '{e.Result}', status: '{e.Status}'");
                    }
                }
                else if (msiCacheAcquireStopWatch.IsRunning)
                {
                    msiCacheAcquireStopWatch.Stop();

                    if (IsOperationSuccessful(e.Result) && IsStatusSuccess(e.Status))
                    {
                        var timeSpan = msiCacheAcquireStopWatch.Elapsed;

                        msiCachedTime = timeSpan.TotalSeconds;

                        //Debug
                        mainVm.Model.Logger.Log($" ====== Track MSI cached: CacheAcquireComplete for {timeSpan}, id: {e.PackageId}, Result: {e.Result}, Status: {e.Status}");
                    }
                }
            }
        }

        private void Bootstrapper_ExecuteBegin(object sender, ExecuteBeginEventArgs e)
        {
            // Start, unlike Restart, keeps the earlier elapsed time, so a second execute step in
            // the same run adds to the first.
            if (mainVm.InstallationMode == InstallationMode.Install)
                packagesExecuteStopWatch.Start();
        }

        private void Bootstrapper_ExecutePackageBegin(object sender, ExecutePackageBeginEventArgs e)
        {
            // Packages with other ids, or with ShouldExecute set to false, do not start this
            // watch.
            if (mainVm.InstallationMode == InstallationMode.Install &&
                e.ShouldExecute && e.PackageId == packageId)
            {
                msiExecuteStopWatch.Start();
            }
        }

        private void Bootstrapper_ExecutePackageComplete(object sender, ExecutePackageCompleteEventArgs e)
        {
            if (e.Result == Result.Cancel)
            {
                isApplyCanceled = true;
            }
            if (mainVm.InstallationMode == InstallationMode.Install && e.PackageId == packageId)
            {
                // Stopping a watch that never started leaves its elapsed time at zero.
                msiExecuteStopWatch.Stop();

                // Only the result is checked here, not the status code, unlike in the cache phase.
                if (IsOperationSuccessful(e.Result))
                {
                    var timeSpan = msiExecuteStopWatch.Elapsed;
                    msiExecutedTime = timeSpan.TotalSeconds;

                    //Debug
                    mainVm.Model.Logger.Log($" ====== Track MSI executed: ExecutePackageCompleted for {timeSpan}, id: {e.PackageId}, Result: {e.Result}, Status: {e.Status}, Update: {relatedOperation}.");
                }
            }
        }

        private void Bootstrapper_ExecuteComplete(object sender, ExecuteCompleteEventArgs e)
        {
            if (mainVm.InstallationMode == InstallationMode.Install)
            {
                packagesExecuteStopWatch.Stop();

                // install_success is sent when the status is 0; the duration of the whole execute
                // step is only logged, not sent.
                if (IsStatusSuccess(e.Status))
                {
                    var timeSpan = packagesExecuteStopWatch.Elapsed;

                    DalmeMex.TrackEvent(SystemEvents.install_success);

                    //Debug
                    mainVm.Model.Logger.Log($" ====== Track Packages Executed: ExecuteCompleted for {timeSpan}, Status: {e.Status}, Update: {relatedOperation}.");
                }
            }
        }

        private bool IsOperationSuccessful(Result result)
        {
            // For example, Cancel returns false, while Suspend returns true.
            if (result == Result.None || result == Result.Ok ||
                result == Result.Yes || result == Result.Continue ||
                result == Result.Suspend)
                return true;

            return false;
        }

        private bool IsStatusSuccess(int status)
        {
            // The status is an HRESULT-style code: 0 means success, and any other value, negative
            // or positive, counts as failure.
            return status == 0;
        }
    }
}
