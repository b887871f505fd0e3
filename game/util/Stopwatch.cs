/*
 * Times a scope: the constructor records the real time since startup, and Dispose logs the whole
 * elapsed milliseconds under the tag when they exceed filter_. For example, 234.5 ms floors to 234
 * and is not logged with a filter of 250.
 */
using System;
using UnityEngine;

namespace game.util
{
    public sealed class Stopwatch : IDisposable
    {

        private string tag_;
        private float start_;
        private float filter_;

        public Stopwatch(string tag, float filter = 0)
        {
            tag_ = tag;
            start_ = Time.realtimeSinceStartup;
            filter_ = filter;
        }

        public void Dispose()
        {
            var elapsed = Mathf.Floor((Time.realtimeSinceStartup - start_) * 1000.0f);
            if (elapsed > filter_)
            {
                Debug.Log("elapsed[" + tag_ + "]:" + elapsed + " ms");
            }
        }

        public void Dispose(bool isManaged)
        {
            Dispose();
        }
    }
}
