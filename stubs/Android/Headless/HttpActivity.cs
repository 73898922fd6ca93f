// Stand-in for the Android host: counts the app's HTTP requests in flight, so "idle" waits for the server's answers.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

namespace Android.Headless
{
    /// <summary>
    /// Listens to the HTTP stack's own diagnostic events (HttpClient, and WebClient which runs on it):
    /// a request counts from its start until its answer or failure.
    /// </summary>
    public static class HttpActivity
    {
        static int inFlight;
        static int started;

        public static int InFlight
        {
            get { return Math.Max(0, Volatile.Read(ref inFlight)); }
        }

        internal static void Start()
        {
            if (Interlocked.Exchange(ref started, 1) == 1)
            {
                return;
            }
            DiagnosticListener.AllListeners.Subscribe(new ListenerObserver());
        }

        sealed class ListenerObserver : IObserver<DiagnosticListener>
        {
            public void OnNext(DiagnosticListener listener)
            {
                if (listener.Name == "HttpHandlerDiagnosticListener")
                {
                    listener.Subscribe(new EventObserver(), name =>
                        name == "System.Net.Http.Request" || name == "System.Net.Http.Response");
                }
            }

            public void OnError(Exception error)
            {
            }

            public void OnCompleted()
            {
            }
        }

        sealed class EventObserver : IObserver<KeyValuePair<string, object>>
        {
            public void OnNext(KeyValuePair<string, object> value)
            {
                if (value.Key == "System.Net.Http.Request")
                {
                    Interlocked.Increment(ref inFlight);
                }
                else if (value.Key == "System.Net.Http.Response")
                {
                    Interlocked.Decrement(ref inFlight);
                }
            }

            public void OnError(Exception error)
            {
            }

            public void OnCompleted()
            {
            }
        }
    }
}
