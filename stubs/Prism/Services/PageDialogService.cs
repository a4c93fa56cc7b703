// Stand-in for Prism.Services' PageDialogService: shows alerts through Page.DisplayAlert on the visible page.
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Prism.Services
{
    internal class PageDialogService : IPageDialogService
    {
        private readonly Application m_application;

        public PageDialogService(Application application)
        {
            m_application = application;
        }

        public Task DisplayAlertAsync(string title, string message, string cancelButton)
        {
            return VisiblePage().DisplayAlert(title, message, cancelButton);
        }

        public Task<bool> DisplayAlertAsync(string title, string message, string acceptButton, string cancelButton)
        {
            return VisiblePage().DisplayAlert(title, message, acceptButton, cancelButton);
        }

        private Page VisiblePage()
        {
            Page page = PageUtilities.GetVisiblePage(m_application);
            if (page == null)
            {
                throw new InvalidOperationException("There is no page to show the alert on.");
            }
            return page;
        }
    }
}
