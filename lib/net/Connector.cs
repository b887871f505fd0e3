/*
 * Queues HTTP requests on two independent streams and runs at most one request per stream at a
 * time, through a single Connector component that lives across scene loads. require checks a
 * request and appends it to its stream's list, and starts it at once only when that stream is not
 * already busy. connect builds a fresh WWWBehaviour for the request, and that component reports
 * back through onComplete or onError. Those methods call the user callback, drop the list head and
 * let next start the following entry. The head of each list is therefore the request in flight.
 */
using System;
using System.Collections.Generic;

using UnityEngine;


namespace lib.net {
    public class Connector : MonoBehaviour {
        /// <summary>
        /// Fields are read when connect runs, not when require is called, so changing a queued
        /// request before its turn changes what is sent.
        /// </summary>
        public class ConnectionRequireData {
            public WWWBehaviour.WWWEventHandler onComplete {
                get { return onComplete_; }
                set { onComplete_ = value; }
            }
            public WWWBehaviour.WWWEventHandler onError {
                get { return onError_; }
                set { onError_ = value; }
            }
            public WWWBehaviour.WWWEventHandler onConnecting {
                get { return onConnecting_; }
                set { onConnecting_ = value; }
            }
            public byte[] body {
                get { return body_; }
                set { body_ = value; }
            }
            public string url {
                get { return url_; }
                set { url_ = value; }
            }
            public Dictionary<string, string> headers {
                // Created on first read, so connect always passes a non-null dictionary to
                // setHeaders.
                get { if (headers_ == null) { headers_ = new Dictionary<string, string>(); } return headers_; }
            }
            public int timeout {
                get { return timeout_; }
                set { timeout_ = value; }
            }
            public Stream useStream {
                get { return useStream_; }
                set { useStream_ = value; }
            }
            

            private Dictionary<string, string> headers_;

            private WWWBehaviour.WWWEventHandler onComplete_;
            private WWWBehaviour.WWWEventHandler onError_;
            private WWWBehaviour.WWWEventHandler onConnecting_;

            private byte[] body_;
            private string url_;
            private int timeout_;
            private Stream useStream_;

            /// <summary>
            /// Defaults to a 30-second timeout, which WWWBehaviour measures in Time.deltaTime
            /// seconds, and to the main stream.
            /// </summary>
            public ConnectionRequireData() {
                timeout = 30;
                useStream = kMainStream;
            }
        }

        /// <summary>
        /// no indexes both queue_ and www_, which each have two slots, so only kMainStream (0) and
        /// kSubStream (1) are valid; the constructor is internal.
        /// </summary>
        public struct Stream { 
            internal Stream(int n) { no = n; }
            internal readonly int no;
        }

        public static readonly Stream kMainStream = new Stream(0);
        public static readonly Stream kSubStream = new Stream(1);


        /// <summary>
        /// One FIFO list per stream, built in Awake.
        /// </summary>
        List<LinkedList<ConnectionRequireData>> queue_;
        /// <summary>
        /// The most recent WWWBehaviour per stream; it can refer to a component that has already
        /// released itself, whose isConnection is then false.
        /// </summary>
        List<WWWBehaviour> www_ = new List<WWWBehaviour>(new WWWBehaviour[2]);

        string baseUrl_;

        static Connector instance_;

        /// <summary>
        /// AddComponent runs Awake, which assigns instance_, so the assignment below repeats it.
        /// </summary>
        public static void create(){
            if (instance_ == null){
                GameObject go = new GameObject("Connector");
                GameObject.DontDestroyOnLoad(go);

                instance_ = go.AddComponent<Connector>();
            }
        }

        /// <summary>
        /// Falls back to a scene search before creating a new object, and logs a warning when it
        /// has to create one.
        /// </summary>
        public static Connector instance(){
            if (instance_ == null){
                instance_ = FindObjectOfType(typeof(Connector)) as Connector;

                if (instance_ == null){
                    Debug.LogWarning("Connector is null.");

                    create();
                }
            }
            return instance_;
        }
        public void Awake() {
            instance_ = this;

            queue_ = new List<LinkedList<ConnectionRequireData>>(2);
            for(int i = 0; i < queue_.Capacity; ++i){
                queue_.Add(new LinkedList<ConnectionRequireData>());
            }
            www_ = new List<WWWBehaviour>(new WWWBehaviour[2]);
        }
        /// <summary>
        /// Queues are built in Awake, so require() works before Start has run.
        /// </summary>
        void Start(){
            instance_ = this;

        }
        /// <summary>
        /// Clearing the reference makes the next instance() call search again or create a new
        /// Connector.
        /// </summary>
        void OnDestroy() {
            instance_ = null;
        }

        public void setBaseUrl(string url) {
            baseUrl_ = url;
        }

        /// <summary>
        /// Invalid requests throw before they are enqueued, so the queue only ever holds requests
        /// with both callbacks and a URL.
        /// </summary>
        public void require(ConnectionRequireData data) {
            if (data.onError == null || data.onComplete == null) {
                throw new NullReferenceException("コールバックがNULL");
            }
            if (string.IsNullOrEmpty(data.url)) {
                throw new NullReferenceException("URLがNULL");
            }


            // A request made inside another request's callback lands here while isConnection is
            // still true, so it is only queued, and the finally block in onComplete or onError
            // starts it.
            int no = data.useStream.no;
            queue_[no].AddLast(data);

            if (www_[no] != null && www_[no].isConnection) {
                // 通信中のため、ここでは通信を開始しない
                return;
            }

            connect(data);
        }

        /// <summary>
        /// A cancelled request finishes through OnError, which advances the queue, so requests
        /// still waiting on that stream will start afterwards.
        /// </summary>
        public void cancel() {
            for(int i = 0; i < www_.Count; ++i) {
                if (www_[i] != null) {
                    www_[i].cancel();                    
                }
            }
        }

        public void cancel(Stream stream) {
            int no = stream.no;
            if (www_[no] != null) {
                www_[no].cancel();
            }
        }

        /// <summary>
        /// Starts the new head without removing it; it stays at the head until its own callback
        /// finishes.
        /// </summary>
        void next(int no) {
            if (queue_[no].Count > 0) {
                var next = queue_[no].First.Value;
                connect(next);
            }
        }

        void connect(ConnectionRequireData data) {
            var w = gameObject.AddComponent<WWWBehaviour>();

            if (data.url.StartsWith("http")) {
                w.url = data.url;
            } else {
                w.url = baseUrl_ + data.url;
            }
            w.postBody = data.body;
            w.setHeaders(data.headers);

            w.OnComplete += delegate(WWW www) {
                onComplete(data, www);
            };
            w.OnError += delegate(WWW www){
                onError(data, www);
            };
            if (data.onConnecting != null) {
                w.OnConnecting += data.onConnecting;
            }

            w.setTimeout(data.timeout);

            // Recorded before connect() so that require and cancel see this component as the
            // stream's current request.
            www_[data.useStream.no] = w;

            w.connect();
        }

        /// <summary>
        /// The head is removed after the user callback even if it throws, since removal runs in a
        /// finally block.
        /// </summary>
        void onComplete(ConnectionRequireData data, WWW www) {
            
            try {
                if (data.onComplete != null) {
                    data.onComplete(www);
                }
            } finally {
                int no = data.useStream.no;
                queue_[no].RemoveFirst();
                next(no);
            }

        }
        /// <summary>
        /// Mirrors onComplete, so a failed or cancelled request also removes the head and starts
        /// the next one.
        /// </summary>
        void onError(ConnectionRequireData data, WWW www) {
            
            try {
                if (data.onError != null) {
                    data.onError(www);
                }
            } finally {
                int no = data.useStream.no;
                queue_[no].RemoveFirst();
                next(no);
            }

        }

    }
}
