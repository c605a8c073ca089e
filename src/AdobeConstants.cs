/*
 * Holds the action name under which app-permission states are sent.
 */
namespace AdobeAnalytics.Native
{
    public static class AdobeConstants
    {
        /// <summary>
        /// アプリ許可状態の記録のaction名
        /// </summary>
        public const string ACTION_APPLICATION_AUTHORITY = "ApplicationAuthority";
    }
}
