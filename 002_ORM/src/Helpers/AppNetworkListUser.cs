/*
 * Subscribes to Windows network connectivity events through COM and, when the machine reports IPv4
 * or IPv6 internet access, queues server sync calls on the WPF dispatcher. The constructor creates
 * the network list manager object. AdviseforNetworklistManager then registers this instance as an
 * event sink, so the COM object calls ConnectivityChanged on every change.
 * UnAdviseforNetworklistManager removes that registration with the connection point and cookie
 * stored during advise, so it only works after a successful advise.
 */
using System;
using System.Runtime.InteropServices.ComTypes;
using System.Runtime.InteropServices;
using System.Windows;
using NETWORKLIST;

namespace SHIELD.Helpers
{
    public class AppNetworkListUser : INetworkListManagerEvents
    {  
        /// <summary>
        /// Token that Advise hands back to identify this sink's registration; Unadvise must be
        /// given the same value.
        /// </summary>
        private int m_cookie = 0;
        private IConnectionPoint m_icp;  
        private INetworkListManager m_nlm;

        public AppNetworkListUser()
        { 
              // Creates the COM class with this class id and casts it. Nothing catches a failure
              // here, so it throws out of the constructor.
              m_nlm = (INetworkListManager)Activator.CreateInstance(
               Marshal.GetTypeFromCLSID(new Guid("DCB00C01-570F-4A9B-8D69-199FDBA5723B")));
        }   

        public INetworkListManager NLM
        {
            get { return m_nlm; }
        }

        public void ConnectivityChanged(NLM_CONNECTIVITY newConnectivity)
        {
            try
            {
                if (newConnectivity == NLM_CONNECTIVITY.NLM_CONNECTIVITY_DISCONNECTED)
                {
                    // we are offline
                }
                // The IPv4 and IPv6 branches are exclusive, so a change that reports both kinds of
                // internet access queues the work only once.
                if ((newConnectivity & NLM_CONNECTIVITY.NLM_CONNECTIVITY_IPV4_INTERNET) != 0)
                {
                    // BeginInvoke queues each batch on the UI thread and returns at once. A throw
                    // inside a batch later is not caught by this try, and it skips only the rest
                    // of that batch.
                    Application.Current.Dispatcher.BeginInvoke(new System.Action(() =>
                    { SyncData.GetServerMacAddressUpdateStatus(); SyncData.GetIsStreamingAndDownlaodingAllowed(false); SyncData.GetPlayerParameters(false);
                        SyncData.GetLiveStreamDetailsForPlayer(false);SyncData.GetScreenCaptureApps(false,false); }));
                    Application.Current.Dispatcher.BeginInvoke(new System.Action(() =>
                    { SyncData.fnCheckStudentDeviceLicenseStatus(false); }));
                    Application.Current.Dispatcher.BeginInvoke(new System.Action(() =>
                    { SyncData syncData = new SyncData(); syncData.fnUploadData(false); syncData.fnDownloadData(false); }));

                }
                else if ((newConnectivity & NLM_CONNECTIVITY.NLM_CONNECTIVITY_IPV6_INTERNET) != 0)
                {
                    Application.Current.Dispatcher.BeginInvoke(new System.Action(() =>
                    { SyncData.GetServerMacAddressUpdateStatus(); SyncData.GetIsStreamingAndDownlaodingAllowed(false); SyncData.GetPlayerParameters(false);
                        SyncData.GetLiveStreamDetailsForPlayer(false); SyncData.GetScreenCaptureApps(false, false); }));
                    Application.Current.Dispatcher.BeginInvoke(new System.Action(() =>
                    { SyncData.fnCheckStudentDeviceLicenseStatus(false); }));
                    Application.Current.Dispatcher.BeginInvoke(new System.Action(() =>
                    { SyncData syncData = new SyncData(); syncData.fnUploadData(false); syncData.fnDownloadData(false); }));
                }
                if ((newConnectivity & NLM_CONNECTIVITY.NLM_CONNECTIVITY_IPV4_INTERNET) == 0 && (newConnectivity & NLM_CONNECTIVITY.NLM_CONNECTIVITY_IPV6_INTERNET) == 0)
                {
                }
            }
            catch (Exception  )
            {
            }
        }
         
        public void AdviseforNetworklistManager()
        {
            try { 
                IConnectionPointContainer icpc = (IConnectionPointContainer)m_nlm;
                Guid IID_INetworkListManagerEvents = typeof(INetworkListManagerEvents).GUID;
                icpc.FindConnectionPoint(ref IID_INetworkListManagerEvents, out m_icp);
                // Any failure in the cast, lookup or advise is swallowed. In that case no events
                // arrive and m_icp may stay null.
                m_icp.Advise(this, out m_cookie);
            }
            catch (Exception ) {
            }
        }        
        
        public void UnAdviseforNetworklistManager()
        {
            try { 
                // If advise never set m_icp, this throws a NullReferenceException, which the catch
                // below swallows.
                m_icp.Unadvise(m_cookie);
            }
            catch (Exception ) {
            }
        }
    }
}
