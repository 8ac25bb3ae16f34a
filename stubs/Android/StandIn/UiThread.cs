// Stand-in host hooks (not Android API): the single UI thread with its queue, standing in for Android's main Looper.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

namespace AndroidStandIn
{
    /// <summary>
    /// The UI thread: one thread draining a queue of posted work, installed as that thread's
    /// SynchronizationContext so the app's await continuations come back to it.
    /// Counts pending async-void operations and HTTP requests in flight, for Host.Settle.
    /// </summary>
    internal sealed class UiThread : SynchronizationContext
    {
        static readonly object gate = new object();
        static UiThread current;

        readonly Queue<(SendOrPostCallback callback, object state)> queue = new Queue<(SendOrPostCallback, object)>();
        readonly Thread thread;
        int busy;
        int pendingOperations;
        int traversalRequested;

        UiThread()
        {
            thread = new Thread(Loop) { IsBackground = true, Name = "UI thread" };
            thread.Start();
            HttpWatch.Start();
        }

        public static UiThread Current
        {
            get
            {
                lock (gate)
                    return current ??= new UiThread();
            }
        }

        public static bool IsUiThread => current != null && Thread.CurrentThread == current.thread;

        /// <summary>The last exception that escaped a posted action (the app would have crashed).</summary>
        public System.Exception Crash { get; set; }

        public int PendingOperations => Volatile.Read(ref pendingOperations);

        public override void Post(SendOrPostCallback d, object state)
        {
            lock (queue)
            {
                queue.Enqueue((d, state));
                Monitor.PulseAll(queue);
            }
        }

        public override void Send(SendOrPostCallback d, object state)
        {
            if (Thread.CurrentThread == thread)
            {
                d(state);
                return;
            }
            System.Exception error = null;
            using (var done = new ManualResetEventSlim())
            {
                Post(_ =>
                {
                    try { d(state); }
                    catch (System.Exception e) { error = e; }
                    finally { done.Set(); }
                }, null);
                done.Wait();
            }
            if (error != null)
                throw new AggregateException(error);
        }

        public override SynchronizationContext CreateCopy() => this;

        public override void OperationStarted() => Interlocked.Increment(ref pendingOperations);

        public override void OperationCompleted() => Interlocked.Decrement(ref pendingOperations);

        public void Post(Action action) => Post(_ => action(), null);

        /// <summary>Asks for a layout pass, run when the queue is next empty (as Android lays out on the next frame).</summary>
        public static void RequestTraversal()
        {
            var ui = current;
            if (ui == null)
                return;
            lock (ui.queue)
            {
                ui.traversalRequested = 1;
                Monitor.PulseAll(ui.queue);
            }
        }

        /// <summary>On the UI thread: runs a due layout pass now (what the user sees is laid out).</summary>
        public void LayoutIfRequested()
        {
            lock (queue)
            {
                if (traversalRequested == 0)
                    return;
                traversalRequested = 0;
            }
            Host.Traverse();
        }

        /// <summary>True when nothing is queued or running, no layout pass is due, and no async-void method or HTTP request is pending.</summary>
        public bool Idle
        {
            get
            {
                lock (queue)
                    return queue.Count == 0 && busy == 0 && traversalRequested == 0 && PendingOperations <= 0 && HttpWatch.InFlight <= 0;
            }
        }

        void Loop()
        {
            SetSynchronizationContext(this);
            while (true)
            {
                (SendOrPostCallback callback, object state) item;
                lock (queue)
                {
                    while (queue.Count == 0 && traversalRequested == 0)
                        Monitor.Wait(queue);
                    if (queue.Count > 0)
                        item = queue.Dequeue();
                    else
                    {
                        traversalRequested = 0;
                        item = (_ => Host.Traverse(), null);
                    }
                    busy = 1;
                }
                try
                {
                    item.callback(item.state);
                }
                catch (System.Exception e)
                {
                    Crash = e;
                    Console.Error.WriteLine("[stand-in] uncaught on the UI thread: " + e);
                }
                finally
                {
                    lock (queue)
                        busy = 0;
                }
            }
        }
    }

    /// <summary>Counts HttpClient requests in flight through the "HttpHandlerDiagnosticListener" events.</summary>
    internal sealed class HttpWatch : IObserver<DiagnosticListener>, IObserver<KeyValuePair<string, object>>
    {
        static int inFlight;
        static int started;

        public static int InFlight => Volatile.Read(ref inFlight);

        public static void Start()
        {
            if (Interlocked.Exchange(ref started, 1) == 0)
                DiagnosticListener.AllListeners.Subscribe(new HttpWatch());
        }

        public void OnNext(DiagnosticListener listener)
        {
            if (listener.Name == "HttpHandlerDiagnosticListener")
                listener.Subscribe(this);
        }

        public void OnNext(KeyValuePair<string, object> e)
        {
            if (e.Key == "System.Net.Http.HttpRequestOut.Start")
                Interlocked.Increment(ref inFlight);
            else if (e.Key == "System.Net.Http.HttpRequestOut.Stop")
                Interlocked.Decrement(ref inFlight);
        }

        public void OnCompleted()
        {
        }

        public void OnError(System.Exception error)
        {
        }
    }
}
