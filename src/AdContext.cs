/*
 * Holds the per-ad-type state shared by networks, entries and cycles: the current AdStates value,
 * pending load and show callbacks, a flag for a show requested during loading, and a loading
 * timeout clock. Owners set State, register callbacks while work is in flight and fire them when
 * it ends; each invoke empties the list it fires.
 */
namespace ralnoBex.Ads
{
    public class AdContext
    {
        public readonly AdTypes AdType;
        AdStates _state;

        AdEventHandler _loadingCallback;
        AdEventHandler _showingCallback;
        /// <summary>
        /// Set when ShowAd arrives before the ad is loaded, so the load result either starts the
        /// show or fails the show callbacks as well.
        /// </summary>
        bool _showInvoked;

        float _loadingTimeout;
        float _loadingTimer;

        internal static void AddCallback (ref AdEventHandler root, AdEventHandler callback)
        {
            if (callback == null)
                    return;

            if (root == null)
                    root = callback;
            else
                    root += callback;
        }

        internal static void RemoveCallback (ref AdEventHandler root, AdEventHandler callback)
        {
            if (callback == null)
                    return;

            if (root != null)
                    root -= callback;
        }

        internal static void InvokeCallback (ref AdEventHandler root, object sender, AdEventArgs args)
        {
            // Clearing root before the call makes every callback fire once, and lets a callback
            // that starts a new request register on a fresh list instead of having it wiped.
            AdEventHandler tmp = root;
            root = null;

            if (tmp != null)
                    tmp (sender, args);
        }

        internal void AddLoadingCallback (AdEventHandler callback)
        {
            AddCallback (ref _loadingCallback, callback);
        }

        internal void RemoveLoadingCallback (AdEventHandler callback)
        {
            RemoveCallback (ref _loadingCallback, callback);
        }

        internal void InvokeLoadingCallback (object sender, AdEventArgs args)
        {
            InvokeCallback (ref _loadingCallback, sender, args);
        }

        internal void AddShowingCallback (AdEventHandler callback)
        {
            AddCallback (ref _showingCallback, callback);
        }

        internal void RemoveShowingCallback (AdEventHandler callback)
        {
            RemoveCallback (ref _showingCallback, callback);
        }

        internal void InvokeShowingCallback (object sender, AdEventArgs args)
        {
            InvokeCallback (ref _showingCallback, sender, args);
        }

        /// <summary>
        /// Load waiters always hear the result; show waiters hear it only when a show was pending,
        /// with the flag cleared first.
        /// </summary>
        internal void InvokeAllCallbacks (object sender, AdEventArgs args)
        {
            InvokeLoadingCallback (sender, args);
            if (ShowInvoked) {
                ShowInvoked = false;
                InvokeShowingCallback (sender, args);
            }
        }

        public AdContext (AdTypes type, float loadingTimeout = 20f)
        {
            AdType = type;
            _loadingTimeout = loadingTimeout;
        }

        public AdStates State {
            get {
                return _state;
            }
            // Every assignment, even of the same state, restarts the timeout clock.
            internal set {
                _state = value;
                _loadingTimer = 0;
            }
        }

        public bool ShowInvoked {
            get {
                return _showInvoked;
            }
            internal set {
                _showInvoked = value;
            }
        }

        /// <summary>
        /// Time accumulates only while Loading; with the default 20-second timeout and steps of 0.5
        /// seconds, the 40th call returns true.
        /// </summary>
        internal bool CheckForLoadingTimeout (float additionalTime)
        {
            if (_state != AdStates.Loading)
                    return false;

            _loadingTimer += additionalTime;
            return _loadingTimer >= _loadingTimeout;
        }
    } // AdContext
} // ralnoBex.Ads
