/*
 * Wraps one value of any type with a string tag. create boxes the value as object, and obtain
 * casts it back, so requesting a type other than the stored one throws InvalidCastException.
 */
using UnityEngine;
using game.common.delivery;

namespace game.common.delivery
{
	public class Parcel
	{
        private Parcel(string tag, object item)
        {
            tag_ = tag;
            item_ = item;
        }

        public static Parcel create< T >(string tag, T item)
        {
            return new Parcel(tag, item);
        }

        public T obtain< T >()
        {
            return (T)item_;
        }

        public T obtain<T>(T defaultValue)
        {
            // The default applies only when the stored item is null; a stored value of another
            // type still fails the cast.
            return item_ == null ? defaultValue : (T)item_;
        }

        public string tag { get { return tag_; } }

        private readonly string tag_;
        private readonly object item_;
    }
}
