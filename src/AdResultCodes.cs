/*
 * Result codes for ad operations; None is the default value, and AdEventArgs treats only Ok as
 * success.
 */
namespace ralnoBex.Ads
{
    public enum AdResultCodes
    {
        None,
        Ok,
        Cancelled,
        Failed,
        Aborted,
        NotSupported,
        NoFill,
        Timeout,

        EmptyRequest,
        InvalidState,
        Overflow,
        AllNetworksFailed
    }
}
