// Stand-in for the tablet's Xamarin.Forms platform services (as Forms.Init installs them on Android).
using System;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace TextScreen
{
    /// <summary>
    /// Device.PlatformServices for the text screen: reports Android, runs work and timers on the
    /// main loop, and prints the URIs it is asked to open.
    /// </summary>
    internal sealed class PlatformServices : IPlatformServices
    {
        private static readonly HttpClient s_httpClient = new HttpClient();

        private readonly MainLoop m_loop;
        private readonly Action<string> m_print;
        private readonly Action m_quit;

        public PlatformServices(MainLoop loop, Action<string> print, Action quit)
        {
            m_loop = loop;
            m_print = print;
            m_quit = quit;
        }

        public bool IsInvokeRequired
        {
            get { return !m_loop.IsLoopThread; }
        }

        /// <summary>
        /// Always Light here, where Android reports dark while the system's night mode is on.
        /// </summary>
        public OSAppTheme RequestedTheme
        {
            get { return OSAppTheme.Light; }
        }

        public string RuntimePlatform
        {
            get { return Device.Android; }
        }

        public void BeginInvokeOnMainThread(Action action)
        {
            m_loop.Post(action);
        }

        public Ticker CreateTicker()
        {
            return new LoopTicker(m_loop);
        }

        public Assembly[] GetAssemblies()
        {
            return AppDomain.CurrentDomain.GetAssemblies();
        }

        public string GetHash(string input)
        {
            return GetMD5Hash(input);
        }

        public string GetMD5Hash(string input)
        {
            using (var md5 = MD5.Create())
            {
                byte[] hash = md5.ComputeHash(Encoding.UTF8.GetBytes(input));
                var text = new StringBuilder();
                foreach (byte b in hash)
                {
                    text.Append(b.ToString("x2"));
                }
                return text.ToString();
            }
        }

        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Micro: return 10;
                case NamedSize.Small: return 14;
                case NamedSize.Medium: return 18;
                case NamedSize.Large: return 22;
                case NamedSize.Body: return 16;
                case NamedSize.Header: return 96;
                case NamedSize.Title: return 24;
                case NamedSize.Subtitle: return 16;
                case NamedSize.Caption: return 12;
                default: return 14;
            }
        }

        public Color GetNamedColor(string name)
        {
            return Color.Default;
        }

        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
        {
            return s_httpClient.GetStreamAsync(uri, cancellationToken);
        }

        /// <summary>
        /// Android's platform services hand back the app's isolated storage; here every call throws
        /// instead.
        /// </summary>
        public IIsolatedStorageFile GetUserStoreForApplication()
        {
            throw new NotSupportedException("The text screen has no isolated storage.");
        }

        /// <summary>
        /// Only prints the URI, where Android starts an activity to view it.
        /// </summary>
        public void OpenUriAction(Uri uri)
        {
            m_print("open " + uri);
        }

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            m_loop.StartTimer(interval, callback);
        }

        public void QuitApplication()
        {
            m_quit();
        }

        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
        {
            // Nothing is rendered, so nothing has a native size.
            return new SizeRequest(new Size(0, 0));
        }
    }

    /// <summary>
    /// Drives animations from the main loop's virtual clock, one frame each 16 ms.
    /// </summary>
    internal sealed class LoopTicker : Ticker
    {
        private static readonly TimeSpan Frame = TimeSpan.FromMilliseconds(16);

        private readonly MainLoop m_loop;
        private bool m_enabled;

        public LoopTicker(MainLoop loop)
        {
            m_loop = loop;
        }

        protected override void EnableTimer()
        {
            if (m_enabled)
            {
                return;
            }
            m_enabled = true;
            m_loop.StartTimer(Frame, () =>
            {
                if (m_enabled)
                {
                    SendSignals((int)Frame.TotalMilliseconds);
                }
                return m_enabled;
            });
        }

        protected override void DisableTimer()
        {
            m_enabled = false;
        }
    }

    /// <summary>
    /// The screen of the tablet the text screen stands in for.
    /// </summary>
    internal sealed class TabletDeviceInfo : DeviceInfo
    {
        /// <summary>
        /// Fixed at 2048 by 1536 pixels at scale 2 on whatever host runs it, where Android reads
        /// these from the device's display.
        /// </summary>
        public const double PixelWidth = 2048;
        public const double PixelHeight = 1536;
        public const double Scale = 2.0;

        public override Size PixelScreenSize
        {
            get { return new Size(PixelWidth, PixelHeight); }
        }

        public override Size ScaledScreenSize
        {
            get { return new Size(PixelWidth / Scale, PixelHeight / Scale); }
        }

        public override double ScalingFactor
        {
            get { return Scale; }
        }
    }

    /// <summary>
    /// The platform's system resources (Application asks DependencyService for them).
    /// </summary>
    public sealed class SystemResourcesProvider : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources()
        {
            return new ResourceDictionary();
        }
    }
}
