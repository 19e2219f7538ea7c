/*
 * Rotates through a list of waterfall entries of one ad type, presenting the whole list as one
 * IAdEntry. A load starts at the current entry and on each failure tries the next, wrapping
 * around, until one loads or the starting entry comes up again. After every show the position
 * moves on, so the next load begins with the following entry. Update, called each frame, reloads
 * on its own after a delay that grows with consecutive failed rounds.
 */
using System;
using System.Collections.Generic;

namespace ralnoBex.Ads
{
    public class AdEntriesCycle: IAdEntry
    {
        AdContext _context;

        int _currentIdx;
        /// <summary>
        /// Index where the current load round began; reaching it again after wrapping means every
        /// entry failed.
        /// </summary>
        int _loadingFirstIdx;

        float _autoloadingTimer;
        int _autoloadingAttempt;

        List<AdEntry> _entries = new List<AdEntry> ();

        public AdEntriesCycle (AdTypes type)
        {
            _context = new AdContext (type);
            // Runs before AutoloadingDelayCalculator can be assigned, so the first delay comes
            // from the default formula: 4 seconds.
            UpdateAutoloadingTimer (true);
            AutoloadingEnabled = true;
        }

        public AdEntry Current
        {
            get {
                if (_currentIdx >= 0 && _currentIdx < _entries.Count)
                        return _entries [_currentIdx];
                return null;
            }
        }

        public int Count
        {
            get {
                return _entries.Count;
            }
        }

        public void Add (AdEntry entry)
        {
            if (entry.AdType != this.AdType)
                    throw new ArgumentException (string.Format ("An error has occurred while adding the '{0}' entry to the '{1}' entries cycle.", entry.AdType.ToString (), this.AdType.ToString ()));

            _entries.Add (entry);
        }

        public void Clear ()
        {
            // The state is read before being reset to Empty, because only a cycle that was loading
            // has an entry to detach and waiters to notify.
            AdStates state = GetAdState ();

            _context.State = AdStates.Empty;

            if (state == AdStates.Loading) {
                AdEntry entry = Current;
                if (entry != null) {
                    // Detaching from the current entry keeps its late load or show result from
                    // reaching this cleared cycle.
                    entry.Context.RemoveLoadingCallback (OnLoadingCallback);
                    entry.Context.RemoveShowingCallback (OnShowingCallback);
                }
                _context.InvokeAllCallbacks (this, new AdEventArgs (AdType, AdResultCodes.Aborted));
            }

            UpdateAutoloadingTimer (true);

            _currentIdx = 0;
            _loadingFirstIdx = 0;
            _entries.Clear ();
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

            // A Loaded cycle is trusted only while its current entry still reports Loaded;
            // otherwise it drops to Failed so the next request reloads.
            if (state == AdStates.Loaded) {
                AdEntry entry = Current;
                if (entry == null || entry.GetAdState () != AdStates.Loaded) {
                    state = AdStates.Failed;
                    _context.State = state;
                }
            }

            return state;
        }

        public void LoadAd (AdEventHandler callback = null)
        {
            // An empty list answers at once with EmptyRequest, which also keeps the entry indexing
            // below within range.
            if (Count == 0) {
                AdContext.InvokeCallback (ref callback, this, new AdEventArgs (_context.AdType, AdResultCodes.EmptyRequest, string.Format ("There are no entries in '{0}' mediation cycle", _context.AdType)));
                return;
            }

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

            // Empty, Failed or any other state starts a new round from the current entry and
            // records where it began.
            default:
                _context.State = AdStates.Loading;
                _context.AddLoadingCallback (callback);
                _loadingFirstIdx = _currentIdx;
                _entries [_currentIdx].LoadAd (OnLoadingCallback);
                break;
            }
        }

        public void ShowAd (AdEventHandler callback = null)
        {
            if (Count == 0) {
                AdContext.InvokeCallback (ref callback, this, new AdEventArgs (_context.AdType, AdResultCodes.EmptyRequest, string.Format ("There are no entries in '{0}' mediation cycle", _context.AdType)));
                return;
            }

            AdStates state = GetAdState ();
            switch (state) {
            case AdStates.Showing:
                _context.AddShowingCallback (callback);
                break;

            case AdStates.Loaded:
                _context.ShowInvoked = false;
                _context.State = AdStates.Showing;
                _context.AddShowingCallback (callback);
                _entries [_currentIdx].ShowAd (OnShowingCallback);
                break;

            // The show is deferred: OnLoadingCallback starts it once the pending load succeeds, or
            // fails it with the load.
            case AdStates.Loading:
                _context.ShowInvoked = true;
                _context.AddShowingCallback (callback);
                break;

            default:
                _context.State = AdStates.Loading;
                _context.ShowInvoked = true;
                _context.AddShowingCallback (callback);
                _loadingFirstIdx = _currentIdx;
                _entries [_currentIdx].LoadAd (OnLoadingCallback);
                break;
            }
        }
        #endregion

        #region Callbacks
        void OnLoadingCallback (object sender, AdEventArgs args)
        {
            // On success the autoload delay resets to attempt 1, load waiters are told first, and
            // a pending show starts on the same entry.
            if (args.IsSucceeded) {
                UpdateAutoloadingTimer (true);

                _context.State = AdStates.Loaded;
                _context.InvokeLoadingCallback (this, args);

                if (_context.ShowInvoked) {
                    _context.State = AdStates.Showing;
                    _context.ShowInvoked = false;
                    _entries [_currentIdx].ShowAd (OnShowingCallback);
                }
            } else {
                // Example with 3 entries and a round started at 1: entries 1, 2 and 0 are tried;
                // after 0 fails the index wraps to 1, equal to the start, so the round fails and
                // the autoload delay grows.
                MoveToNextEntry ();
                if (_currentIdx == _loadingFirstIdx) {
                    UpdateAutoloadingTimer (false);
                    _context.State = AdStates.Failed;
                    _context.InvokeAllCallbacks (this, new AdEventArgs (_context.AdType, _entries.Count > 0 ? AdResultCodes.AllNetworksFailed : AdResultCodes.EmptyRequest));
                } else
                        _entries [_currentIdx].LoadAd (OnLoadingCallback);
            }
        }

        void OnShowingCallback (object sender, AdEventArgs args)
        {
            // Advancing before reporting means the next load starts with the entry after the one
            // just shown, whatever the show's result.
            MoveToNextEntry ();
            _context.State = args.IsSucceeded ? AdStates.Empty : AdStates.Failed;
            _context.InvokeShowingCallback (this, args);
        }
        #endregion

        void MoveToNextEntry ()
        {
            if (++_currentIdx >= _entries.Count)
                    _currentIdx = 0;
        }

        #region Sheduled autoloading
        public bool AutoloadingEnabled { get; set; }

        public AdAutoloadingDelayDelegate AutoloadingDelayCalculator { get; set; }

        /// <summary>
        /// Default delays: attempt 1 waits 4 seconds, attempt 2 waits 20, attempt 3 waits 40,
        /// growing by 20 per attempt until attempt 16 reaches the 300-second cap.
        /// </summary>
        void UpdateAutoloadingTimer (bool reset = false)
        {
            if (reset)
                    _autoloadingAttempt = 1;
            else
                    _autoloadingAttempt++;

            if (AutoloadingDelayCalculator != null)
                    _autoloadingTimer = AutoloadingDelayCalculator (_autoloadingAttempt);
            else {
                _autoloadingTimer = _autoloadingAttempt == 1 ? 4 : (_autoloadingAttempt - 1) * 20;
                if (_autoloadingTimer > 300)
                        _autoloadingTimer = 300;
            }
        }

        protected internal void Update (float dt)
        {
            if (!AutoloadingEnabled || _autoloadingTimer <= 0 || _entries.Count == 0)
                    return;

            // The timer runs only while nothing is loaded, loading or showing; after a show ends,
            // the delay set by the last successful load counts down and the cycle then loads the
            // next ad without a callback.
            switch (GetAdState ()) {
            case AdStates.Loaded:
            case AdStates.Loading:
            case AdStates.Showing:
                return;
            }

            _autoloadingTimer -= dt;
            if (_autoloadingTimer <= 0)
                    LoadAd ();
        }
        #endregion
    } //AdEntriesCycle
} // ralnoBex.Ads
