/*
 * Implements a waterfall over an ordered array of networks for one ad type: each fresh load starts
 * at the first network and falls through to the next on failure, while up to MaxPreloads networks
 * from the current one are asked to load ahead. The network that succeeds stays current and is the
 * one ShowAd uses. Requests that arrive mid-load or mid-show are merged into the AdContext
 * callbacks instead of starting new work.
 */
using System;

namespace ralnoBex.Ads
{
    public class AdEntry : IAdEntry
    {
        AdContext _context;
        internal AdContext Context { get { return _context; } }

        protected AdNetwork[] _networks;

        int _currentIdx;
        int _loadingIdx;

        /// <summary>
        /// How many networks, counting the current one, are asked to load at once; values below 1
        /// are raised to 1.
        /// </summary>
        int _maxPreloads = 1;

        #region Constructor
        public AdEntry (AdTypes type, params AdNetwork[] networks)
        {
            // Every network is checked up front, so the waterfall never asks a network for a type
            // it lacks; an empty array passes and later reports EmptyRequest.
            if (networks == null)
                    throw new NullReferenceException ("Ad networks is not defined");

            for (int i = 0; i < networks.Length; ++i) {
                if (!networks [i].IsSupportAdType (type))
                        throw new NotSupportedException (string.Format ("The network {0} does not support {1} ads", networks [i].AdNetworkName, type.ToString ()));
            }

            _context = new AdContext (type);
            _networks = networks;
        }
        #endregion

        public int MaxPreloads
        {
            get {
                return _maxPreloads;
            }
            set {
                if (value < 1)
                        value = 1;

                _maxPreloads = value;
            }
        }

        public AdNetwork CurrentNetwork
        {
            get {
                if (_networks != null && _currentIdx >= 0 && _currentIdx < _networks.Length)
                        return _networks [_currentIdx];
                return null;
            }
        }

        protected virtual void OnBeforeLoading ()
        {
            // Resetting both indices restarts the waterfall from the first network on every fresh
            // load; subclasses may override this to start elsewhere.
            _currentIdx = 0;
            _loadingIdx = 0;
        }

        #region IAdEntry
        public AdTypes AdType
        {
            get {
                return _context.AdType;
            }
        }

        public AdStates GetAdState ()
        {
            AdStates state = _context.State;

            if (state == AdStates.Loaded) {
                AdNetwork network = CurrentNetwork;
                // Loaded is rechecked against the network that produced it, since that network's
                // context can change on its own, for example after a timeout.
                if (network == null || network.GetAdState (AdType) != AdStates.Loaded) {
                    state = AdStates.Failed;
                    _context.State = state;
                }
            }

            return state;
        }

        public void LoadAd (AdEventHandler callback = null)
        {
            AdStates state = GetAdState ();
            switch (state) {
            case AdStates.Showing:
                AdContext.InvokeCallback (ref callback, this, new AdEventArgs (_context.AdType, AdResultCodes.InvalidState, string.Format ("The AdEntry is being shown right now", _context.AdType)));
                break;

            case AdStates.Loaded:
                AdContext.InvokeCallback (ref callback, this, new AdEventArgs (_context.AdType, AdResultCodes.Ok));
                break;

            case AdStates.Loading:
                _context.AddLoadingCallback (callback);
                break;

            // Empty, Failed or any other state starts a new round from the first network.
            default:
                _context.State = AdStates.Loading;
                _context.AddLoadingCallback (callback);
                OnBeforeLoading ();
                LoadAdFromCurrentNetwork ();
                break;
            }
        }

        public void ShowAd (AdEventHandler callback = null)
        {
            AdStates state = GetAdState ();
            switch (state) {
            case AdStates.Showing:
                _context.AddShowingCallback (callback);
                break;

            case AdStates.Loaded:
                _context.ShowInvoked = false;
                _context.State = AdStates.Showing;
                _context.AddShowingCallback (callback);
                // Shows from the network at _currentIdx, the one whose load succeeded.
                _networks [_currentIdx].ShowAd (_context.AdType, OnShowingCallback);
                break;

            case AdStates.Loading:
                _context.ShowInvoked = true;
                _context.AddShowingCallback (callback);
                break;

            default:
                _context.State = AdStates.Loading;
                _context.ShowInvoked = true;
                _context.AddShowingCallback (callback);
                OnBeforeLoading ();
                LoadAdFromCurrentNetwork ();
                break;
            }
        }
        #endregion

        #region Loading & Showing
        /// <summary>
        /// Example: 5 networks, current 1, MaxPreloads 2: networks 1 and 2 load and _loadingIdx
        /// becomes 3; after 1 fails, network 2 gets the callback and only network 3 is newly
        /// started.
        /// </summary>
        void LoadAdFromCurrentNetwork ()
        {
            // Running past the last network ends the round with AllNetworksFailed, or with
            // EmptyRequest when the array has no networks.
            if (_currentIdx >= _networks.Length) {
                _context.State = AdStates.Failed;
                _context.InvokeAllCallbacks (this, new AdEventArgs (AdType, _networks.Length != 0 ? AdResultCodes.AllNetworksFailed : AdResultCodes.EmptyRequest));
                return;
            }

            // _loadingIdx marks the first network not yet started in this round, so networks
            // already preloaded are not asked again; idx starts no earlier than the current
            // network.
            int idx = _loadingIdx;
            if (idx < _currentIdx)
                    idx = _currentIdx;

            // Example with 3 networks, MaxPreloads 1 and current 0: end is 1 and _loadingIdx
            // becomes 1, so only network 0 loads; after it fails, current 1 gives end 2 and
            // network 1 loads.
            int end = _currentIdx + _maxPreloads;
            if (end > _networks.Length)
                    end = _networks.Length;

            if (idx < end)
                    _loadingIdx = end;

            // Only the current network carries the callback, whether it starts now or was
            // preloaded before; the extra preloads warm up silently.
            if (idx == _currentIdx)
                    idx++;
            _networks [_currentIdx].LoadAd (AdType, OnLoadingCallback);

            // Preloads get no callback; their outcome is seen later, when the network becomes
            // current and its LoadAd answers from its own state.
            while (idx < end)
                    _networks [idx++].LoadAd (AdType);
        }

        void OnLoadingCallback (object sender, AdEventArgs args)
        {
            if (args.IsSucceeded) {
                _context.State = AdStates.Loaded;
                _context.InvokeLoadingCallback (this, args);

                if (_context.ShowInvoked) {
                    _context.State = AdStates.Showing;
                    _context.ShowInvoked = false;
                    _networks [_currentIdx].ShowAd (AdType, OnShowingCallback);
                }
            } else {
                // A failure moves to the next network; one that a preload already left Loaded
                // answers at once, re-entering this callback synchronously.
                _currentIdx++;
                LoadAdFromCurrentNetwork ();
            }
        }

        void OnShowingCallback (object sender, AdEventArgs args)
        {
            // Either way the ad is used up; Empty or Failed lets the next LoadAd start a new
            // round.
            _context.State = args.IsSucceeded ? AdStates.Empty : AdStates.Failed;
            _context.InvokeShowingCallback (this, args);
        }
        #endregion
    } // AdEntry
} // ralnoBex.Ads
