// Stand-in for the WMPLib interfaces that AxWindowsMediaPlayer hands out (no media renderer).
namespace WMPLib
{
    public interface IWMPControls
    {
        double currentPosition { get; set; }
        void play();
        void pause();
        void stop();
    }

    public interface IWMPMedia
    {
        double duration { get; }
    }
}
