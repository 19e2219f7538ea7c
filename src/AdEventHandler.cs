/*
 * Handler signature for ad events, receiving the sender and an AdEventArgs result.
 */
namespace ralnoBex.Ads
{
    public delegate void AdEventHandler(object sender, AdEventArgs args);
}
