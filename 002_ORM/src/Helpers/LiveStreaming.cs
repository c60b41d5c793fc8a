/*
 * Holds one screen-capture application entry as an id and a name.
 */
namespace SHIELD.Helpers
{
    public class ScreenCaptureAppsResponse
    {
        public int Id;
        public string AppName;
    }
}
