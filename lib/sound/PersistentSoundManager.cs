/*
 * A SoundManager that stores itself in persistent_ and keeps its GameObject across scene loads; a
 * second instance logs an error but still replaces the stored reference.
 */
using UnityEngine;

namespace lib.sound
{
    public class PersistentSoundManager : SoundManager
    {

        // タイトル、ログイン、Mypageで使用可能にするため

        override public void Awake()
        {
            base.Awake();

            if (persistent_ != null)
            {
                Debug.LogError("PersistentSoundManagerが複数存在しています");
            }

            persistent_ = this;

            DontDestroyOnLoad(gameObject);

        }

        }
}
