/*
 * Serializes ad shows: entries wait in a bounded first-in first-out queue, and each is shown only
 * after the one before it reports its result and leaves the head.
 */
using System.Collections;
using System.Collections.Generic;

namespace ralnoBex.Ads
{
    public class AdQueue
    {
        Queue<AdQueueItem> _queue = new Queue<AdQueueItem> ();
        /// <summary>
        /// Counts the item being shown: with the default 4, one showing plus three waiting fill it,
        /// and a fifth Show gets Overflow.
        /// </summary>
        int _maxDepth = 4;
        public int MaxDepth
        {
            get {
                return _maxDepth;
            }
            set {
                _maxDepth = value;
                if (_maxDepth < 1)
                        _maxDepth = 1;
            }
        }

        public void Show (IAdEntry entry, AdEventHandler callback)
        {
            // A null entry is dropped without calling the callback.
            if (entry == null)
                    return;

            if (_queue.Count >= _maxDepth) {
                if (callback != null)
                        callback (this, new AdEventArgs (entry.AdType, AdResultCodes.Overflow, "AdQueue has not space to add another one entry"));
                return;
            }

            AdQueueItem item = new AdQueueItem ();
            item.Entry = entry;
            item.Callback = callback;

            _queue.Enqueue (item);

            // Only a Show into an empty queue starts showing; later ones wait for ShowNext.
            if (_queue.Count == 1)
                    ShowNext ();
        }

        void ShowNext ()
        {
            if (_queue.Count == 0)
                    return;

            // The item stays at the head while it is shown, so Count counts it too, and leaves the
            // queue only once its show has ended.
            AdQueueItem item = _queue.Peek ();
            item.Entry.ShowAd ((object sender, AdEventArgs args) => {
                // The caller hears the result before the dequeue, so a Show made from inside that
                // callback still sees this item counted and waits behind it.
                if (item.Callback != null)
                    item.Callback(sender, args);
                _queue.Dequeue ();
                ShowNext();
                return;
            });
        }

        class AdQueueItem
        {
            public IAdEntry Entry;
            public AdEventHandler Callback;
        }
    }
}
