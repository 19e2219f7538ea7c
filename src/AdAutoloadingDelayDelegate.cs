/*
 * Declares a callback that maps an autoload attempt number to a float delay.
 */
namespace ralnoBex.Ads
{
    public delegate float AdAutoloadingDelayDelegate(int attempt);
}
