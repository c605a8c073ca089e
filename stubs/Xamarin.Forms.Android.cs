// Stand-in for the Android half of Xamarin.Forms (Xamarin.Forms.Platform.Android), which needs the
// Android workload. Init does what DependencyService needs of it; the rest of Xamarin.Forms is the
// real package.
using System;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Android.OS;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
    public static class Forms
    {
        public static Context Context { get; private set; }

        /// <summary>As an app's MainActivity calls it.</summary>
        public static void Init(Context activity, Bundle bundle)
        {
            // This Init only stores the context and sets the platform services, while the real
            // Xamarin.Forms Init on Android also does further setup, such as device info and
            // renderer registration.
            Context = activity;
            Device.PlatformServices = new PlatformServices();
        }

        /// <summary>Gives the loaded assemblies, so that DependencyService finds the registrations.</summary>
        private class PlatformServices : IPlatformServices
        {
            public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

            public string RuntimePlatform => Device.Android;

            /// <summary>
            /// Every member from here down throws in this stub, unlike Xamarin.Forms on Android,
            /// which carries them out.
            /// </summary>
            public bool IsInvokeRequired => throw new NotSupportedException();
            public OSAppTheme RequestedTheme => throw new NotSupportedException();
            public void BeginInvokeOnMainThread(Action action) => throw new NotSupportedException();
            public Ticker CreateTicker() => throw new NotSupportedException();
            public string GetHash(string input) => throw new NotSupportedException();
            public string GetMD5Hash(string input) => throw new NotSupportedException();
            public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => throw new NotSupportedException();
            public Color GetNamedColor(string name) => throw new NotSupportedException();
            public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => throw new NotSupportedException();
            public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException();
            public void OpenUriAction(Uri uri) => throw new NotSupportedException();
            public void StartTimer(TimeSpan interval, Func<bool> callback) => throw new NotSupportedException();
            public void QuitApplication() => throw new NotSupportedException();
            public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => throw new NotSupportedException();
        }
    }
}
