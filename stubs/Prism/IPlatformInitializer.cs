// Stand-in for Prism.Forms' platform initializer: lets each platform add its own container registrations.
using Unity;

namespace Prism
{
    public interface IPlatformInitializer
    {
        void RegisterTypes(IUnityContainer container);
    }
}
