/*
 * Base component for one ad network adapter. A subclass supplies its name, one AdContext per
 * supported type, and the calls that start a load or show in the network's own API, and it reports
 * outcomes back through SetLoadingResult and SetShowingResult. LoadAd and ShowAd drive each
 * context's state, hold callbacks while work is in flight and turn a show requested during loading
 * into a real show once the load succeeds. Update fails loads that run longer than their context's
 * timeout.
 */
using System;
using UnityEngine;

namespace ralnoBex.Ads
{
    public abstract class AdNetwork : MonoBehaviour
    {
        public abstract string AdNetworkName { get; }

        AdTypes _supportedAdTypes;

        AdContext[] _adContexts = null;
        /// <summary>
        /// Created on first use and cached; a subclass that returns null makes every access throw.
        /// </summary>
        protected AdContext[] AdContexts
        {
            get {
                if (_adContexts == null) {
                    _adContexts = CreateAdContexts ();
                    if (_adContexts == null)
                            throw new NullReferenceException ("You should create one or more AdContext-objects in CreateAdContexts method");
                }

                return _adContexts;
            }
        }

        protected abstract void LoadAdFromNetwork (AdTypes type);
        protected abstract void ShowAdFromNetwork (AdTypes type);

        protected abstract AdContext[] CreateAdContexts ();

        bool _isInited;
        /// <summary>
        /// Must be set true by the subclass; until then LoadAd and ShowAd reply InvalidState at
        /// once.
        /// </summary>
        public bool IsInited
        {
            get {
                return _isInited;
            }

            protected set {
                _isInited = value;
            }
        }

        #region Network's API support
        /// <summary>
        /// Lazy singleton helper for subclasses: uses the given field, then an instance found in
        /// the scene, and only then creates a GameObject named after the network.
        /// </summary>
        protected static T GetInstance<T> (ref T instance) where T: AdNetwork
        {
            if (instance == null) {
                instance = FindObjectOfType<T> ();
                if (instance == null) {
                    GameObject go = new GameObject ();
                    instance = go.AddComponent<T> ();
                    go.name = instance.AdNetworkName;
                }
            }

            return instance;
        }
        #endregion

        #region General Ads API
        public virtual AdTypes SupportedAdTypes
        {
            get {
                // Built by OR-ing every context's type and kept in the field; it is computed again
                // on each read while it still equals None.
                if (_supportedAdTypes == AdTypes.None) {
                    AdContext[] contexts = AdContexts;
                    for (int i = 0; i < contexts.Length; ++i) {
                        _supportedAdTypes |= contexts [i].AdType;
                    }
                }

                return _supportedAdTypes;
            }
        }

        public virtual bool IsSupportAdType (AdTypes type)
        {
            // Every flag of type must be supported: with interstitial-only support, a request for
            // interstitial combined with rewarded video is false.
            return (SupportedAdTypes & type) == type;
        }

        protected virtual AdContext GetAdContext (AdTypes type)
        {
            AdContext[] contexts = AdContexts;
            for (int i = 0; i < contexts.Length; ++i)
                    if (contexts [i].AdType == type)
                            return contexts [i];
            return null;
        }

        public AdStates GetAdState (AdTypes type)
        {
            AdContext context = GetAdContext (type);
            if (context != null)
                    return context.State;
            else
                    return AdStates.NotSupported;
        }

        public void LoadAd (AdTypes type, AdEventHandler callback = null)
        {
            if (!IsInited) {
                AdContext.InvokeCallback (ref callback, this, new AdEventArgs (type, AdResultCodes.InvalidState, "Network is not inited"));
                return;
            }

            // A type without a context stays NotSupported, which also guarantees context is
            // non-null in the other branches.
            AdStates state = AdStates.NotSupported;

            AdContext context = GetAdContext (type);
            if (context != null)
                    state = context.State;

            switch (state) {
            case AdStates.NotSupported:
                AdContext.InvokeCallback (ref callback, this, new AdEventArgs (type, AdResultCodes.NotSupported));
                break;

            case AdStates.Showing:
                AdContext.InvokeCallback (ref callback, this, new AdEventArgs (type, AdResultCodes.InvalidState, string.Format ("The ad of type '{0}' from '{1}' is being shown right now", type, AdNetworkName)));
                break;

            case AdStates.Loaded:
                AdContext.InvokeCallback (ref callback, this, new AdEventArgs (type, AdResultCodes.Ok));
                break;

            case AdStates.Loading:
                context.AddLoadingCallback (callback);
                break;

            // Empty, Failed or any other state starts a real network load, which ends through
            // SetLoadingResult or the Update timeout.
            default:
                context.State = AdStates.Loading;
                context.AddLoadingCallback (callback);
                LoadAdFromNetwork (type);
                break;
            }
        }

        public void ShowAd (AdTypes type, AdEventHandler callback = null)
        {
            if (!IsInited) {
                AdContext.InvokeCallback (ref callback, this, new AdEventArgs (type, AdResultCodes.InvalidState, "Network is not inited"));
                return;
            }

            AdStates state = AdStates.NotSupported;

            AdContext context = GetAdContext (type);
            if (context != null)
                    state = context.State;

            switch (state) {
            case AdStates.NotSupported:
                AdContext.InvokeCallback (ref callback, this, new AdEventArgs (type, AdResultCodes.NotSupported));
                break;

            case AdStates.Showing:
                context.AddShowingCallback (callback);
                break;

            case AdStates.Loaded:
                context.ShowInvoked = false;
                context.State = AdStates.Showing;
                context.AddShowingCallback (callback);
                ShowAdFromNetwork (type);
                break;

            // The show is deferred; SetLoadingResult starts it when the load succeeds.
            case AdStates.Loading:
                context.ShowInvoked = true;
                context.AddShowingCallback (callback);
                break;

            // Load then show: the load and show callbacks both wait on this one load.
            default:
                context.State = AdStates.Loading;
                context.ShowInvoked = true;
                context.AddShowingCallback (callback);
                LoadAdFromNetwork (type);
                break;
            }
        }

        protected void SetLoadingResult (AdEventArgs args)
        {
            AdContext context = GetAdContext (args.AdType);
            if (context == null) {
                Debug.LogErrorFormat ("An error has occurred while getting an AdContext for the AdType '{0}'. It was not found.", args.AdType);
                return;
            }

            // A load result arriving during a show is dropped so it cannot overwrite the Showing
            // state.
            if (context.State == AdStates.Showing)
                    return; // We wiil ignore this event.

            context.State = args.IsSucceeded ? AdStates.Loaded : AdStates.Failed;
            // Load waiters are told before any pending show starts, so they observe Loaded.
            context.InvokeLoadingCallback (this, args);

            if (!context.ShowInvoked)
                    return;

            context.ShowInvoked = false;

            // A failed load also fails the pending show, passing the same args to the show
            // callbacks.
            if (context.State == AdStates.Loaded) {
                context.State = AdStates.Showing;
                ShowAdFromNetwork (args.AdType);
            } else
                    context.InvokeShowingCallback (this, args);
        }

        protected void SetShowingResult (AdEventArgs args)
        {
            AdContext context = GetAdContext (args.AdType);
            if (context == null) {
                Debug.LogErrorFormat ("An error has occurred while getting an AdContext for the AdType '{0}'. It was not found.", args.AdType);
                return;
            }

            // Results that arrive outside Showing, such as a repeated report, are ignored.
            if (context.State != AdStates.Showing)
                    return; // We wiil ignore this event.

            // The shown ad is used up: Empty on success, Failed otherwise, and either lets the
            // next LoadAd start a fresh load.
            context.State = args.IsSucceeded ? AdStates.Empty : AdStates.Failed;
            context.InvokeShowingCallback (this, args);
        }
        #endregion

        /// <summary>
        /// Times out contexts stuck in Loading; a timed out context is Failed, so the next LoadAd
        /// asks the network again.
        /// </summary>
        protected virtual void Update ()
        {
            AdContext[] contexts = AdContexts;
            for (int i = 0; i < contexts.Length; ++i) {
                var context = contexts [i];
                // Each context's own timeout applies, 20 seconds unless its constructor got
                // another value; setting Failed also restarts its clock.
                if (context.CheckForLoadingTimeout (Time.deltaTime)) {
                    context.State = AdStates.Failed;
                    // Timeout reaches load waiters and, when a show was pending, show waiters too;
                    // a late SetLoadingResult for this load is still accepted, since the state is
                    // no longer Showing.
                    context.InvokeAllCallbacks (this, new AdEventArgs (context.AdType, AdResultCodes.Timeout));
                }
            }
        }
    } // AdNetwork
} // ralnoBex.Ads
