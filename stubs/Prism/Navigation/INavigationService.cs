// Stand-in for Prism.Navigation's INavigationService: navigation by registered page names.
using System;
using System.Threading.Tasks;

namespace Prism.Navigation
{
    public interface INavigationService
    {
        /// <summary>
        /// Navigates along a path of registered page names ("A/B"); a leading '/' replaces the main page.
        /// </summary>
        Task NavigateAsync(string name, NavigationParameters parameters = null, bool? useModalNavigation = null);

        /// <summary>
        /// Navigates along the URI's path; an absolute URI (scheme and host are ignored) replaces the main page.
        /// </summary>
        Task NavigateAsync(Uri uri, NavigationParameters parameters = null, bool? useModalNavigation = null);

        /// <summary>
        /// Leaves the page: pops it from its NavigationPage, else closes the top modal page.
        /// </summary>
        Task GoBackAsync(NavigationParameters parameters = null);
    }
}
