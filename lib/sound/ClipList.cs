/*
 * A ScriptableObject asset that holds a serialized list of AudioClips, with a count, read-only
 * indexed access that throws when out of range, and a list enumerator so that foreach works
 * directly.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

namespace lib.sound
{
    [Serializable]
    public class ClipList : ScriptableObject
    {

        [SerializeField]
        public List<AudioClip> clips_;

        public int count
        {
            get
            {
                return clips_.Count;
            }
        }

        public AudioClip this[int no]
        {
            get
            {
                return clips_[no];
            }
        }

        public List<AudioClip>.Enumerator GetEnumerator()
        {
            return clips_.GetEnumerator();
        }
    }
}
