namespace JumpMatTablet.DependencyServices
{
    /// <summary>
    /// Screen metrics and app version supplied by the platform.
    /// </summary>
    public interface IDeviceInfoService
    {
        double ScreenWidth { get; }
        double ScreenHeight { get; }
        double ScreenPixelScale { get; }
        string Version { get; }
    }
}
