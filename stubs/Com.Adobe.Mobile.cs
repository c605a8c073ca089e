// Stand-in for the binding of Adobe's Mobile SDK, which can't be had here: each call builds a hit
// and sends it by adding it to Analytics.Hits and writing it as one line to the console, while the
// privacy status is opt-in.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Locations;

namespace Com.Adobe.Mobile
{
    public enum MobilePrivacyStatus
    {
        MobilePrivacyStatusOptIn,
        MobilePrivacyStatusOptOut,
        MobilePrivacyStatusUnknown,
    }

    /// <summary>A sent hit: its kind (action, state, lifecycle or location), its name or coordinates and its context data as text.</summary>
    public record Hit(string Kind, string Name, Dictionary<string, string> ContextData)
    {
        public override string ToString() =>
            $"{Kind} {Name} {{{string.Join(", ", ContextData.Select(item => item.Key + "=" + item.Value))}}}";
    }

    public static class Analytics
    {
        /// <summary>The hits sent so far, for the host to read.</summary>
        public static List<Hit> Hits { get; } = new List<Hit>();

        public static void TrackAction(string action, IDictionary<string, Java.Lang.Object> contextData) => Send("action", action, contextData);

        public static void TrackState(string state, IDictionary<string, Java.Lang.Object> contextData) => Send("state", state, contextData);

        public static void TrackLocation(Location location, IDictionary<string, Java.Lang.Object> contextData) =>
            Send("location", $"{location.Latitude},{location.Longitude}", contextData);

        /// <summary>Sends nothing unless the privacy status is opt-in.</summary>
        internal static void Send(string kind, string name, IDictionary<string, Java.Lang.Object> contextData)
        {
            if (Config.PrivacyStatus != MobilePrivacyStatus.MobilePrivacyStatusOptIn)
            {
                return;
            }
            var hit = new Hit(kind, name,
                (contextData ?? new Dictionary<string, Java.Lang.Object>()).ToDictionary(item => item.Key, item => item.Value.ToString()));
            Hits.Add(hit);
            Console.WriteLine("Adobe hit: " + hit);
        }
    }

    public static class Config
    {
        public static MobilePrivacyStatus PrivacyStatus { get; set; } = MobilePrivacyStatus.MobilePrivacyStatusOptIn;

        public static void CollectLifecycleData() => Analytics.Send("lifecycle", "lifecycle", null);
    }
}
