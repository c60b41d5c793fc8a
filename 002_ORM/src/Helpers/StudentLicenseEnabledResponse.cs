/*
 * Fields of a license status result. The nullable long stays null when no value is given.
 */
namespace SHIELD.Helpers
{
    public class StudentLicenseEnabledResponse
    {
        public int Status;
        public string Message;
        public long? PkgDeviceConnectedToServerOn;
        public string ActivationCode;
    }
}
