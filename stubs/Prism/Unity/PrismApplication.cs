// Stand-in for Prism.Unity's PrismApplication: builds the Unity container and the navigation and dialog services.
using Prism.Navigation;
using Prism.Services;
using Unity;
using Xamarin.Forms;

namespace Prism.Unity
{
    public abstract class PrismApplication : Application
    {
        protected PrismApplication(IPlatformInitializer initializer = null)
        {
            Container = new UnityContainer();
            Container.RegisterInstance<IPageDialogService>(new PageDialogService(this));
            // Resolved without a page, the service navigates from the application and replaces its main page.
            Container.RegisterFactory<INavigationService>(container => new PageNavigationService(container, this, null));
            NavigationService = Container.Resolve<INavigationService>();

            initializer?.RegisterTypes(Container);
            RegisterTypes();
            OnInitialized();
        }

        protected IUnityContainer Container { get; }

        protected INavigationService NavigationService { get; }

        protected abstract void RegisterTypes();

        protected abstract void OnInitialized();
    }
}
