// Stand-in for the phone platform under Xamarin.Forms: platform services with no renderers, where
// main-thread calls run at once and an opened uri is kept and printed, as the phone would hand it to
// the mail app; the screen's size; and the system resources that Application asks for.
using System;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace StandIn
{
    public class Phone : IPlatformServices
    {
        /// <summary>The last uri the app asked the phone to open.</summary>
        public Uri OpenedUri { get; private set; }

        /// <summary>Makes this the platform Xamarin.Forms runs on; call it before the App is created.</summary>
        public static Phone Install()
        {
            var phone = new Phone();
            Device.PlatformServices = phone;
            Device.Info = new Screen();
            DependencyService.Register<ISystemResourcesProvider, SystemResources>();
            return phone;
        }

        public bool IsInvokeRequired => false;
        public string RuntimePlatform => Device.Android;
        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public void BeginInvokeOnMainThread(Action action) => action();

        public void OpenUriAction(Uri uri)
        {
            OpenedUri = uri;
            Console.WriteLine($"open: {uri}");
        }

        public void StartTimer(TimeSpan interval, Func<bool> callback) => Task.Run(async () =>
        {
            do await Task.Delay(interval); while (callback());
        });

        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => 14;
        public Color GetNamedColor(string name) => Color.Default;
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest();
        public Ticker CreateTicker() => throw new NotSupportedException("no animations on the stand-in phone");
        public string GetHash(string input) => throw new NotSupportedException();
        public string GetMD5Hash(string input) => throw new NotSupportedException();
        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => throw new NotSupportedException();
        public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException();
        public void QuitApplication() { }

        class Screen : DeviceInfo
        {
            public override Size PixelScreenSize => new Size(1080, 1920);
            public override Size ScaledScreenSize => new Size(360, 640);
            public override double ScalingFactor => 3;
        }

        class SystemResources : ISystemResourcesProvider
        {
            public IResourceDictionary GetSystemResources() => new ResourceDictionary();
        }
    }
}
