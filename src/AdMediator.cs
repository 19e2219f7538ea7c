/*
 * Turns the aggregator into a scene-wide mediator with one entry cycle each for interstitials and
 * rewarded videos, addressed by ad type. Loads go straight to the cycle, while shows go through
 * the aggregator's shared modal queue. Each frame it advances both cycles' autoloading timers.
 */
using UnityEngine;

namespace ralnoBex.Ads
{
    public class AdMediator : AdAggregator
    {
        static AdMediator _instance;
        public static AdMediator Instance
        {
            get {
                // A destroyed component compares equal to null in Unity, so the lookup runs again:
                // an existing mediator in the scene is reused, otherwise a new GameObject carrying
                // one is created.
                if (_instance == null) {
                    _instance = FindObjectOfType<AdMediator> ();
                    if (_instance == null)
                            _instance = new GameObject ("AdMediator").AddComponent<AdMediator> ();
                }

                return _instance;
            }
        }

        AdEntriesCycle _interstitials = new AdEntriesCycle (AdTypes.Interstitial);
        AdEntriesCycle _rewardedVideos = new AdEntriesCycle (AdTypes.RewardedVideo);

        public virtual AdEntriesCycle GetEntriesCycle (AdTypes type)
        {
            switch (type) {
            case AdTypes.Interstitial:
                    return _interstitials;
            case AdTypes.RewardedVideo:
                    return _rewardedVideos;
            // Banners and any other type have no cycle, which the callers report as NotSupported.
            default:
                    return null;
            }
        }

        /// <summary>
        /// Aborts any in-flight cycle loads and empties both cycles; registered networks stay.
        /// </summary>
        public virtual void Clear ()
        {
            _interstitials.Clear ();
            _rewardedVideos.Clear ();
        }

        public AdStates GetAdState (AdTypes type)
        {
            AdEntriesCycle entry = GetEntriesCycle (type);
            if (entry == null)
                    return AdStates.NotSupported;
            else
                    return entry.GetAdState ();
        }

        #region Load & Show
        public void LoadAd (AdTypes type, AdEventHandler callback = null)
        {
            AdEntriesCycle entry = GetEntriesCycle (type);
            if (entry == null) {
                if (callback != null)
                        callback (this, new AdEventArgs (type, AdResultCodes.NotSupported, string.Format ("The ad of type '{0}' is not supported by this mediator", type.ToString ())));
                return;
            }

            entry.LoadAd (callback);
        }

        public void ShowAd (AdTypes type, AdEventHandler callback = null)
        {
            AdEntriesCycle entry = GetEntriesCycle (type);
            if (entry == null) {
                if (callback != null)
                        callback (this, new AdEventArgs (type, AdResultCodes.NotSupported, string.Format ("The ad of type '{0}' is not supported by this mediator", type.ToString ())));
                return;
            }

            // Routed through the aggregator's queue, which serves both cycle types, so a second
            // modal ad waits for the first to finish.
            ShowAd (entry, callback);
        }
        #endregion

        protected override void Update ()
        {
            // Replaces the aggregator's empty Update; without it the cycles would never reload on
            // their own.
            _interstitials.Update (Time.deltaTime);
            _rewardedVideos.Update (Time.deltaTime);
        }
    } // AdMediator
} // ralnoBex.Ads
