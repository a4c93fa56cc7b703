/*
 * Registers the terminal's device-info, share and hardware-verification services in the Unity
 * container, each with a container-controlled lifetime, so every resolve of an interface returns
 * the same single instance.
 */
using JumpMatTablet.DependencyServices;
using Prism;
using Unity;
using Unity.Lifetime;

namespace JumpMatTablet.Terminal
{
    /// <summary>
    /// Registers this platform's services in the app's container.
    /// </summary>
    public class TerminalInitializer : IPlatformInitializer
    {
        public void RegisterTypes(IUnityContainer container)
        {
            container.RegisterType<IDeviceInfoService, DeviceInfoService>(new ContainerControlledLifetimeManager());
            container.RegisterType<IShareService, ShareService>(new ContainerControlledLifetimeManager());
            container.RegisterType<IVerifyHardwareService, VerifyHardwareService>(new ContainerControlledLifetimeManager());
        }
    }
}
