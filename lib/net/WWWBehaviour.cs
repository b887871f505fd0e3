/*
 * Runs one WWW request in a coroutine and then removes itself. The caller sets url, postBody,
 * headers and timeout, and then calls connect. The coroutine polls once per frame, raising
 * OnConnecting and adding up elapsed time until the request is done, the timeout is reached or
 * cancel is called. It then raises OnComplete or OnError, disposes the request and destroys the
 * component.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

namespace lib.net {
    public class WWWBehaviour : MonoBehaviour {
        public delegate void WWWEventHandler(WWW www);
        public event WWWEventHandler OnComplete;
        public event WWWEventHandler OnError;
        public event WWWEventHandler OnConnecting;

        /// <summary>
        /// True from the start of doConnection until after the result callback returns.
        /// </summary>
        public bool isConnection {
            get { return isConnection_; }
        }

        public string url {
            get { return url_; }
            set {
                if (!value.StartsWith("http")) {
                    url_ = "http://" + value;
                } else {
                    url_ = value;
                }
            }
        }
        string url_ = "";

        public void setHeaders(Dictionary<string, string> headers) {
            headers_ = headers;
        }
        public byte[] postBody {
            set { postBody_ = value;}
        }
        public void setTimeout(int seconds) {
            timeout_ = seconds;
        }

        bool isConnection_;

        bool startConnect_;

        byte[] postBody_;

        int timeout_ = 30;

        Dictionary<string, string> headers_;

        public void connect() {
            startConnect_ = true;

            StartCoroutine("doConnection");
        }

        public void cancel() {
            isCancel_ = true;
        }

        void Update() {
            
        }

        /// <summary>
        /// The guard stops a second run while busy or without a prior connect(); a cancel() made
        /// before connect() is cleared by the reset below.
        /// </summary>
        IEnumerator doConnection() {
            if (isConnection_) {
                yield break;
            }else if (!startConnect_) {
                yield break;
            }

            startConnect_ = false;

            isConnection_ = true;
            isCancel_ = false;
            
            WWW w;

            // With a body, content-type defaults to octet-stream; a caller header with the same
            // key replaces it.
            if (postBody_ != null) {
                // Lowercase keys matter here, because the caller's values overwrite the default
                // only on an exact key match.
                var headers = new Hashtable();
                headers.Add("content-type", "application/octet-stream");
                
                if (headers_ != null) {
                    foreach (var param in headers_) {
                        headers[param.Key] = param.Value;
                    }
                }

                w = new WWW(url_, postBody_, headers);
            } else {
                if (headers_ != null) {
                    var headers = new Hashtable();
                    foreach (var param in headers_) {
                        headers.Add(param.Key, param.Value);
                    }
                    w = new WWW(url_, (byte[])null, headers);
                } else {
                    w = new WWW(url_);
                }
            }

            elapsed_ = 0;
            // A timeout of zero or less means no limit. With a timeout of 30 at 60 fps the loop
            // ends after about 1800 frames; elapsed follows Time.timeScale because it adds
            // Time.deltaTime.
            while(!w.isDone && (timeout_ <= 0 || elapsed_ < timeout_) && !isCancel_) {
                yield return new WaitForEndOfFrame();

                if (OnConnecting != null) {
                    OnConnecting(w);
                }

                elapsed_ += Time.deltaTime;
                
            }

            // Gives listeners a call that carries the finished request.
            if (w.isDone && OnConnecting != null) {
                OnConnecting(w);
            }

            // An unfinished request means timeout or cancel, and both count as the error
            // "timeout". A request that finishes only after elapsed has reached the timeout also
            // goes to OnError.
            string error = w.isDone ? w.error : "timeout";
            if ((timeout_ <= 0 || elapsed_ < timeout_) && string.IsNullOrEmpty(error)) {
                if (OnComplete != null) {
                    // Exceptions are logged so that isConnection_ is still reset and release still
                    // runs.
                    try {
                        OnComplete(w);
                    }catch(Exception e) {
                        Debug.LogError(e);
                    }
                }
            } else {
                if (OnError != null) {
                    try {
                        OnError(w);
                    }catch(Exception e) {
                        Debug.LogError(e);
                    }
                }
            }

            isConnection_ = false;

            if (w.isDone) {
                w.Dispose();
            }else {
                // タイムアウト、キャンセル時の強制停止は、そのままだとクラッシュする

                if (Application.platform != RuntimePlatform.IPhonePlayer) {
                    w.Dispose();
                }
            }
            release();
        }

        float elapsed_;
        bool isCancel_;

        /// <summary>
        /// Destroys only this component, so the GameObject it is attached to and any other
        /// components on it stay in place.
        /// </summary>
        public void release() {
            if(gameObject != null) {
                GameObject.Destroy(this);
            }
        }
    }
}
