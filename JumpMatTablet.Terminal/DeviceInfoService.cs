using JumpMatTablet.DependencyServices;

namespace JumpMatTablet.Terminal
{
    /// <summary>
    /// The text screen's size (that of the tablet it stands in for) and this program's version.
    /// </summary>
    public class DeviceInfoService : IDeviceInfoService
    {
        public double ScreenWidth
        {
            get { return 2048; }
        }

        public double ScreenHeight
        {
            get { return 1536; }
        }

        public double ScreenPixelScale
        {
            get { return 2.0; }
        }

        public string Version
        {
            get { return typeof(DeviceInfoService).Assembly.GetName().Version.ToString(); }
        }
    }
}
