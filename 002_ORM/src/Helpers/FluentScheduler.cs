/*
 * Registers an hourly job that queues the same three dispatcher batches that the connectivity
 * handler queues on reconnect. The job runs off the UI thread, so the sync calls are marshalled
 * through Application.Current.Dispatcher.
 */
using System;

using System.Windows;
using FluentScheduler;

namespace SHIELD.Helpers
{
    public class ScheduleSetup : Registry
    {
        public ScheduleSetup()
        {
            // The interval takes effect once this registry is passed to FluentScheduler's job
            // manager.
            Schedule<SyncJob>().ToRunEvery(1).Hours();
        }
    }
    public class SyncJob : IJob
    {
        public void Execute()
        {
            try
            {
                // A throw inside a queued batch happens later on the UI thread, so this catch
                // never sees it.
                Application.Current.Dispatcher.BeginInvoke(new System.Action(() =>
                { SyncData.GetServerMacAddressUpdateStatus(); SyncData.GetIsStreamingAndDownlaodingAllowed(false); SyncData.GetPlayerParameters(false); SyncData.GetLiveStreamDetailsForPlayer(false); SyncData.GetScreenCaptureApps(false, false); }));
                Application.Current.Dispatcher.BeginInvoke(new System.Action(() =>
                { SyncData.fnCheckStudentDeviceLicenseStatus(false); }));
                Application.Current.Dispatcher.BeginInvoke(new System.Action(() =>
                { SyncData syncData = new SyncData(); syncData.fnUploadData(false); syncData.fnDownloadData(false); }));
            }
            catch (Exception)
            {

            }
        }
    }
}
