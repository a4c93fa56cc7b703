// Stand-in for the tablet's platform (renderer, screen and touch are not rebuilt): starts the app, runs the main loop and reads touches as text commands.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading;
using Plugin.BLE;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace TextScreen
{
    /// <summary>
    /// The text screen. Init installs the platform on the calling thread (which becomes the main
    /// loop), LoadApplication starts the app on it, Run reads commands until the input ends.
    /// </summary>
    public static class Platform
    {
        private static readonly PropertyInfo s_isPlatformEnabled = typeof(VisualElement).GetProperty("IsPlatformEnabled", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);

        private static readonly object s_subscriber = new object();
        private static readonly object s_outputLock = new object();
        private static readonly List<View> s_targets = new List<View>();
        private static readonly Queue<AlertArguments> s_alerts = new Queue<AlertArguments>();

        private static TextWriter s_output;
        private static Page s_visibleRoot;
        private static Page s_visiblePage;
        private static bool s_quit;

        public static MainLoop Loop { get; private set; }

        /// <summary>
        /// Installs the platform on the calling thread, printing to the given output.
        /// </summary>
        public static void Init(TextWriter output)
        {
            s_output = output;
            s_targets.Clear();
            s_alerts.Clear();
            s_visibleRoot = null;
            s_visiblePage = null;
            s_quit = false;

            Loop = new MainLoop(Report);
            SynchronizationContext.SetSynchronizationContext(new LoopSynchronizationContext(Loop));

            Device.PlatformServices = new PlatformServices(Loop, Print, () => s_quit = true);
            Device.Info = new TabletDeviceInfo();
            Device.SetIdiom(TargetIdiom.Tablet);
            DependencyService.Register<ISystemResourcesProvider, SystemResourcesProvider>();

            MessagingCenter.Unsubscribe<Page, AlertArguments>(s_subscriber, Page.AlertSignalName);
            MessagingCenter.Subscribe<Page, AlertArguments>(s_subscriber, Page.AlertSignalName, (page, alert) =>
            {
                lock (s_alerts)
                {
                    s_alerts.Enqueue(alert);
                }
            });

            JumpMat.LedWritten -= OnLedWritten;
            JumpMat.LedWritten += OnLedWritten;
        }

        /// <summary>
        /// Creates the app on the main loop and starts it, as the platform's activity does.
        /// </summary>
        public static void LoadApplication(Func<Application> create)
        {
            Loop.Post(() => create().SendStart());
        }

        /// <summary>
        /// Prints the first screen, then runs one command per input line until the input ends or
        /// a quit. With echo, each command is printed before its screen.
        /// </summary>
        public static void Run(TextReader input, bool echo)
        {
            Settle();
            PrintScreen();

            string line;
            while (!s_quit && (line = input.ReadLine()) != null)
            {
                if (echo)
                {
                    Print("> " + line);
                }
                if (!Execute(line))
                {
                    break;
                }
            }
        }

        /// <summary>
        /// Runs one command line, lets the loop settle and prints the screen. Returns false when the
        /// command quits.
        /// </summary>
        public static bool Execute(string line)
        {
            line = line.Trim();
            if (line.StartsWith("#"))
            {
                return true;
            }
            if (line == "quit")
            {
                s_quit = true;
                return false;
            }

            Settle();
            Loop.Invoke(() => Commands.Run(line));
            Loop.MarkActivity();
            Settle();
            PrintScreen();
            return !s_quit;
        }

        /// <summary>
        /// Runs the loop until it is idle and the visible page no longer changes.
        /// </summary>
        public static void Settle()
        {
            for (int round = 0; round < 100; round++)
            {
                Loop.RunUntilIdle();
                bool changed = false;
                Loop.Invoke(() => changed = UpdateVisiblePage());
                if (!changed)
                {
                    return;
                }
            }
        }

        /// <summary>
        /// Prints the visible page and the open alert, numbering the interactive views for commands.
        /// </summary>
        public static void PrintScreen()
        {
            string screen = string.Empty;
            Loop.Invoke(() => screen = Screen.Render(s_visiblePage, s_targets));
            lock (s_alerts)
            {
                if (s_alerts.Count > 0)
                {
                    screen += AlertLine(s_alerts.Peek()) + Environment.NewLine;
                }
            }
            lock (s_outputLock)
            {
                s_output.Write(screen);
                s_output.Flush();
            }
        }

        internal static IReadOnlyList<View> Targets
        {
            get { return s_targets; }
        }

        internal static bool HasAlert
        {
            get { lock (s_alerts) { return s_alerts.Count > 0; } }
        }

        /// <summary>
        /// Answers the open alert: accept (ok) or cancel.
        /// </summary>
        internal static void AnswerAlert(bool accept)
        {
            AlertArguments alert;
            lock (s_alerts)
            {
                alert = s_alerts.Dequeue();
            }
            alert.SetResult(accept && alert.Accept != null);
        }

        /// <summary>
        /// Prints one line to the screen's output.
        /// </summary>
        public static void Print(string line)
        {
            lock (s_outputLock)
            {
                s_output.WriteLine(line);
                s_output.Flush();
            }
        }

        internal static void Report(Exception exception)
        {
            while ((exception is TargetInvocationException || exception is AggregateException) && exception.InnerException != null)
            {
                exception = exception.InnerException;
            }
            Print("! exception: " + exception.GetType().Name + ": " + exception.Message);
            Console.Error.WriteLine(exception);
        }

        private static string AlertLine(AlertArguments alert)
        {
            string buttons = alert.Accept == null ? alert.Cancel : alert.Accept + "/" + alert.Cancel;
            string title = string.IsNullOrEmpty(alert.Title) ? string.Empty : alert.Title + ": ";
            return "! " + title + alert.Message + " [" + buttons + "]";
        }

        private static void OnLedWritten(byte[] data)
        {
            int value = 0;
            for (int i = data.Length - 1; i >= 0; i--)
            {
                value = (value << 8) | data[i];
            }
            Print("mat LED " + value);
        }

        /// <summary>
        /// Finds the visible page (top modal page, else the main page, through its navigation
        /// page's current page) and sends Disappearing/Appearing when it changed, as renderers do.
        /// Returns true when it changed.
        /// </summary>
        private static bool UpdateVisiblePage()
        {
            Page root = null;
            Page mainPage = Application.Current?.MainPage;
            if (mainPage != null)
            {
                IReadOnlyList<Page> modals = mainPage.Navigation.ModalStack;
                root = modals.Count > 0 ? modals[modals.Count - 1] : mainPage;
            }

            Page page = root;
            while (page != null)
            {
                EnablePlatform(page);
                Page inner = (page as IPageContainer<Page>)?.CurrentPage ?? (page as FlyoutPage)?.Detail;
                if (inner == null)
                {
                    break;
                }
                page = inner;
            }

            if (root == s_visibleRoot && page == s_visiblePage)
            {
                return false;
            }

            Page oldRoot = s_visibleRoot;
            Page oldPage = s_visiblePage;
            s_visibleRoot = root;
            s_visiblePage = page;

            if (oldPage != null && oldPage != page)
            {
                oldPage.SendDisappearing();
            }
            if (oldRoot != null && oldRoot != root)
            {
                oldRoot.SendDisappearing();
            }
            root?.SendAppearing();
            page?.SendAppearing();
            return true;
        }

        /// <summary>
        /// Marks a shown page as attached to the platform, as its renderer does; Xamarin.Forms holds
        /// a page's alerts back until then.
        /// </summary>
        private static void EnablePlatform(Page page)
        {
            if (!(bool)s_isPlatformEnabled.GetValue(page))
            {
                s_isPlatformEnabled.SetValue(page, true);
            }
        }
    }
}
