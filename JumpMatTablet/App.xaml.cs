/*
 * Registers the app's pages and three shared services with the Unity container, then picks the
 * first screen at start-up. Prism runs RegisterTypes before OnInitialized, so the database service
 * can already be resolved when the start page is chosen. If the database reports no administrator,
 * the app opens the sign-up page flagged for an admin. Otherwise it opens the user type selection
 * page. Both pages are shown inside LayoutNavigationPage.
 */
using Unity;
using Unity.Lifetime;
using Prism;
using Prism.Unity;
using Xamarin.Forms;
using JumpMatTablet.Database.Services;
using JumpMatTablet.ViewModels;
using JumpMatTablet.Views;
using Prism.Navigation;
using JumpMatTablet.Session.Services;
using JumpMatTablet.Bluetooth.Services;

namespace JumpMatTablet
{
    public partial class App : PrismApplication
    {
        /// <summary>
        /// The initializer goes straight to PrismApplication, so platform projects can add their
        /// own registrations; null means there are none.
        /// </summary>
        public App(IPlatformInitializer initializer = null) : base(initializer) { }

        #region Prism overrides
        protected override void OnInitialized()
        {
            InitializeComponent();

            // If there is an administrator profile, go to display the main page, otherwise go to the admin sign-up page
            var dbService = Container.Resolve<IDatabaseService>();
            // If the resolve gives null, this test fails and the else branch runs, so start-up
            // goes to user type selection rather than admin sign-up.
            if (dbService != null && !dbService.HasAdmin())
            {
                /* Parameters to tag the sign-up is the administrator sign-up.
                 */
                var userSignUpParams = new NavigationParameters()
                {
                    { UserSignUpPageViewModel.PARAMETER_SIGN_UP_ADMIN, true }
                };

                // Sign-Up page for the admin
                NavigationService.NavigateAsync("LayoutNavigationPage/UserSignUpPage", userSignUpParams);
            }
            else
            {
                // Initial user navigation page
                NavigationService.NavigateAsync("LayoutNavigationPage/UserTypeSelectionPage");
            }

          }

        /// <summary>
        /// Each page that a navigation path names must be registered here under its class name.
        /// </summary>
        protected override void RegisterTypes()
        {
            /*
             * Navigation pages
             */
            Container.RegisterTypeForNavigation<LayoutNavigationPage>();
            Container.RegisterTypeForNavigation<SettingsPage>();
            Container.RegisterTypeForNavigation<IdleCarouselPage>();
            Container.RegisterTypeForNavigation<UserTypeSelectionPage>();
            Container.RegisterTypeForNavigation<UserSignUpPage>();
            Container.RegisterTypeForNavigation<UserLogInPage>();
            Container.RegisterTypeForNavigation<JumpModeSelectionPage>();
            Container.RegisterTypeForNavigation<HardwarePage>();
            Container.RegisterTypeForNavigation<TestPage>();
            Container.RegisterTypeForNavigation<ProgressPage>();
            Container.RegisterTypeForNavigation<DataPage>();
            Container.RegisterTypeForNavigation<AdminPage>();
            Container.RegisterTypeForNavigation<ExportPage>();
            Container.RegisterTypeForNavigation<PairPage>();

            /* 
             * Used for data access operations.
             */
            Container.RegisterType<IDatabaseService, DatabaseService>(new ContainerControlledLifetimeManager());

            /* 
             * Used for bluetooth communication services.
             */
            Container.RegisterType<IBluetoothService, BluetoothService>(new ContainerControlledLifetimeManager());

            /* 
             * Used for persistent access to database session objects.
             */
            Container.RegisterType<ISessionService, SessionService>(new ContainerControlledLifetimeManager());
        }
        #endregion
    }
}
