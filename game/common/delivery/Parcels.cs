/*
 * Holds Parcel objects keyed by their tag, at most one per tag, and hands back an empty parcel for
 * unknown tags.
 */
using System.Collections.Generic;
using UnityEngine;
using game.common.delivery;

namespace game.common.delivery
{
    /// <summary>
    /// Parcel を複数持てるクラス
    /// </summary>
	public class Parcels
	{
        /// <summary>
        /// 空でのインスタンス生成
        /// </summary>
		public Parcels()
		{
		}

        public void add(Parcel p)
        {
            // Indexer assignment means a later parcel with the same tag replaces the earlier one
            // instead of throwing.
            parcels_[ p.tag ] = p;
        }

        public void add( Parcels parcels ) {
            // Copies references to the other collection's Parcel objects; on a tag collision the
            // incoming parcel replaces the existing one.
            foreach( KeyValuePair< string, Parcel > data in parcels.parcels_ ) {
                parcels_[ data.Key ] = data.Value;
            }
        }

        public Parcel get(string tag)
        {
            Parcel parcel;
            // A missing tag yields a fresh parcel holding null. The caller always gets a non-null
            // Parcel, and obtain with a default then returns that default.
            if( !parcels_.TryGetValue( tag, out parcel ) ) {
                parcel = Parcel.create< object >( tag, null );
            }

            return parcel;
        }

        private Dictionary< string, Parcel > parcels_ = new Dictionary< string, Parcel >();
    }
}
