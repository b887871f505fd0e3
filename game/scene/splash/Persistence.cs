/*
 * Keeps one object per GameObject name alive across scene loads. The first Awake under a name
 * registers that object and marks it DontDestroyOnLoad; a later object with the same name destroys
 * its own GameObject.
 */
using UnityEngine;
using System.Collections.Generic;

namespace game.scene.splash
{
    public class Persistence : MonoBehaviour
    {
        static Dictionary<string, Persistence> instances_ = new Dictionary<string, Persistence>();
        void Awake()
        {
            Persistence instance;
            if (instances_.TryGetValue(name, out instance))
            {
                Destroy(gameObject);
            }
            else
            {
                instances_.Add(name, this);
                DontDestroyOnLoad(gameObject);
            }
        }
    }
}
