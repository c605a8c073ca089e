// Stand-in for Mono.Android, the Android API binding, which needs the Android workload: only the
// members that the project calls, over a plain in-process device whose state the host sets.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content.PM;
using Android.Locations;

namespace Java.Lang
{
    public class Object
    {
    }

    public class String : Object
    {
        private readonly string mValue;

        public String(string value)
        {
            mValue = value;
        }

        public override string ToString() => mValue;
    }
}

namespace Android.Runtime
{
    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
    public class GeneratedEnumAttribute : Attribute
    {
    }
}

namespace Android.Util
{
    public static class Log
    {
        /// <summary>Writes the line as logcat shows it.</summary>
        public static void Debug(string tag, string message) => Console.WriteLine($"D/{tag}: {message}");
    }
}

namespace Android.OS
{
    public class Bundle : Java.Lang.Object
    {
    }

    public class Looper : Java.Lang.Object
    {
        public static Looper MainLooper { get; } = new Looper();
    }

    public enum BuildVersionCodes
    {
        M = 23,
    }

    public static class Build
    {
        public static class VERSION
        {
            /// <summary>The device's API level; the host sets it.</summary>
            public static BuildVersionCodes SdkInt { get; set; } = BuildVersionCodes.M;
        }
    }
}

namespace Android
{
    public static class Manifest
    {
        public static class Permission
        {
            public const string AccessCoarseLocation = "android.permission.ACCESS_COARSE_LOCATION";
            public const string AccessFineLocation = "android.permission.ACCESS_FINE_LOCATION";
            public const string ReadExternalStorage = "android.permission.READ_EXTERNAL_STORAGE";
        }
    }
}

namespace Android.Content.PM
{
    public enum Permission
    {
        Denied = -1,
        Granted = 0,
    }
}

namespace Android.Content
{
    /// <summary>
    /// The stand-in device: the permissions granted to the app, whether its notifications are on,
    /// and its location manager.
    /// </summary>
    public class Context : Java.Lang.Object
    {
        public const string LocationService = "location";

        private readonly LocationManager mLocationManager = new LocationManager();

        public ISet<string> GrantedPermissions { get; } = new HashSet<string>();

        public bool NotificationsEnabled { get; set; } = true;

        public Context ApplicationContext => this;

        public Java.Lang.Object GetSystemService(string name) => name == LocationService ? mLocationManager : null;

        public Permission CheckSelfPermission(string permission) =>
            GrantedPermissions.Contains(permission) ? Permission.Granted : Permission.Denied;
    }
}

namespace Android.Locations
{
    public enum Accuracy
    {
        Coarse = 2,
    }

    public enum Power
    {
        Low = 1,
    }

    public enum Availability
    {
    }

    public class Criteria : Java.Lang.Object
    {
        public Accuracy Accuracy { get; set; }
        public bool AltitudeRequired { get; set; }
        public bool BearingRequired { get; set; }
        public bool CostAllowed { get; set; }
        public Power PowerRequirement { get; set; }
        public bool SpeedRequired { get; set; }
    }

    public class Location : Java.Lang.Object
    {
        public Location(string provider)
        {
            Provider = provider;
        }

        public Location(Location location) : this(location.Provider)
        {
            Latitude = location.Latitude;
            Longitude = location.Longitude;
        }

        public string Provider { get; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }

        public override string ToString() => $"Location[{Provider} {Latitude},{Longitude}]";
    }

    public interface ILocationListener
    {
        void OnLocationChanged(Location location);
        void OnProviderDisabled(string provider);
        void OnProviderEnabled(string provider);
        void OnStatusChanged(string provider, Availability status, Android.OS.Bundle extras);
    }

    /// <summary>
    /// Keeps which providers are enabled and which listener waits on which provider; the host
    /// plays the device through the two test-provider calls.
    /// </summary>
    public class LocationManager : Java.Lang.Object
    {
        private readonly List<string> mEnabledProviders = new List<string>();
        private readonly List<(string Provider, ILocationListener Listener)> mRequests = new List<(string, ILocationListener)>();

        /// <summary>An enabled provider, or null when none is; the criteria ask no more of this device.</summary>
        public string GetBestProvider(Criteria criteria, bool enabledOnly) => mEnabledProviders.FirstOrDefault();

        /// <summary>Registers the listener for one fix, which comes later from SetTestProviderLocation.</summary>
        public void RequestSingleUpdate(string provider, ILocationListener listener, Android.OS.Looper looper)
        {
            mRequests.Add((provider, listener));
        }

        public void RemoveUpdates(ILocationListener listener)
        {
            mRequests.RemoveAll(r => r.Listener == listener);
        }

        /// <summary>Enables or disables a provider; disabling tells the listeners waiting on it.</summary>
        public void SetTestProviderEnabled(string provider, bool enabled)
        {
            mEnabledProviders.Remove(provider);
            if (enabled)
            {
                mEnabledProviders.Add(provider);
                return;
            }
            foreach (var request in mRequests.Where(r => r.Provider == provider).ToList())
            {
                request.Listener.OnProviderDisabled(provider);
            }
        }

        /// <summary>Reports a fix: each listener waiting on the provider gets it once and is dropped.</summary>
        public void SetTestProviderLocation(string provider, Location location)
        {
            var waiting = mRequests.Where(r => r.Provider == provider).ToList();
            mRequests.RemoveAll(waiting.Contains);
            foreach (var request in waiting)
            {
                request.Listener.OnLocationChanged(location);
            }
        }
    }
}
