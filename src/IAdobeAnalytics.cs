using System.Collections.Generic;

namespace AdobeAnalytics.Native
{
    /// <summary>
    /// The analytics service that the shared code gets from DependencyService; each platform
    /// implements it over Adobe's Mobile SDK.
    /// </summary>
    public interface IAdobeAnalytics
    {
        void TrackAction(string action, Dictionary<string, string> customContext);
        void TrackState(string state, Dictionary<string, string> customContext);
        void CollectLifecycleData();
        void TrackLocation();
        string getLocationPermission();
        void ActionApplicationAuthority();
        PrivacyStatus GetPrivactState();
        void SetPrivacyState(PrivacyStatus status);
    }
}
