/*
 * Contract for an ad slot: its type, a state query, and load and show calls with optional
 * callbacks.
 */
using UnityEngine;

namespace ralnoBex.Ads
{
    public interface IAdEntry
    {
        AdTypes AdType { get; }
        AdStates GetAdState();
        void LoadAd(AdEventHandler callback = null);
        void ShowAd(AdEventHandler callback = null);
    }
}
