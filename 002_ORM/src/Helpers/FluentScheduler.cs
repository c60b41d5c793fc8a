using System;

using System.Windows;
using FluentScheduler;

namespace SHIELD.Helpers
{
    public class ScheduleSetup : Registry
    {
        public ScheduleSetup()
        {
            Schedule<MyJob>().ToRunEvery(1).Hours();
        }
    }
    public class MyJob : IJob
    {
        public void Execute()
        {
            try
            {
                Application.Current.Dispatcher.BeginInvoke(new System.Action(() =>
                { SyncData.GetServerMacAddressUpdateStatus(); SyncData.GetIsStreamingAndDownlaodingAllowed(false); SyncData.GetPlayerParameters(false); SyncData.GetLiveStreamDetailsForPlayer(false); SyncData.GetScreenCaptureApps(false, false); }));
                Application.Current.Dispatcher.BeginInvoke(new System.Action(() =>
                { SyncData.fnCheckStudentDeviceLicenseStatus(false); }));
                Application.Current.Dispatcher.BeginInvoke(new System.Action(() =>
                { SyncData d = new SyncData(); d.fnUploadData(false); d.fnDownloadData(false); }));
            }
            catch (Exception)
            {

            }
        }
    }
}
