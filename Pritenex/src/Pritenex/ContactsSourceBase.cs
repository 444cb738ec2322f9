using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;

namespace Pritenex
{
    /// <summary>
    /// Provides a base implementation of <see cref="IContactsSource"/> which
    /// handles a basic polling model.
    /// </summary>
    public abstract class ContactsSourceBase : IContactsSource, IDisposable
    {
        public const int DefaultMaxFailures = 5;
        public static readonly TimeSpan DefaultPeriod = TimeSpan.FromMinutes(10.0);
        /// <summary>
        /// A value of -1 ms is the value Timer.Change treats as "never", which disables the tick.
        /// </summary>
        public static readonly TimeSpan Infinite = TimeSpan.FromMilliseconds(-1.0);

        private const string ImageExtension = "jpg";

        private enum State
        {
            Inactive,
            Active,
            Busy
        }

        private IContactsHandler _handler;
        private object _sync;
        private State _state;
        private Timer _timer;
        private Exception _lastException;
        private int _failureCount;
        private bool _refreshed;
        /// <summary>
        /// The field is volatile because GetLatest reads it without taking _sync.
        /// </summary>
        private volatile ICollection<IContactOutput> _latest;

        /// <summary>
        /// Gets the name of this source.
        /// </summary>
        /// <value>The name.</value>
        public abstract string Name { get; }

        /// <summary>
        /// Creates a contact with the network.
        /// </summary>
        /// <param name="input">The input.</param>
        public abstract void CreateContact(IContactInput input);

        /// <summary>
        /// Performs the sync.
        /// </summary>
        protected abstract void Sync();

        /// <summary>
        /// Disables the source.
        /// </summary>
        protected abstract void Disable();

        /// <summary>
        /// Initializes a new instance of the <see cref="ContactsSourceBase"/> class.
        /// </summary>
        /// <param name="handler">The handler.</param>
        /// <param name="maxFailures">The maximum failures.</param>
        /// <param name="period">The period.</param>
        /// <exception cref="ArgumentNullException"><paramref name="handler"/> is <c>null</c>.</exception>
        protected ContactsSourceBase(IContactsHandler handler, int maxFailures, TimeSpan period)
        {
            if (handler == null) throw new ArgumentNullException("handler");
            _handler = handler;
            MaxFailures = maxFailures;
            Period = period;
            _sync = new object();
            _state = State.Inactive;
            // This constructor leaves the timer stopped until Change is called. Both periods are
            // then set to Infinite, so every tick is one-shot and the next one is scheduled only
            // after Sync returns, which keeps syncs from overlapping.
            _timer = new Timer(Timer_Callback);
            _lastException = null;
            _failureCount = 0;
            _refreshed = false;
            _latest = null;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ContactsSourceBase"/> class.
        /// </summary>
        /// <param name="handler">The handler.</param>
        /// <exception cref="ArgumentNullException"><paramref name="handler"/> is <c>null</c>.</exception>
        protected ContactsSourceBase(IContactsHandler handler)
            : this(handler, DefaultMaxFailures, DefaultPeriod) { }

        /// <summary>
        /// Only managed resources are held, so the finalizer path releases nothing.
        /// </summary>
        ~ContactsSourceBase()
        {
            Dispose(false);
        }

        /// <summary>
        /// Gets or sets the maximum number of consecutive sync failures
        /// tolerable by <see cref="Sync"/> before it is no longer attempted
        /// i.e. permanent failure and termination of the timer.
        /// </summary>
        /// <value>The maximum failures.</value>
        public int MaxFailures { get; set; }

        /// <summary>
        /// Gets or sets the period between syncing.
        /// </summary>
        /// <value>The period.</value>
        public TimeSpan Period { get; set; }

        /// <summary>
        /// Starts syncing the source.
        /// </summary>
        public void BeginSync()
        {
            lock (_sync)
            {
                if (_timer == null)
                    throw new ObjectDisposedException(GetType().Name);

                // BeginSync is ignored while a sync is running. When the source is Active, this
                // moves the pending tick forward to run at once.
                if (_state == State.Busy)
                    return;

                // A due time of zero queues the first sync on a thread-pool thread straight away.
                if (!_timer.Change(TimeSpan.Zero, Infinite))
                    throw new ApplicationException("Failed to start the timer for syncing contacts.");
                _state = State.Active;
            }
        }

        /// <summary>
        /// Ends syncing the source.
        /// </summary>
        public void EndSync()
        {
            lock (_sync)
            {
                if (_timer == null)
                    throw new ObjectDisposedException(GetType().Name);

                if (_state == State.Inactive)
                    return;

                if (!_timer.Change(Infinite, Infinite))
                    throw new ApplicationException("Failed to stop the timer for syncing contacts.");
                _state = State.Inactive;
            }
        }

        /// <summary>
        /// Causes the source to refresh itself and what it contains.
        /// </summary>
        public void Refresh()
        {
            // The flag is set before the sync is started. If a sync is already running, BeginSync
            // does nothing and the flag is only seen by a later sync.
            SetRefresh();
            BeginSync();
        }

        /// <summary>
        /// Returns the latest outputs.
        /// </summary>
        /// <returns>The latest outputs.</returns>
        public ICollection<IContactOutput> GetLatest()
        {
            return _latest;
        }

        /// <summary>
        /// Gets a value indicating whether running synchs are allowed to begin
        /// updating the underlying contacts. Background sync threads should
        /// never make changes to the contacts list without checking this
        /// property first.
        /// </summary>
        /// <value><c>true</c> if allow sync; otherwise, <c>false</c>.</value>
        protected bool AllowSync
        {
            // This is true only on the thread running Sync, between RunSync's two locked sections.
            get { lock (_sync) return (_state == State.Busy); }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is on line.
        /// </summary>
        /// <value><c>true</c> if this instance is on line; otherwise, <c>false</c>.</value>
        protected bool IsOnLine { get { return _handler.IsNetworkAvailable; } }

        /// <summary>
        /// Causes the source to set its refresh flag if it has one.
        /// </summary>
        /// <remarks>Run synchronously.</remarks>
        protected virtual void SetRefresh() { }

        /// <summary>
        /// Initializes and returns an empty output for this source.
        /// </summary>
        /// <returns>An empty contact output.</returns>
        protected IContactOutput NewContact()
        {
            return _handler.NewContact(this);
        }

        /// <summary>
        /// Creates a local image path with the specified parts.
        /// </summary>
        /// <param name="parts">The parts.</param>
        /// <returns>The path of the image in the image cache directory.</returns>
        protected string ImagePath(params string[] parts)
        {
            string dir = _handler.ImageCacheDirectory;
            // For a source named S with parts "12" and "a.b", the result is "S-12-a_b.jpg". With
            // no parts it is "S-.jpg".
            string file = Name + "-" + string.Join("-", parts);
            // Path separators are among the invalid characters, so a part cannot move the file out
            // of the cache directory.
            foreach (char s in Path.GetInvalidFileNameChars())
                file = file.Replace(s, '_');
            // Dots are replaced so that ChangeExtension cannot cut off text after a dot inside a
            // part.
            file = file.Replace('.', '_');
            string local = Path.ChangeExtension(file, ImageExtension);
            return Path.Combine(dir, local);
        }

        /// <summary>
        /// Formats a telephone number in a pretty user-friendly format.
        /// </summary>
        /// <param name="number"> The number to format. </param>
        /// <returns> The formatted telephone number. </returns>
        protected string PrettyPrintTelephoneNumber(string number)
        {
            // Null, empty or whitespace-only numbers return null without calling the handler.
            if (string.IsNullOrWhiteSpace(number))
                return null;

            return _handler.PrettyPrintTelephoneNumber(number);
        }

        /// <summary>
        /// Refreshes the (main displayed) contacts using the given collection
        /// and causes a change notification.
        /// </summary>
        /// <param name="contacts">The contacts.</param>
        protected void RefreshContacts(ICollection<IContactOutput> contacts)
        {
            lock (_sync)
            {
                // Results are accepted only while a sync is in progress. A list delivered after
                // EndSync or Dispose is dropped.
                if (_state != State.Busy) return;
                _lastException = null; // clear the last failure
                _failureCount = 0; // reset failure count
                // _refreshed is never cleared here, so the first accepted list always notifies,
                // even if it is null. After that, passing the same instance again only resets the
                // failure state.
                if (_refreshed && object.ReferenceEquals(_latest, contacts)) return;
                _refreshed = true; // this is now a new refresh
                _latest = contacts; // and the new output
            }
            // The handler is called after the lock is released, so handler code never runs while
            // _sync is held.
            _handler.ContactsChanged(this); // notify that the contacts have changed
        }

        /// <summary>
        /// Handles exceptions that are not critical to maintaining syncing.
        /// </summary>
        /// <param name="ex">The exception.</param>
        protected void HandleException(Exception ex)
        {
            var duplicate = false;
            var failures = 0;
            lock (_sync)
            {
                if (_state != State.Busy) return; // abort if shutting down
                failures = ++_failureCount; // increment failure count
                // The duplicate flag is set only when both exceptions are non-null and their
                // ToString() texts are the same, i.e. the last failure happened again. A duplicate
                // is reported without reaching the MaxFailures check below.
                if (_lastException != null && ex != null && _lastException.ToString() == ex.ToString())
                    duplicate = true; // check for duplicate failure
                _lastException = ex; // replace the older failure
            }
            if (duplicate)
                _handler.ContactsSyncFailure(this, ex, ContactException.Severity.DuplicateFailure);
            else if (failures < MaxFailures)
                _handler.ContactsSyncFailure(this, ex, ContactException.Severity.Failure);
            else
                HandlePermanentFailure(ex);
        }

        /// <summary>
        /// Handles permanent failures that cannot otherwise be dealt with.
        /// </summary>
        /// <param name="ex">The exception.</param>
        protected void HandlePermanentFailure(Exception ex)
        {
            // Here the call is a no-op outside a running sync. Disable runs before EndSync so the
            // subclass stops before the timer does.
            if (!AllowSync) return;
            Disable(); // disable the sync operations
            EndSync(); // stop the syncing timer
            _handler.ContactsSyncFailure(this, ex, ContactException.Severity.PermanentFailure);
        }

        /// <summary>
        /// Handles warning conditions that do not fit other criteria.
        /// </summary>
        /// <param name="ex">The exception.</param>
        protected void HandleWarning(Exception ex)
        {
            if (!AllowSync) return;
            _handler.ContactsSyncFailure(this, ex, ContactException.Severity.Warning);
        }

        /// <summary>
        /// Sets the latest contacts.
        /// </summary>
        /// <param name="contacts"> The contact to set. </param>
        /// <returns><c>true</c> if this is a change, <c>false</c>
        /// otherwise.</returns>
        private bool SetContacts(ICollection<IContactOutput> contacts)
        {
            lock (_sync)
            {
                var changed = !ReferenceEquals(_latest, contacts);
                _latest = contacts;
                _lastException = null; // we've succeeded
                _failureCount = 0; // clear any past failure count
                return changed;
            }
        }

        /// <summary>
        /// Runs the timer-driven sync method.
        /// </summary>
        private void RunSync()
        {
            lock (_sync)
            {
                if (_timer == null) return; // abort if shutting down
                if (_state != State.Active) return; // abort if not active
                _state = State.Busy; // set this thread to explicitly running synchronization code
            }
            try
            {
                Sync(); // this doesn't modify the contacts collection; only threadsafe methods should be used
            }
            catch (Exception ex)
            {
                // Any exception thrown by Sync counts as permanent regardless of MaxFailures.
                // EndSync leaves the state Inactive, so returning here skips rescheduling.
                HandlePermanentFailure(ex); // if there is any failure, count it as permanent instead (timer is also disabled)
                return;
            }
            lock (_sync)
            {
                // If EndSync or Dispose ran during Sync (a permanent failure calls EndSync), the
                // source stays ended and no next tick is scheduled.
                if (_state != State.Busy) return; // abort if ended or shutting down
                _state = State.Active; // release the busy lock
                /* Schedule the next sync after the period. We don't throw if
                 * the timer fails to start since the state has already been
                 * released. */
                _timer.Change(Period, Infinite);
            }
        }

        /// <summary>
        /// Called when it's time to run the timer-driven sync method.
        /// </summary>
        /// <param name="state"> The state. </param>
        private void Timer_Callback(object state)
        {
            RunSync();
        }

        /// <summary>
        /// Releases all resources used by this object.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources.
        /// </summary>
        /// <param name="disposing"> <c> true </c> to release both managed and unmanaged resources; <c> false </c> to release only unmanaged resources. </param>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // EndSync runs before the timer is disposed, because it throws
                // ObjectDisposedException once _timer is null; a second Dispose skips it.
                if (_timer != null) EndSync(); // stop any syncing
                lock (_sync)
                {
                    if (_timer != null)
                    {
                        _timer.Dispose();
                        _timer = null;
                    }
                    _state = State.Inactive;
                }
            }
        }
    }
}
