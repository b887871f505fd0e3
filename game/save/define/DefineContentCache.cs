/*
 * Holds cached definition tables in the record for "res/1a". Each table has an int version under a
 * key beginning "v." and its contents as bytes under a key beginning "d." with the same suffix.
 * The private raw properties read and write those bytes, and the public ones pass them through
 * toArray, to and from on every access. Resources have a version but no stored table here.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using game.util;

namespace game.save.define
{
    public class DefineContentCache : Data<DefineContentCache>
    {
        private const string kFileName = "res/1a";
        public DefineContentCache() : base(kFileName) { }

        /// <summary>
        /// Nothing here keeps a version in step with its table; each setter writes only its own
        /// key, so callers update both.
        /// </summary>
        public int resourcesVersion
        {
            get { return get<int>("v.r"); }
            set { set("v.r", value); }
        }

        public int weaponsVersion
        {
            get { return get<int>("v.w"); }
            set { set("v.w", value); }
        }

        public int unitsVersion
        {
            get { return get<int>("v.u"); }
            set { set("v.u", value); }
        }

        public int itemsVersion
        {
            get { return get<int>("v.i"); }
            set { set("v.i", value); }
        }

        public int materialsVersion
        {
            // Materials and missions both start with m, so they use "ma" and "mi" to keep their
            // keys apart.
            get { return get<int>("v.ma"); }
            set { set("v.ma", value); }
        }

        public int summonsVersion
        {
            get { return get<int>("v.sum"); }
            set { set("v.sum", value); }
        }

        public int shrinesVersion
        {
            get { return get<int>("v.sh"); }
            set { set("v.sh", value); }
        }

        public int missionsVersion
        {
            get { return get<int>("v.mi"); }
            set { set("v.mi", value); }
        }

        /// <summary>
        /// Pairs follow the shared suffix, for example bannersVersion "v.bn" goes with the banners
        /// bytes under "d.bn".
        /// </summary>
        public int bannersVersion
        {
            get { return get<int>("v.bn"); }
            set { set("v.bn", value); }
        }

        public int shopsVersion
        {
            get { return get<int>("v.sp"); }
            set { set("v.sp", value); }
        }

        #region raw
        /// <summary>
        /// Bytes of the weapons table under "d.w"; kept private so callers go through weapons.
        /// </summary>
        private byte[] rawweapons
        {
            get { return get<byte[]>("d.w"); }
            set { set("d.w", value); }
        }
        public System.Collections.Generic.Dictionary<string, System.Object>[] weapons
        {
            // toArray runs on each read, so code that reads the table many times can keep the
            // result in a local.
            get { return toArray(rawweapons); }
            // Assigning stores the whole table under "d.w"; there is no way here to write a single
            // entry.
            set { rawweapons = from(value); }
        }

        private byte[] rawunits
        {
            get { return get<byte[]>("d.u"); }
            set { set("d.u", value); }
        }
        public System.Collections.Generic.Dictionary<string, System.Object>[] units
        {
            get { return toArray(rawunits); }
            set { rawunits = from(value); }
        }

        private byte[] rawitems
        {
            get { return get<byte[]>("d.i"); }
            set { set("d.i", value); }
        }
        public System.Collections.Generic.Dictionary<string, System.Object>[] items
        {
            get { return toArray(rawitems); }
            set { rawitems = from(value); }
        }

        private byte[] rawmaterials
        {
            get { return get<byte[]>("d.ma"); }
            set { set("d.ma", value); }
        }
        public System.Collections.Generic.Dictionary<string, System.Object>[] materials
        {
            get { return toArray(rawmaterials); }
            set { rawmaterials = from(value); }
        }

        private byte[] rawsummons
        {
            get { return get<byte[]>("d.sum"); }
            set { set("d.sum", value); }
        }
        public System.Collections.Generic.Dictionary<string, System.Object>[] summons
        {
            get { return toArray(rawsummons); }
            set { rawsummons = from(value); }
        }

        private byte[] rawshrines
        {
            get { return get<byte[]>("d.sh"); }
            set { set("d.sh", value); }
        }
        /// <summary>
        /// Shrines, missions and shops are single dictionaries rather than arrays, so they use to
        /// in place of toArray.
        /// </summary>
        public System.Collections.Generic.Dictionary<string, System.Object> shrines
        {
            get { return to(rawshrines); }
            set { rawshrines = from(value); }
        }

        private byte[] rawmissions
        {
            get { return get<byte[]>("d.mi"); }
            set { set("d.mi", value); }
        }
        public System.Collections.Generic.Dictionary<string, System.Object> missions
        {
            get { return to(rawmissions); }
            set { rawmissions = from(value); }
        }

        private byte[] rawbanners
        {
            get { return get<byte[]>("d.bn"); }
            set { set("d.bn", value); }
        }
        public System.Collections.Generic.Dictionary<string, System.Object>[] banners
        {
            get { return toArray(rawbanners); }
            set { rawbanners = from(value); }
        }

        private byte[] rawshops
        {
            get { return get<byte[]>("d.sp"); }
            set { set("d.sp", value); }
        }
        public System.Collections.Generic.Dictionary<string, System.Object> shops
        {
            get { return to(rawshops); }
            set { rawshops = from(value); }
        }
        #endregion
    }
}
