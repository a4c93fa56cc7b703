// Stand-in for Prism.Forms' page helpers: finding the visible page and calling the navigation hooks of view models.
using Prism.Navigation;
using Xamarin.Forms;

namespace Prism
{
    internal static class PageUtilities
    {
        /// <summary>
        /// The page the user sees: the top modal page, else the main page; a NavigationPage stands for its current page.
        /// </summary>
        public static Page GetVisiblePage(Application application)
        {
            Page main = application.MainPage;
            if (main == null)
            {
                return null;
            }

            var modals = main.Navigation.ModalStack;
            return Unwrap(modals.Count > 0 ? modals[modals.Count - 1] : main);
        }

        public static Page Unwrap(Page page)
        {
            var navigationPage = page as NavigationPage;
            return navigationPage?.CurrentPage ?? page;
        }

        public static void OnNavigatingTo(Page page, NavigationParameters parameters)
        {
            (page?.BindingContext as INavigatingAware)?.OnNavigatingTo(parameters);
        }

        public static void OnNavigatedTo(Page page, NavigationParameters parameters)
        {
            (page?.BindingContext as INavigatedAware)?.OnNavigatedTo(parameters);
        }

        public static void OnNavigatedFrom(Page page, NavigationParameters parameters)
        {
            (page?.BindingContext as INavigatedAware)?.OnNavigatedFrom(parameters);
        }
    }
}
