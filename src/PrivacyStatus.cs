namespace AdobeAnalytics.Native
{
    /// <summary>
    /// The SDK's privacy status as the shared code sees it.
    /// </summary>
    public enum PrivacyStatus
    {
        PrivacyOptIn,
        PrivacyOptOut,
        PrivacyOptUnknown,
    }
}
