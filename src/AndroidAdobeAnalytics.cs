/*
 * Implements the shared analytics interface on Android by forwarding action, state, lifecycle,
 * privacy and location calls to the native analytics SDK, and the assembly attribute registers it
 * with the Xamarin.Forms DependencyService. Action and state calls copy the caller's string
 * dictionary into Java string values before sending. Location tracking is asynchronous:
 * TrackLocation asks for one update and starts a three-minute timer, and the request then ends in
 * OnLocationChanged, OnProviderDisabled or the timer callback. These paths and any newer
 * TrackLocation call share mTimer, and whichever atomically swaps it to null first is the one that
 * disposes that timer.
 */
using System;
using System.Collections.Generic;
using AdobeAnalytics.Native;
using Android.Locations;
using Android.OS;
using Android.Runtime;
using Android.Util;
using AndroidX.Core.App;
using AndroidX.Core.Content;
using Com.Adobe.Mobile;
using Xamarin.Forms;

[assembly: Dependency(typeof(AdobeAnalytics.Android.AndroidAdobeAnalytics))]
namespace AdobeAnalytics.Android
{
    /// <summary>
    /// Extends Java.Lang.Object so the instance can be handed to LocationManager as its own
    /// listener, and so it receives the single update that TrackLocation requests.
    /// </summary>
    public class AndroidAdobeAnalytics : Java.Lang.Object, IAdobeAnalytics, ILocationListener
    {
        /// <summary>
        /// Fetched on the first TrackLocation call and reused afterwards; the timer and provider
        /// callbacks use it, and it is already set by then because a request is only made after it
        /// is assigned.
        /// </summary>
        private LocationManager mLocationManager;
        /// <summary>
        /// Timeout of the pending location request, or null when none is pending; every path clears
        /// it with an atomic exchange, so a given timer is disposed by exactly one of them.
        /// </summary>
        private System.Threading.Timer mTimer;

        private static void LogD(String message)
        {
            Log.Debug(nameof(AndroidAdobeAnalytics), message);
        }
        /// <summary>
        /// 指定のContextを表すコンテキストデータ（String）をもつaction
        /// </summary>
        public void TrackAction(string action, Dictionary<string, string> customContext)
        {
            LogD("TrackAction()");
            LogD(" action=" + action);

            // The SDK takes a map of Java objects, so each string value is wrapped; when
            // customContext is null an empty map is sent and the action is still tracked.
            Dictionary<string, Java.Lang.Object> ctx = new Dictionary<string, Java.Lang.Object>();
            if(customContext != null)
            {
                LogD(" context");
                // Keys come from a Dictionary and are already unique, so the Add below cannot fail
                // on a duplicate key.
                foreach (KeyValuePair<String, String> item in customContext)
                {
                    var value = new Java.Lang.String(item.Value);
                    ctx.Add(item.Key, value);

                    LogD("  key=" + item.Key);
                    LogD("  value=" + value);
                }
            }
            Analytics.TrackAction(action, ctx);
        }
        /// <summary>
        /// 指定のコンテキストデータをもつ状態
        /// </summary>
        public void TrackState(string state, Dictionary<string, string> customContext)
        {
            LogD("TrackState()");
            LogD(" state=" + state);

            // Same conversion as TrackAction: wrapped Java strings, or an empty map when
            // customContext is null.
            Dictionary<string, Java.Lang.Object> ctx = new Dictionary<string, Java.Lang.Object>();
            if (customContext != null)
            {
                LogD(" context");

                foreach (KeyValuePair<String, String> item in customContext)
                {
                    var value = new Java.Lang.String(item.Value);
                    ctx.Add(item.Key, value);

                    LogD("  key=" + item.Key);
                    LogD("  value=" + value);
                }
            }
            Analytics.TrackState(state, ctx);
        }
        /// <summary>
        /// ライフサイクルデータを収集します。
        /// </summary>
        public void CollectLifecycleData()
        {
            LogD("CollectLifecycleData()");
            Config.CollectLifecycleData();
        }
        /// <summary>
        /// 位置情報を取得して送信します。
        /// </summary>
        public void TrackLocation()
        {
            LogD("TrackLocation()");

            // Taking the timer out first cancels a request still pending from an earlier call; a
            // non-null result also means that call had set mLocationManager, so it is not null on
            // the next lines.
            var previous = System.Threading.Interlocked.Exchange(ref mTimer, null);
            if (previous != null)
            {
                previous.Dispose();

                mLocationManager.RemoveUpdates(this);
                LogD("Canceled Previous TrackLocation()");
            }

            var context = global::Xamarin.Forms.Forms.Context.ApplicationContext;

            if (mLocationManager == null)
            {
                mLocationManager = (LocationManager)context.GetSystemService(global::Android.Content.Context.LocationService);
            }
            // Either fine or coarse permission is enough; without one of them, nothing is
            // requested and no timer is started.
            if (!CheckSelfPermission(context))
            {
                LogD("Failed TrackLocation(Permission)");
                return;
            }

            // Runs on a thread-pool thread after the timeout; it stops waiting for a fix and sends
            // nothing. It acts only while its own timer is still the current one, so a timer that a
            // fix or a newer call has already taken ends no other request.
            System.Threading.Timer timer = null;
            var callback = new System.Threading.TimerCallback((object state) =>
            {
                LogD("  TimerCallback");
                if (System.Threading.Interlocked.CompareExchange(ref mTimer, null, timer) != timer)
                {
                    return;
                }
                timer.Dispose();
                mLocationManager.RemoveUpdates(this);
                LogD("Failed TrackLocation(Timeout)");
            });

            Criteria criteria = new Criteria();
            criteria.Accuracy = Accuracy.Coarse;     // 精度の問われない情報
            criteria.AltitudeRequired = false;       // 正確な高度情報は必要ない
            criteria.BearingRequired = false;        // 方位情報は必要ない
            criteria.CostAllowed = true;
            criteria.PowerRequirement = Power.Low;   // 電力は少ないほうがいい
            criteria.SpeedRequired = false;          // 速度情報は必要ない
            // The true argument limits the choice to enabled providers, so null means no enabled
            // provider matches; in that case the callback built above is never scheduled.
            string provider = mLocationManager.GetBestProvider(criteria, true);
            LogD("  use " + provider);
            if (provider == null)
            {
                LogD("Failed TrackLocation(Provider)");
                return;
            }

            // Passing the main looper delivers OnLocationChanged and OnProviderDisabled on the
            // main thread, while the timeout runs on a thread-pool thread.
            mLocationManager.RequestSingleUpdate(provider, this, Looper.MainLooper);
            // Single-shot three-minute timeout. It is started after the request, and
            // every path that ends the request takes it from the field at once and disposes it.
            mTimer = timer = new System.Threading.Timer(callback, null, TimeSpan.FromMinutes(3), System.Threading.Timeout.InfiniteTimeSpan);
        }
        /// <summary>
        /// パーミッションチェック
        /// </summary>
        private static bool CheckSelfPermission(global::Android.Content.Context aContext)
        {
            // True when at least one of the two location permissions is granted, for example
            // coarse only.
            return (ContextCompat.CheckSelfPermission(aContext, global::Android.Manifest.Permission.AccessFineLocation) == global::Android.Content.PM.Permission.Granted ||
                    ContextCompat.CheckSelfPermission(aContext, global::Android.Manifest.Permission.AccessCoarseLocation) == global::Android.Content.PM.Permission.Granted);
        }
        /// <summary>
        /// 位置情報使用の許可状態
        /// </summary>
        public string getLocationPermission()
        {
            // Returns one of two fixed labels, the same ones ActionApplicationAuthority sends for
            // location.
            var context = global::Xamarin.Forms.Forms.Context;
            bool checkLocation = false;
            // Android6(API23,Android.Manifest.VERSION_CODES.M)未満はチェック不要
            if (global::Android.OS.Build.VERSION.SdkInt >= BuildVersionCodes.M)
            {
                // 位置情報：　権限を持っているかどうかを確認する。
                checkLocation = (context.CheckSelfPermission(global::Android.Manifest.Permission.AccessFineLocation) == global::Android.Content.PM.Permission.Granted);
            }
            else
            {
                checkLocation = true;
            }
            return (checkLocation) ? "常に許可" : "許可しない";
        }
        /// <summary>
        /// アプリ許可状態の記録
        /// </summary>
        public void ActionApplicationAuthority()
        {
            LogD("ActionApplicationAuthority()");

            // Collects four entries that go out together in one tracked action: notification,
            // photos and location labels plus an event entry.
            Dictionary<string, Java.Lang.Object> ctx = new Dictionary<string, Java.Lang.Object>();
            var context = global::Xamarin.Forms.Forms.Context;
            //通知の許可状態
            var notificationManagerCompat = NotificationManagerCompat.From(context);
            // Checked on every API level, unlike the photos and location permissions below.
            bool checkNotification = notificationManagerCompat.AreNotificationsEnabled();
            string permitNotification = (checkNotification) ? "通知許可" : "通知OFF";
            ctx.Add("app_notification", new Java.Lang.String(permitNotification));

            var checkReadExternalStorage = false;
            var checkLocation = false;
            // Android6(API23,Android.Manifest.VERSION_CODES.M)未満チェックは無効
            if (global::Android.OS.Build.VERSION.SdkInt >= BuildVersionCodes.M)
            {
                // パーミッションチェック
                // 写真：　権限を持っているかどうかを確認する。
                if (context.CheckSelfPermission(global::Android.Manifest.Permission.ReadExternalStorage) == global::Android.Content.PM.Permission.Granted) {
                    checkReadExternalStorage = true;
                }
                // 位置情報：　権限を持っているかどうかを確認する。
                if (context.CheckSelfPermission(global::Android.Manifest.Permission.AccessFineLocation) == global::Android.Content.PM.Permission.Granted) {
                    checkLocation = true;
                }
            } else
            {
                // Android5以前はOK固定
                checkReadExternalStorage = true;
                checkLocation = true;
            }
            string permitReadExternalStorage = checkReadExternalStorage ? "写真許可" : "写真NG";
            ctx.Add("app_photos", new Java.Lang.String(permitReadExternalStorage));

            string permitLocation = (checkLocation) ? "常に許可" : "許可しない";
            ctx.Add("app_location_info", new Java.Lang.String(permitLocation));

            // Added as a fixed string next to the three permission labels, so it travels with the
            // same action.
            ctx.Add("&&events", new Java.Lang.String("event100"));

            // アプリケーションの権限取得依頼
            Analytics.TrackAction(AdobeConstants.ACTION_APPLICATION_AUTHORITY, ctx);

            LogD("  photos = " + permitReadExternalStorage);
            LogD("  location info = " + permitLocation);
            LogD("  notification = " + permitNotification);
        }

        /// <summary>
        /// プライバシー状態の取得
        /// </summary>
        public PrivacyStatus GetPrivactState()
        {
            // Opt-out is tested first, then opt-in; any other SDK value, including unknown, maps
            // to PrivacyOptUnknown.
            var pri = Config.PrivacyStatus;
            var optIn = Com.Adobe.Mobile.MobilePrivacyStatus.MobilePrivacyStatusOptIn;
            var optOut = Com.Adobe.Mobile.MobilePrivacyStatus.MobilePrivacyStatusOptOut;
            if (pri.Equals(optOut)) return PrivacyStatus.PrivacyOptOut;
            if (pri.Equals(optIn)) return PrivacyStatus.PrivacyOptIn;
            return PrivacyStatus.PrivacyOptUnknown;
        }
        /// <summary>
        /// プライバシー状態の設定
        /// </summary>
        public void SetPrivacyState(PrivacyStatus status)
        {
            // prev is read only so the console message can show the change from old to new status.
            var prev = Config.PrivacyStatus;
            var cur = Com.Adobe.Mobile.MobilePrivacyStatus.MobilePrivacyStatusUnknown;

            switch (status)
            {
                case PrivacyStatus.PrivacyOptIn:
                    cur = Com.Adobe.Mobile.MobilePrivacyStatus.MobilePrivacyStatusOptIn;
                    break;
                case PrivacyStatus.PrivacyOptOut:
                    cur = Com.Adobe.Mobile.MobilePrivacyStatus.MobilePrivacyStatusOptOut;
                    break;
                case PrivacyStatus.PrivacyOptUnknown:
                // Unknown and any undefined enum value both map to the SDK's unknown status.
                default:
                    cur = Com.Adobe.Mobile.MobilePrivacyStatus.MobilePrivacyStatusUnknown;
                    break;
            }
            Com.Adobe.Mobile.Config.PrivacyStatus = cur;
            Console.WriteLine($"SetPrivacyState({status}) : {prev}->{cur}");
        }

        #region ILocationListener

        public void OnLocationChanged(global::Android.Locations.Location location)
        {
            // Taking the timer stops the timeout from ending this request; no RemoveUpdates call
            // follows because the request was made with RequestSingleUpdate.
            System.Threading.Interlocked.Exchange(ref mTimer, null)?.Dispose();

            // Rounds each coordinate to two decimals by formatting and reparsing, for example
            // 35.6812 becomes "35.68" and then 35.68, and 139.7671 becomes 139.77.
            double lat = double.Parse(location.Latitude.ToString("F2"));
            double lng = double.Parse(location.Longitude.ToString("F2"));

            // A copy is changed so that the received Location keeps its original coordinates,
            // which the log lines below print next to the rounded ones.
            var newLoc = new global::Android.Locations.Location(location);
            newLoc.Latitude = lat;
            newLoc.Longitude = lng;

            LogD("  newLoc:" + newLoc.ToString());
            LogD($"  Lat:{location.Latitude} -> {newLoc.Latitude}");
            LogD($"  Lng:{location.Longitude} -> {newLoc.Longitude}");

            // Only the rounded copy is sent; null means no extra context data goes with it.
            Analytics.TrackLocation(newLoc, null);
            LogD("Success TrackLocation()");
        }

        public void OnProviderDisabled(string provider)
        {
            // A disabled provider ends the pending request the same way the timeout does: the
            // timer is taken and disposed, and the listener is removed.
            System.Threading.Interlocked.Exchange(ref mTimer, null)?.Dispose();
            mLocationManager.RemoveUpdates(this);
            LogD("Failed TrackLocation(OnProviderDisabled = " + provider + ")");
        }

        /// <summary>
        /// Required by ILocationListener; enabling a provider has no effect on a pending request.
        /// </summary>
        public void OnProviderEnabled(string provider)
        {
        }

        /// <summary>
        /// Required by ILocationListener; status changes are ignored and the request waits for a
        /// fix, a disabled provider or the timeout.
        /// </summary>
        public void OnStatusChanged(string provider, [GeneratedEnum] Availability status, Bundle extras)
        {
        }

        #endregion ILocationListener
    }
}
