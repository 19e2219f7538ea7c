/*
 * Ad type bit flags that can be combined with bitwise OR; None is zero.
 */
using System;

namespace ralnoBex.Ads
{
    [Flags]
    public enum AdTypes
    {
        None = 0x00,
        Interstitial = 0x01,
        RewardedVideo = 0x02,
        Banner = 0x04
    };
}
