/*
 * Xunit tests that fetch the analytics service through DependencyService and check, against the
 * in-process device and Adobe classes, the hits gathered in Analytics.Hits. The API level, privacy
 * status and hit list are static, so the constructor resets all three before each test. Location
 * tests first grant permissions and enable the gps provider, then call TrackLocation, and only
 * after that report a fix with ReportFix. A fix reaches only the listeners waiting at that moment,
 * so this order is what makes a hit possible. Analytics.Hits gains entries only while the privacy
 * status is opt-in.
 */
using System.Collections.Generic;
using AdobeAnalytics.Native;
using Android.Content;
using Android.Locations;
using Android.OS;
using Com.Adobe.Mobile;
using Xamarin.Forms;
using Xunit;
using Permission = Android.Manifest.Permission;

// The stand-ins hold static state.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AdobeAnalytics.Tests
{
    /// <summary>
    /// Each test starts as the app does: a device, Forms.Init, then the service from DependencyService.
    /// </summary>
    public class AndroidAdobeAnalyticsTests
    {
        private const string Fine = Permission.AccessFineLocation;
        /// <summary>
        /// xUnit builds one class instance per test, so each test gets its own device, with no
        /// granted permissions or enabled providers left over.
        /// </summary>
        private readonly Context mDevice = new Context();

        public AndroidAdobeAnalyticsTests()
        {
            // Without this reset, a test that sets API 22, opts out or sends hits would change the
            // outcome of the next test.
            Build.VERSION.SdkInt = BuildVersionCodes.M;
            Config.PrivacyStatus = MobilePrivacyStatus.MobilePrivacyStatusOptIn;
            Analytics.Hits.Clear();
            // This runs every time so that Forms.Context is this test's device and not the
            // previous test's.
            Forms.Init(mDevice, null);
        }

        /// <summary>
        /// The Context keeps a single LocationManager in a field, so every call here returns the
        /// same manager.
        /// </summary>
        private LocationManager Locations => (LocationManager)mDevice.GetSystemService(Context.LocationService);

        /// <summary>
        /// GlobalInstance hands back the same object for every Service() call, across tests too,
        /// while LocationService asks for NewInstance so each location test gets a fresh object.
        /// </summary>
        private static IAdobeAnalytics Service(DependencyFetchTarget target = DependencyFetchTarget.GlobalInstance) =>
            DependencyService.Get<IAdobeAnalytics>(target);

        /// <summary>A fresh instance with the given permissions and the gps provider enabled.</summary>
        private IAdobeAnalytics LocationService(params string[] permissions)
        {
            // With no arguments nothing is granted, which the first half of
            // TrackLocation_NeedsFineOrCoarsePermission relies on.
            foreach (var permission in permissions) mDevice.GrantedPermissions.Add(permission);
            // GetBestProvider returns the first enabled provider, and only gps is ever enabled
            // here, so requests always wait on gps.
            Locations.SetTestProviderEnabled("gps", true);
            return Service(DependencyFetchTarget.NewInstance);
        }

        /// <summary>
        /// The fix goes to every listener then waiting on gps and drops it; a listener registered
        /// later gets nothing from this call.
        /// </summary>
        private void ReportFix() =>
            Locations.SetTestProviderLocation("gps", new Location("gps") { Latitude = 35.6895, Longitude = 139.6917 });

        [Fact]
        public void TrackAction_SendsContextAsText_AndNullContextAsEmpty()
        {
            Service().TrackAction("Tap", new Dictionary<string, string> { ["button"] = "search" });
            Service().TrackAction("Plain", null);

            // The second hit is expected to carry empty context data even though a null dictionary
            // was passed.
            Assert.Collection(Analytics.Hits,
                hit => { Assert.Equal(("action", "Tap"), (hit.Kind, hit.Name)); Assert.Equal("search", hit.ContextData["button"]); },
                hit => { Assert.Equal("Plain", hit.Name); Assert.Empty(hit.ContextData); });
        }

        [Fact]
        public void TrackState_SendsStateWithContext()
        {
            Service().TrackState("Home", new Dictionary<string, string> { ["page"] = "top" });

            var hit = Assert.Single(Analytics.Hits);
            Assert.Equal(("state", "Home", "top"), (hit.Kind, hit.Name, hit.ContextData["page"]));
        }

        [Fact]
        public void CollectLifecycleData_SendsLifecycleHit()
        {
            Service().CollectLifecycleData();

            Assert.Equal("lifecycle", Assert.Single(Analytics.Hits).Kind);
        }

        [Fact]
        public void TrackLocation_SendsFixRoundedToTwoDecimals()
        {
            var service = LocationService(Fine);

            // No hit is sent yet, because the hit only comes once a fix arrives.
            service.TrackLocation();
            Assert.Empty(Analytics.Hits);
            ReportFix();

            var hit = Assert.Single(Analytics.Hits);
            // The fix 35.6895, 139.6917 is expected to come out as 35.69 and 139.69.
            Assert.Equal(("location", "35.69,139.69"), (hit.Kind, hit.Name));
        }

        [Fact]
        public void TrackLocation_NeedsFineOrCoarsePermission()
        {
            LocationService().TrackLocation();
            ReportFix();
            Assert.Empty(Analytics.Hits);

            // The first ReportFix has already dropped any listener the unpermitted instance left
            // behind, so a single hit can only come from this coarse-permission instance.
            LocationService(Permission.AccessCoarseLocation).TrackLocation();
            ReportFix();
            Assert.Single(Analytics.Hits);
        }

        [Fact]
        public void TrackLocation_WithNoProviderEnabled_SendsNothing()
        {
            var service = LocationService(Fine);
            // The provider is disabled before TrackLocation, so GetBestProvider gives null, and
            // re-enabling it afterwards must not lead to a hit.
            Locations.SetTestProviderEnabled("gps", false);

            service.TrackLocation();
            Locations.SetTestProviderEnabled("gps", true);
            ReportFix();

            Assert.Empty(Analytics.Hits);
        }

        [Fact]
        public void TrackLocation_ProviderDisabledWhileWaiting_EndsRequest()
        {
            LocationService(Fine).TrackLocation();

            // Disabling calls OnProviderDisabled but leaves the listener registered, so the empty
            // result shows that the service itself ends the request.
            Locations.SetTestProviderEnabled("gps", false);
            ReportFix();

            Assert.Empty(Analytics.Hits);
        }

        [Fact]
        public void TrackLocation_SecondCallCancelsFirst()
        {
            var service = LocationService(Fine);

            service.TrackLocation();
            // Two waiting registrations would each receive the fix, so a single hit means the
            // first request is gone before the second is made.
            service.TrackLocation();
            ReportFix();

            Assert.Single(Analytics.Hits);
        }

        [Fact]
        public void ActionApplicationAuthority_SendsGrantedStates()
        {
            // Notifications are on by default, so with these two grants all three states are
            // expected to show as allowed.
            mDevice.GrantedPermissions.Add(Fine);
            mDevice.GrantedPermissions.Add(Permission.ReadExternalStorage);

            Assert.Equal("常に許可", Service().getLocationPermission());
            Service().ActionApplicationAuthority();

            var hit = Assert.Single(Analytics.Hits);
            Assert.Equal(AdobeConstants.ACTION_APPLICATION_AUTHORITY, hit.Name);
            Assert.Equal(new Dictionary<string, string>
            {
                ["app_notification"] = "通知許可",
                ["app_photos"] = "写真許可",
                ["app_location_info"] = "常に許可",
                ["&&events"] = "event100",
            }, hit.ContextData);
        }

        [Fact]
        public void PermissionStates_Denied()
        {
            // Coarse alone is expected to give the denied location label, even though coarse is
            // enough for TrackLocation.
            mDevice.GrantedPermissions.Add(Permission.AccessCoarseLocation);
            mDevice.NotificationsEnabled = false;

            Assert.Equal("許可しない", Service().getLocationPermission());
            Service().ActionApplicationAuthority();

            var context = Assert.Single(Analytics.Hits).ContextData;
            Assert.Equal(("通知OFF", "写真NG", "許可しない"), (context["app_notification"], context["app_photos"], context["app_location_info"]));
        }

        [Fact]
        public void PermissionStates_BelowApi23_AreAllowed()
        {
            // API 22 is below M (23), and with nothing granted, photos and location are still
            // expected to show as allowed.
            Build.VERSION.SdkInt = (BuildVersionCodes)22;

            Assert.Equal("常に許可", Service().getLocationPermission());
            Service().ActionApplicationAuthority();

            var context = Assert.Single(Analytics.Hits).ContextData;
            Assert.Equal(("写真許可", "常に許可"), (context["app_photos"], context["app_location_info"]));
        }

        [Fact]
        public void PrivacyState_IsSetAndReadBack_AndGatesHits()
        {
            // Analytics.Send drops every hit unless the status is opt-in, so opting out here must
            // silence TrackAction.
            Service().SetPrivacyState(PrivacyStatus.PrivacyOptOut);
            Assert.Equal(PrivacyStatus.PrivacyOptOut, Service().GetPrivactState());
            Service().TrackAction("Hidden", null);
            Assert.Empty(Analytics.Hits);

            Service().SetPrivacyState(PrivacyStatus.PrivacyOptUnknown);
            Assert.Equal(PrivacyStatus.PrivacyOptUnknown, Service().GetPrivactState());

            Service().SetPrivacyState(PrivacyStatus.PrivacyOptIn);
            Assert.Equal(PrivacyStatus.PrivacyOptIn, Service().GetPrivactState());
            // Hits was empty until now, so Single sees only this action sent after opting back in.
            Service().TrackAction("Shown", null);
            Assert.Equal("Shown", Assert.Single(Analytics.Hits).Name);
        }
    }
}
