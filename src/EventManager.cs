/*
 * Keeps one shared list of event contexts for buffers, data streams, devices, interfaces and
 * systems, and polls that list on a single background task. Attach methods open a fixed set of
 * event types for a source and bind each to a handler. Subscribe methods open one event type with
 * a callback the caller supplies. Unregister methods remove and stop every context of a source.
 * Changes to the list take the write lock, and the polling loop holds the read lock for each whole
 * pass. The task starts on the first registration, is cancelled when an unregistration empties the
 * list, and is restarted by the next registration.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace EvvoVik
{
    // Manages event registrations for all modules and features
    public static class EventManager
    {
        
        /// <summary>
        /// Guards _allCallbackContexts. Writers wait for a running pass to finish, so the list
        /// never changes while contexts are being drained.
        /// </summary>
        private static readonly ReaderWriterLockSlim GhostEventSourceLocker = new ReaderWriterLockSlim();
        private static List<GenTLEvent> _allCallbackContexts = new List<GenTLEvent>();
        /// <summary>
        /// Cancelled once the list becomes empty. A cancelled source cannot be reset, so
        /// StartEventsUpdateTaskIfNeeded replaces it with a new one before restarting.
        /// </summary>
        private static CancellationTokenSource _dequeueEventsContinuouslyTokenSource = new CancellationTokenSource();
        /// <summary>
        /// Milliseconds the polling loop sleeps before each pass.
        /// </summary>
        private static int _updateDelay = 100;
        private static Task _updateTask;
        /// <summary>
        /// Serializes starting and cancelling the polling task; it is separate from the
        /// reader-writer lock on the list.
        /// </summary>
        private static readonly object UpdateTaskLocker = new object();

        /// <summary>
        /// Read again before every sleep, so a new value takes effect on the next cycle without
        /// restarting the task.
        /// </summary>
        public static int UpdateDelay
        {
            get { return _updateDelay; }
            set { _updateDelay = value; }
        }

        private static List<GenTLEvent> AllCallbackContexts
        {
            get { return _allCallbackContexts; }
            set { _allCallbackContexts = value; }
        }

        /// <summary>
        /// Removes and stops every context whose source is this buffer, then lets the polling task
        /// stop if nothing is left. The loop runs backwards so RemoveAt never shifts an entry that
        /// has not been checked yet. For example, with [a, b, c] where b and c match, index 2 and
        /// then index 1 are removed and a stays.
        /// </summary>
        internal static void UnregisterBuffer(Buffer ghostEventSource)
        {
            GhostEventSourceLocker.EnterWriteLock();
            for (var i = _allCallbackContexts.Count - 1; i >= 0; i--)
            {
                var context = _allCallbackContexts[i];
                if (context.SourceBuffer != ghostEventSource)
                {
                    continue;
                }
                _allCallbackContexts.RemoveAt(i);
                context.Stop();
            }
            GhostEventSourceLocker.ExitWriteLock();
            // Called after the write lock is released. It only cancels the token and does not wait
            // for the loop to exit.
            StoptAllContextsIfEmpty();
        }

        /// <summary>
        /// Same removal pass as UnregisterBuffer, matched on SourceDevice.
        /// </summary>
        internal static void UnregisterDevice(Device ghostEventSource)
        {

            GhostEventSourceLocker.EnterWriteLock();
            for (var i = _allCallbackContexts.Count - 1; i >= 0; i--)
            {
                var context = _allCallbackContexts[i];
                if (context.SourceDevice != ghostEventSource)
                {
                    continue;
                }
                _allCallbackContexts.RemoveAt(i);
                context.Stop();
            }
            GhostEventSourceLocker.ExitWriteLock();
            StoptAllContextsIfEmpty();
        }

        /// <summary>
        /// Same removal pass as UnregisterBuffer, matched on SourceInterface.
        /// </summary>
        internal static void UnregisterInterface(Interface ghostEventSource)
        {
            GhostEventSourceLocker.EnterWriteLock();
            for (var i = _allCallbackContexts.Count - 1; i >= 0; i--)
            {
                var context = _allCallbackContexts[i];
                if (context.SourceInterface != ghostEventSource)
                {
                    continue;
                }
                _allCallbackContexts.RemoveAt(i);
                context.Stop();
            }
            GhostEventSourceLocker.ExitWriteLock();
            StoptAllContextsIfEmpty();
        }

        /// <summary>
        /// Same removal pass as UnregisterBuffer, matched on SourceStream.
        /// </summary>
        internal static void UnregisterDataStream(DataStream ghostEventSource)
        {
            GhostEventSourceLocker.EnterWriteLock();
            for (var i = _allCallbackContexts.Count - 1; i >= 0; i--)
            {
                var context = _allCallbackContexts[i];
                if (context.SourceStream != ghostEventSource)
                {
                    continue;
                }
                _allCallbackContexts.RemoveAt(i);
                context.Stop();
            }
            GhostEventSourceLocker.ExitWriteLock();
            StoptAllContextsIfEmpty();
        }

        /// <summary>
        /// Same removal pass as UnregisterBuffer, matched on SourceSystem.
        /// </summary>
        internal static void UnregisterSystem(System ghostEventSource)
        {
            GhostEventSourceLocker.EnterWriteLock();
            for (var i = _allCallbackContexts.Count - 1; i >= 0; i--)
            {
                var context = _allCallbackContexts[i];
                if (context.SourceSystem != ghostEventSource)
                {
                    continue;
                }
                _allCallbackContexts.RemoveAt(i);
                context.Stop();
            }
            GhostEventSourceLocker.ExitWriteLock();
            StoptAllContextsIfEmpty();
        }

        /// <summary>
        /// Returns the new context, or null when it could not be created or opened. The polling
        /// task is started or restarted in either case.
        /// </summary>
        internal static GenTLEvent SubscribeBuffer(Int32 eventTypeId, Buffer frameBuffer, Action<Object, Object> callBack)
        {
            GhostEventSourceLocker.EnterWriteLock();
            var context = _registerContext(frameBuffer, eventTypeId, callBack);
            GhostEventSourceLocker.ExitWriteLock();
            StartEventsUpdateTaskIfNeeded();
            return context;
        }

        /// <summary>
        /// Same as SubscribeBuffer, for a data stream.
        /// </summary>
        internal static GenTLEvent SubscribeDataStream(Int32 eventTypeId, DataStream frameBuffer, Action<Object, Object> callBack)
        {
            GhostEventSourceLocker.EnterWriteLock();
            var context = _registerContext(frameBuffer, eventTypeId, callBack);
            GhostEventSourceLocker.ExitWriteLock();
            StartEventsUpdateTaskIfNeeded();
            return context;
        }

        internal static GenTLEvent SubscribeDevice(Int32 eventTypeId, Device frameBuffer, Action<Object, Object> callBack)
        {
            GhostEventSourceLocker.EnterWriteLock();
            var context = _registerContext(frameBuffer, eventTypeId, callBack);
            GhostEventSourceLocker.ExitWriteLock();
            StartEventsUpdateTaskIfNeeded();
            return context;
        }

        internal static GenTLEvent SubscribeInterface(Int32 eventTypeId, Interface frameBuffer, Action<Object, Object> callBack)
        {
            GhostEventSourceLocker.EnterWriteLock();
            var context = _registerContext(frameBuffer, eventTypeId, callBack);
            GhostEventSourceLocker.ExitWriteLock();
            StartEventsUpdateTaskIfNeeded();
            return context;
        }

        internal static GenTLEvent SubscribeSystem(Int32 eventTypeId, System frameBuffer, Action<Object, Object> callBack)
        {
            GhostEventSourceLocker.EnterWriteLock();
            var context = _registerContext(frameBuffer, eventTypeId, callBack);
            GhostEventSourceLocker.ExitWriteLock();
            StartEventsUpdateTaskIfNeeded();
            return context;
        }

        /// <summary>
        /// Opens contexts for event types 0 and 5 with no callback. Unlike the other Attach
        /// methods, nothing is routed to _errorManager.
        /// </summary>
        internal static void AttachBuffer(Buffer ghostEventSource)
        {
            GhostEventSourceLocker.EnterWriteLock();
            _registerContext(ghostEventSource, 0, null);
            _registerContext(ghostEventSource, 5, null);
            GhostEventSourceLocker.ExitWriteLock();
            StartEventsUpdateTaskIfNeeded();
        }

        /// <summary>
        /// Type 0 goes to _errorManager under a name built from the type name and ID, and type 5
        /// goes to ExecuteCustomEvent. Both are registered under one write lock, so a polling pass
        /// sees both or neither.
        /// </summary>
        internal static void AttachDataStream(DataStream ghostEventSource)
        {
            GhostEventSourceLocker.EnterWriteLock();
            var onErrorDelegate = new Action<Object, Object>((argument, context) => {
                _errorManager(nameof(DataStream) + ghostEventSource.ID, argument, context);
            });
            _registerContext(ghostEventSource, 0, onErrorDelegate);
            var onNewBufferDelegate = new Action<Object, Object>(ghostEventSource.ExecuteCustomEvent);
            _registerContext(ghostEventSource, 5, onNewBufferDelegate);
            GhostEventSourceLocker.ExitWriteLock();
            StartEventsUpdateTaskIfNeeded();
        }

        /// <summary>
        /// Opens five contexts for types 0, 5, 3, 2 and 4, each bound to its own handler. Type 0
        /// goes to _errorManager as in the other Attach methods.
        /// </summary>
        internal static void AttachDevice(Device ghostEventSource)
        {
            GhostEventSourceLocker.EnterWriteLock();
            var onErrorDelegate = new Action<Object, Object>((argument, context) => {
                _errorManager(nameof(Device) + ghostEventSource.ID, argument, context);
            });
            _registerContext(ghostEventSource, 0, onErrorDelegate);
            var onEventDelegate = new Action<Object, Object>(ghostEventSource.DeliverLocalMessage);
            _registerContext(ghostEventSource, 5, onEventDelegate);
            var onFeatureInvalidated = new Action<Object, Object>(ghostEventSource.SetRemoteFeatureValue);
            _registerContext(ghostEventSource, 3, onFeatureInvalidated);
            var onPortDestroyed = new Action<Object, Object>(ghostEventSource.InvalidateRemoteFeature);
            _registerContext(ghostEventSource, 2, onPortDestroyed);
            var onGenICamProtocolError = new Action<Object, Object>(ghostEventSource.DeliverRemoteMessage);
            _registerContext(ghostEventSource, 4, onGenICamProtocolError);
            GhostEventSourceLocker.ExitWriteLock();
            StartEventsUpdateTaskIfNeeded();
        }

        /// <summary>
        /// Type 0 goes to _errorManager and type 5 goes to HandleEvent.
        /// </summary>
        internal static void AttachInterface(Interface ghostEventSource)
        {
            GhostEventSourceLocker.EnterWriteLock();
            var onErrorDelegate = new Action<Object, Object>((argument, context) => {
                _errorManager(nameof(Interface) + ghostEventSource.ID, argument, context);
            });
            _registerContext(ghostEventSource, 0, onErrorDelegate);
            var onEventDelegate = new Action<Object, Object>(ghostEventSource.HandleEvent);
            _registerContext(ghostEventSource, 5, onEventDelegate);
            GhostEventSourceLocker.ExitWriteLock();
            StartEventsUpdateTaskIfNeeded();
        }

        /// <summary>
        /// Type 0 goes to _errorManager and type 5 goes to OnEventReceived.
        /// </summary>
        internal static void AttachSystem(System ghostEventSource)
        {
            GhostEventSourceLocker.EnterWriteLock();
            var onErrorDelegate = new Action<Object, Object>((argument, context) => {
                _errorManager(nameof(System) + ghostEventSource.ID, argument, context);
            });
            _registerContext(ghostEventSource, 0, onErrorDelegate);
            var onEventDelegate = new Action<Object, Object>(ghostEventSource.OnEventReceived);
            _registerContext(ghostEventSource, 5, onEventDelegate);
            GhostEventSourceLocker.ExitWriteLock();
            StartEventsUpdateTaskIfNeeded();
        }

        /// <summary>
        /// Builds a GenTLEvent for whichever of the five source types the object is, and adds it to
        /// the list only when Open returns true. Any other object type, a failed Open, or an
        /// exception (which is logged) gives null and leaves the list unchanged. Callers must hold
        /// the write lock.
        /// </summary>
        private static GenTLEvent _registerContext(Object context, Int32 eventTypeId, Action<Object, Object> callBack)
        {
            GenTLEvent ctx;
            try
            {
                switch (context)
                {
                    case Buffer fd:
                        ctx = new GenTLEvent(eventTypeId, fd, callBack);
                        break;
                    case DataStream ds:
                        ctx = new GenTLEvent(eventTypeId, ds, callBack);
                        break;
                    case Device dv:
                        ctx = new GenTLEvent(eventTypeId, dv, callBack);
                        break;
                    case Interface id:
                        ctx = new GenTLEvent(eventTypeId, id, callBack);
                        break;
                    case System sys:
                        ctx = new GenTLEvent(eventTypeId, sys, callBack);
                        break;
                    default:
                        ctx = null;
                        break;
                }
                if (ctx?.Open() == true)
                {
                    _allCallbackContexts.Add(ctx);
                    return ctx;
                }
                return null;
            }
            catch (Exception ex)
            {
                Globals.LogException(ex, "");
                return null;
            }
        }

        /// <summary>
        /// Converts the argument to an int, casts it to ErrorCodeInfo, and logs it with the source
        /// name and the context text. For a device with ID 3, sourceObject is "Device3". Any
        /// conversion or formatting exception is swallowed, so it cannot reach the polling loop.
        /// </summary>
        private static void _errorManager(string sourceObject, object argument, object context)
        {
            try {
                int argumentInt = Convert.ToInt32(argument);
                string contextString = Convert.ToString(context);
                ErrorCodeInfo error = (ErrorCodeInfo)argumentInt;
                Globals.LogMessage(String.Format("GenICAm711_2 (EventManager): {0}\n{1} {2} failed in {0}(). Port is not valid anymore.", error, sourceObject, contextString));
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Creates the task on the first call, and later calls leave a running task alone. If the
        /// token was cancelled, the call waits in 10 ms steps for the old loop to exit before
        /// starting a new task with a new token. With the default delay of 100 ms, that wait can
        /// last one sleep plus one pass.
        /// </summary>
        private static void StartEventsUpdateTaskIfNeeded()
        {
            lock (UpdateTaskLocker)
            {
                if (_updateTask == null)
                {
                    _updateTask = new Task(() => _dequeEvents(_dequeueEventsContinuouslyTokenSource.Token), TaskCreationOptions.LongRunning);
                    _updateTask.Start();
                }
                else
                {
                    if (_dequeueEventsContinuouslyTokenSource.IsCancellationRequested)
                    {
                        while (_updateTask.IsCompleted == false)
                        {
                            Thread.Sleep(10);
                        }
                        // Must be assigned before the task starts, because the lambda reads this
                        // static field only when the task body runs.
                        _dequeueEventsContinuouslyTokenSource = new CancellationTokenSource();
                        _updateTask = new Task(() => _dequeEvents(_dequeueEventsContinuouslyTokenSource.Token), TaskCreationOptions.LongRunning);
                        _updateTask.Start();
                    }
                }
            }
        }

        /// <summary>
        /// Leaves _updateTask set, so the next registration sees the cancelled token and restarts
        /// polling.
        /// </summary>
        private static void StoptAllContextsIfEmpty()
        {
            lock (UpdateTaskLocker)
            {
                if (_updateTask != null)
                {
                    if (_allCallbackContexts.Count == 0)
                    {
                        _dequeueEventsContinuouslyTokenSource.Cancel();
                    }
                }
            }
        }

        /// <summary>
        /// Drains every context once per cycle by dispatching while TryReadPair succeeds.
        /// Cancellation is checked only between passes.
        /// </summary>
        private static void _dequeEvents(CancellationToken cancelToken)
        {
            while (cancelToken.IsCancellationRequested == false)
            {
                Thread.Sleep(UpdateDelay);
                // Callbacks run while this read lock is held, so they must not subscribe, attach
                // or unregister on this thread. ReaderWriterLockSlim's default policy throws when
                // a read-lock holder asks for the write lock.
                GhostEventSourceLocker.EnterReadLock();
                try
                {
                    foreach (var context in _allCallbackContexts)
                    {
                        // Contexts with ModeValue 1 are not drained.
                        if (1 == context.ModeValue)
                        {
                            continue;
                        }
                        while (context.TryReadPair())
                        {
                            context.Dispatch();
                        }
                    }
                }
                catch (Exception ex)
                {
                    // An exception ends the rest of this pass. The finally block still releases
                    // the lock, and the next cycle starts again from the first context.
                    Globals.LogMessage("exception while updating BaseEvent" + ex.Message);
                }
                finally
                {
                    GhostEventSourceLocker.ExitReadLock();
                }
            }
        }


    }

}
