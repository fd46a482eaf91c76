// Stand-in for RenderHeads AVProMovieCapture DeviceManager: one default audio input (nothing is recorded from it).
namespace RenderHeads.Media.AVProMovieCapture
{
    public static class DeviceManager
    {
        public static DeviceList AudioInputDevices { get; } = new DeviceList(new[] { new Device(0, "Default Microphone") });
    }
}
