// The host's part, as the app's MainActivity and shared code do it: a device with location
// permission and a provider, Forms.Init, then each job of the analytics service once.
using System;
using System.Collections.Generic;
using AdobeAnalytics.Native;
using Android.Content;
using Android.Locations;
using Xamarin.Forms;

var activity = new Context();
activity.GrantedPermissions.Add(Android.Manifest.Permission.AccessFineLocation);
var locationManager = (LocationManager)activity.GetSystemService(Context.LocationService);
locationManager.SetTestProviderEnabled("network", true);

Forms.Init(activity, null);
var analytics = DependencyService.Get<IAdobeAnalytics>();

analytics.CollectLifecycleData();
analytics.TrackState("Home", new Dictionary<string, string> { ["page_category"] = "top" });
analytics.TrackAction("ButtonTap", new Dictionary<string, string> { ["button"] = "search" });
analytics.ActionApplicationAuthority();
Console.WriteLine(analytics.getLocationPermission());

analytics.TrackLocation();
locationManager.SetTestProviderLocation("network", new Location("network") { Latitude = 35.6895, Longitude = 139.6917 });

analytics.SetPrivacyState(PrivacyStatus.PrivacyOptOut);
Console.WriteLine(analytics.GetPrivactState());
analytics.TrackAction("AfterOptOut", null);
