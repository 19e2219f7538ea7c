/*
 * Keeps a registry of ad network components and routes load and show requests to entries or single
 * networks. Loads go straight to their target, while shows of interstitials and rewarded videos
 * pass through one shared AdQueue, so later modal ads wait until the earlier one finishes. Other
 * ad types are answered at once with NotSupported. Networks must be registered with AddNetwork
 * before anything looks them up by name.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ralnoBex.Ads
{
    public class AdAggregator : MonoBehaviour
    {
        /// <summary>
        /// Shared by both modal ad types, so an interstitial and a rewarded video are never shown
        /// at the same time.
        /// </summary>
        AdQueue  _modalQueue = new AdQueue ();
        List<AdNetwork> _networks = new List<AdNetwork> ();

        protected virtual void Awake ()
        {
        }

        protected virtual void Update ()
        {

        }

        protected virtual void OnDestroy ()
        {
        }

        #region Networks's container
        public bool ContainsNetwork (AdNetwork network)
        {
            return _networks.Contains (network);
        }

        public void AddNetwork (AdNetwork network)
        {
            // A null network is ignored without a callback or error, while registering the same
            // object a second time throws.
            if (network == null)
                    return;

            if (ContainsNetwork (network))
                    throw new ArgumentException (string.Format ("Ad network {0} is already exists in collection", network.AdNetworkName));

            _networks.Add (network);
        }

        public bool RemoveNetwork (AdNetwork network)
        {
            return _networks.Remove (network);
        }

        public AdNetwork FindNetwork (string name)
        {
            for (int i = 0; i < _networks.Count; ++i) {
                // Matching ignores case and stops at the first hit, so names that differ only in
                // case resolve to the network registered first.
                if (_networks [i].AdNetworkName.Equals (name, StringComparison.OrdinalIgnoreCase))
                        return _networks [i];
            }

            return null;
        }

        public AdNetwork[] GetNetworks ()
        {
            return _networks.ToArray ();
        }

        /// <summary>
        /// Builds a new array of the networks whose supported types include every flag of type; it
        /// is empty rather than null when none match.
        /// </summary>
        public AdNetwork[] GetNetworks (AdTypes type)
        {
            List<AdNetwork> networks = new List<AdNetwork> ();
            for (int i = 0; i < _networks.Count; ++i) {
                if (_networks [i].IsSupportAdType (type))
                        networks.Add (_networks [i]);
            }
            return networks.ToArray ();
        }
        #endregion

        protected virtual AdQueue GetQueue (AdTypes type)
        {
            if (type == AdTypes.Interstitial || type == AdTypes.RewardedVideo)
                    return _modalQueue;
            else
                    return null;
        }

        #region Load & Show
        public void LoadAd (AdNetwork network, AdTypes type, AdEventHandler callback = null)
        {
            network.LoadAd (type, callback);
        }

        public void LoadAd (IAdEntry entry, AdEventHandler callback = null)
        {
            entry.LoadAd (callback);
        }

        public void ShowAd (AdNetwork network, AdTypes type, AdEventHandler callback = null)
        {
            // Wraps the network in a one-network entry, whose constructor throws
            // NotSupportedException when the network lacks this ad type.
            AdEntry entry = new AdEntry (type, network);
            ShowAd (entry, callback);
        }

        public void ShowAd (IAdEntry entry, AdEventHandler callback = null)
        {
            // Types without a queue, such as banners, are reported as NotSupported through the
            // callback without the entry being asked to show.
            AdQueue queue = GetQueue (entry.AdType);
            if (queue == null) {
                if (callback != null)
                        callback (this, new AdEventArgs (entry.AdType, AdResultCodes.NotSupported, string.Format ("The '{0}' entry is not supported by this aggregator", entry.AdType.ToString ())));
                return;
            }

            queue.Show (entry, callback);
        }
        #endregion
    } // AdAggregator
} // ralnoBex.Ads
