/*
 * Caches Texture2D objects by string key in one shared holder, which build creates and instance
 * returns. Textures enter through add and are looked up with find or isContain. They leave through
 * remove, swap, or the substring-based bulk removals. These paths differ in whether the texture is
 * destroyed with Object.Destroy, unloaded with Resources.UnloadAsset, or only forgotten. dispose
 * destroys everything, and build calls it on any previous holder before it makes a new one.
 */
using System.Collections.Generic;
using UnityEngine;

namespace game.common
{
    /// <summary>
    /// テクスチャを管理するクラス
    /// </summary>
    public class TextureHolder
    {
        private static TextureHolder instance_;

        public TextureHolder() {}

        private Dictionary<string, Texture2D> textures_ = new Dictionary<string, Texture2D>();

        /// <summary>
        /// Returns null until build has been called.
        /// </summary>
        public static TextureHolder instance() {
            return instance_;
        }

        /// <summary>
        /// Disposing the previous holder before replacing it destroys all of its cached textures,
        /// so build acts as a full reset.
        /// </summary>
        public static void build() {
            if(instance_ != null)
                instance_.dispose();
            
            instance_ = new TextureHolder();
        }

        /// <summary>
        /// Destroys every stored texture and empties the map; the holder itself stays usable
        /// afterwards.
        /// </summary>
        public void dispose() {
            foreach(Texture2D texture in textures_.Values) {
                GameObject.Destroy(texture);
            }
            textures_.Clear();
        }

        /// <summary>
        /// 完全に破棄する
        /// </summary>
        public void unloadAsset(string key) {
            // Matching keys are collected first because removing entries while enumerating Keys
            // would throw. Contains is a substring test, so a key of "abc" matches both "abc_01"
            // and "xabc".
            List<string> removeKeys = new List<string>();
            foreach(string name in textures_.Keys) {
                if(name.Contains(key))
                    removeKeys.Add(name);
            }

            foreach(string removeKey in removeKeys) {
                // Resources.UnloadAsset frees the texture's loaded data rather than destroying the
                // object; the key is then dropped without a Destroy call.
                Resources.UnloadAsset(find(removeKey));
                remove(removeKey);
            }
        }

        /// <summary>
        /// 特定の文字列を含むテクスチャを完全に破棄します。
        /// </summary>
        /// <param name="key">破棄するテクスチャのファイル名に含まれている文字列</param>
        public void disposeFindTexture(string key) {
            List< string > removeKeys = new List< string> ();
            foreach( string name in textures_.Keys ) {
                if( name.Contains( key ) )
                    removeKeys.Add( name );
            }

            foreach( string removeKey in removeKeys ) {
                if(isContain(removeKey)) {
                    // Removal with isDispose true destroys the Texture2D as well as dropping its
                    // key.
                    instance().remove(removeKey, true);
                    remove(removeKey);
                }
            }
        }

        /// <summary>
        /// Missing keys give null instead of throwing.
        /// </summary>
        public Texture2D find(string name) {
            Texture2D texture = null;
            textures_.TryGetValue(name,out texture);
            return texture;
        }

        public bool isContain(string name) {
            return textures_.ContainsKey(name);
        }

        /// <summary>
        /// Keys by the texture's own name, so two textures with the same name cannot both be added
        /// this way.
        /// </summary>
        public void add(Texture2D texture) {
            add(texture.name, texture);
        }

        public void add(string key, Texture2D texture) {
            // Dictionary.Add throws ArgumentException for a key already present; swap is the path
            // that replaces an entry.
            textures_.Add(key, texture);
        }

        public void remove(string key) {
            remove(key, false);
        }

        /// <summary>
        /// Unknown keys are ignored, and with isDispose false the texture is only dropped from the
        /// map, not destroyed.
        /// </summary>
        public void remove(string key, bool isDispose) {
            if(isContain(key)) {
                if(isDispose) {
                    Texture2D texture = null;
                    if (textures_.TryGetValue(key, out texture))
                        GameObject.Destroy(texture);
                }

                textures_.Remove(key);
            }
        }

        public void swap(string key, Texture2D texture) {
            swap(key, texture, true);
        }

        /// <summary>
        /// key に登録されたテクスチャを newKey に付け替える
        /// </summary>
        public void replaceDictionaryKey(string key, string newKey) {
            // If key is absent nothing changes; otherwise the indexer overwrites any texture
            // already under newKey, dropping that reference without destroying it.
            Texture2D texture;
            if (textures_.TryGetValue(key, out texture)) {
                textures_.Remove(key);
                textures_[newKey] = texture;
            }
        }

        /// <summary>
        /// With isDispose false a missing key is simply inserted.
        /// </summary>
        public void swap(string key, Texture2D texture, bool isDispose) {
            if (isDispose) {
                // While disposing, the indexer throws KeyNotFoundException if key is absent.
                // Passing the texture that is already stored skips the Destroy, so it stays alive.
                Texture2D beforeTexture = textures_[key];
                if (beforeTexture != texture)
                    GameObject.Destroy(beforeTexture);
            }

            textures_[key] = texture;
        }

        /// <summary>
        /// Exchanges the textures of two existing keys. Both keys must be present or the indexer
        /// throws, and nothing is destroyed.
        /// </summary>
        public void swap(string key1, string key2) {
            Texture2D texture1 = textures_[key1];
            Texture2D texture2 = textures_[key2];
            textures_[key2] = texture1;
            textures_[key1] = texture2;
        }
    }
}
