// Stand-in for Prism.Forms' PageNavigationService: builds pages and their view models from the container and moves them on Xamarin.Forms' navigation stacks.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Unity;
using Unity.Resolution;
using Xamarin.Forms;

namespace Prism.Navigation
{
    internal class PageNavigationService : INavigationService
    {
        private readonly IUnityContainer m_container;
        private readonly Application m_application;
        // The page whose view model holds this service; null for the application's own service.
        private readonly Page m_page;

        public PageNavigationService(IUnityContainer container, Application application, Page page)
        {
            m_container = container;
            m_application = application;
            m_page = page;
        }

        public Task NavigateAsync(string name, NavigationParameters parameters = null, bool? useModalNavigation = null)
        {
            return Navigate(name, name.StartsWith("/"), parameters, useModalNavigation);
        }

        public Task NavigateAsync(Uri uri, NavigationParameters parameters = null, bool? useModalNavigation = null)
        {
            if (uri.IsAbsoluteUri)
            {
                return Navigate(Uri.UnescapeDataString(uri.AbsolutePath), true, parameters, useModalNavigation);
            }
            return NavigateAsync(uri.OriginalString, parameters, useModalNavigation);
        }

        public async Task GoBackAsync(NavigationParameters parameters = null)
        {
            parameters = parameters ?? new NavigationParameters();
            Page page = m_page ?? PageUtilities.GetVisiblePage(m_application);
            if (page == null)
            {
                return;
            }

            var host = page.Parent as NavigationPage;
            Page target;
            bool modal;
            if (host != null && host.Navigation.NavigationStack.Count > 1)
            {
                var stack = host.Navigation.NavigationStack;
                target = stack[stack.Count - 2];
                modal = false;
            }
            else
            {
                var modals = page.Navigation.ModalStack;
                if (modals.Count == 0)
                {
                    // Nothing lies below the page.
                    return;
                }
                target = PageUtilities.Unwrap(modals.Count > 1 ? modals[modals.Count - 2] : m_application.MainPage);
                modal = true;
            }

            PageUtilities.OnNavigatingTo(target, parameters);
            if (modal)
            {
                await page.Navigation.PopModalAsync(false);
            }
            else
            {
                await host.PopAsync(false);
            }
            PageUtilities.OnNavigatedFrom(page, parameters);
            PageUtilities.OnNavigatedTo(target, parameters);
        }

        private Task Navigate(string path, bool absolute, NavigationParameters parameters, bool? useModalNavigation)
        {
            string[] names = path.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
            if (names.Length == 0)
            {
                throw new ArgumentException("The navigation path names no page: '" + path + "'.", nameof(path));
            }

            // All pages are built before anything is shown, so a bad name or view model fails without touching the screen.
            List<Page> pages = names.Select(CreatePage).ToList();
            return Present(pages, absolute || m_page == null, parameters ?? new NavigationParameters(), useModalNavigation);
        }

        /// <summary>
        /// Every push and pop in this stub passes false and so runs unanimated; Prism animates
        /// navigation by default.
        /// </summary>
        private async Task Present(List<Page> pages, bool absolute, NavigationParameters parameters, bool? useModalNavigation)
        {
            Page from = absolute ? PageUtilities.GetVisiblePage(m_application) : m_page;

            foreach (Page page in pages)
            {
                PageUtilities.OnNavigatingTo(page, parameters);
            }

            // A NavigationPage takes the pages after it as its stack; each such group is shown from the page shown before it.
            Page anchor = absolute ? null : m_page;
            int index = 0;
            while (index < pages.Count)
            {
                Page root = pages[index++];
                Page top = root;
                var navigationPage = root as NavigationPage;
                if (navigationPage != null)
                {
                    while (index < pages.Count && !(pages[index] is NavigationPage))
                    {
                        top = pages[index++];
                        await navigationPage.PushAsync(top, false);
                    }
                }

                if (anchor == null)
                {
                    await ReplaceMainPage(root);
                }
                else
                {
                    var host = anchor.Parent as NavigationPage;
                    if (navigationPage != null || host == null || useModalNavigation == true)
                    {
                        await anchor.Navigation.PushModalAsync(root, false);
                    }
                    else
                    {
                        await host.PushAsync(root, false);
                    }
                }
                anchor = top;
            }

            PageUtilities.OnNavigatedFrom(from, parameters);
            foreach (Page page in pages)
            {
                PageUtilities.OnNavigatedTo(page, parameters);
            }
        }

        private async Task ReplaceMainPage(Page root)
        {
            Page main = m_application.MainPage;
            if (main != null)
            {
                while (main.Navigation.ModalStack.Count > 0)
                {
                    await main.Navigation.PopModalAsync(false);
                }
            }
            m_application.MainPage = root;
        }

        private Page CreatePage(string name)
        {
            if (!m_container.IsRegistered(typeof(object), name))
            {
                throw new ArgumentException("No page is registered for navigation as '" + name + "'.", nameof(name));
            }

            var page = (Page)m_container.Resolve<object>(name);

            // Views.XPage pairs with ViewModels.XPageViewModel in the page's assembly; a page without one keeps no view model.
            Type viewType = page.GetType();
            // The stub always appends ViewModel, while Prism's default convention appends only
            // Model to a view name ending in View, so a FooView pairs with FooViewModel there but
            // looks for FooViewViewModel here.
            Type viewModelType = viewType.Assembly.GetType(viewType.FullName.Replace(".Views.", ".ViewModels.") + "ViewModel");
            if (viewModelType != null)
            {
                var navigationService = new PageNavigationService(m_container, m_application, page);
                page.BindingContext = m_container.Resolve(viewModelType, new DependencyOverride(typeof(INavigationService), navigationService));
            }
            return page;
        }
    }
}
