// Stand-in for AndroidX.Core's binding, which needs the Android workload: it answers from the
// stand-in device of Mono.Android.cs.
using Android.Content;
using Android.Content.PM;

namespace AndroidX.Core.Content
{
    public static class ContextCompat
    {
        public static Permission CheckSelfPermission(Context context, string permission) => context.CheckSelfPermission(permission);
    }
}

namespace AndroidX.Core.App
{
    public class NotificationManagerCompat : Java.Lang.Object
    {
        private readonly Context mContext;

        private NotificationManagerCompat(Context context)
        {
            mContext = context;
        }

        public static NotificationManagerCompat From(Context context) => new NotificationManagerCompat(context);

        public bool AreNotificationsEnabled() => mContext.NotificationsEnabled;
    }
}
