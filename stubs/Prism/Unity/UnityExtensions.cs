// Stand-in for Prism.Unity's container extensions: registering pages for navigation by name.
using Unity;
using Xamarin.Forms;

namespace Prism.Unity
{
    public static class UnityExtensions
    {
        /// <summary>
        /// Registers the page under its type name, the name navigation paths use.
        /// </summary>
        public static IUnityContainer RegisterTypeForNavigation<TView>(this IUnityContainer container) where TView : Page
        {
            return container.RegisterType<object, TView>(typeof(TView).Name);
        }
    }
}
