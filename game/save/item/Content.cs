/*
 * Gives list-style access to an array of dictionaries stored under one tag in a Data record.
 * Lookups find entries whose value under a given field equals a key. add and remove build a new
 * array and store it through setup, while update writes into the array returned by get.
 */
using System;
using System.Collections.Generic;

namespace game.save.item
{
    public class Content<T> where T : Data<T>, new()
    {
        private string tag_;
        private Data<T> self_;

        internal Content(Data<T> self, string tag)
        {
            self_ = self;
            tag_ = tag;
        }

        /// <summary>
        /// 書き換える
        /// </summary>
        /// <param name="data"></param>
        public void setup(Dictionary<string, System.Object>[] data)
        {
            self_.set(tag_, data);
        }

        /// <summary>
        /// アイテムを取得
        /// </summary>
        /// <returns></returns>
        public Dictionary<string, System.Object>[] get()
        {
            return (Dictionary<string, System.Object>[])self_.get(tag_);
        }

        /// <summary>
        /// アイテムを追加する
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public void add(Dictionary<string, System.Object> data)
        {
            // A missing array leaves list null and list.Length throws, so setup must have stored
            // an array first.
            Dictionary<string, System.Object>[] list = get();
            // The new array is one longer: for 3 entries, indexes 0..2 are copied and data goes to
            // index 3.
            Dictionary<string, System.Object>[] data2 = new Dictionary<string, System.Object>[list.Length + 1];
            System.Array.Copy(list, data2, list.Length);
            data2[list.Length] = data;

            setup(data2);
        }

        /// <summary>
        /// アイテムを削除する
        /// </summary>
        /// <param name="tag"></param>
        /// <param name="key"></param>
        public void remove(string tag, string key)
        {
            Dictionary<string, System.Object>[] list = get();
            // key is a string, so an entry matches only when its field holds an equal string; an
            // entry lacking the field throws KeyNotFoundException.
            int index = System.Array.FindIndex(list, i => key.Equals(i[tag]));
            Dictionary<string, System.Object>[] data2 = new Dictionary<string, System.Object>[list.Length - 1];

            // With 4 entries and index 1, entry 0 is copied, then entries 2 and 3 go to positions
            // 1 and 2 (4 - 1 - 1 = 2). If nothing matched, index is -1 and Array.Copy throws.
            System.Array.Copy(list, data2, index);
            System.Array.Copy(list, index + 1, data2, index, list.Length - index - 1);
            setup(data2);
        }

        /// <summary>
        /// アイテムからひとつ取得する
        /// </summary>
        /// <param name="tag"></param>
        /// <param name="key"></param>
        /// <returns></returns>
        public Dictionary<string, System.Object> getOne(string tag, System.Object key)
        {
            Dictionary<string, System.Object>[] list = get();
            // The key's own Equals is used, so a boxed int 5 matches a stored int 5 but not a long
            // 5; null comes back when no entry matches.
            return System.Array.Find(list, i => key.Equals(i[tag]));
        }

        /// <summary>
        /// アイテムを更新する
        /// </summary>
        /// <param name="tag"></param>
        /// <param name="key"></param>
        public void update(string tag, System.Object key, Dictionary<string, System.Object> value)
        {
            Dictionary<string, System.Object>[] list = get();
            var index = System.Array.FindIndex(list, i => key.Equals(i[tag]));
            // Writes into the array from get without calling setup; with no match, index is -1 and
            // the assignment throws.
            list[index] = value;
        }
    }
}
