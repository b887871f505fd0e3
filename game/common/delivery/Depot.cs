/*
 * Stores Parcels collections under string names. Adding under an existing name merges into the
 * stored Parcels; otherwise a new entry is made. get returns the entry and by default removes it,
 * so a second get for the same name returns null.
 */
using System.Collections.Generic;
using UnityEngine;
using game.common.delivery;

namespace game.common.delivery
{
	public class Depot : ISingleton<Depot>
	{
        public Depot() { }

        /// <summary>
        /// 荷物を預ける
        /// </summary>
        public void add(string name, Parcel p)
        {
			// 既にある場合は、Parcels に詰める
			Parcels parcels = null;
			// A single Parcel under a new name is wrapped in a fresh Parcels; under a known name
			// it joins the stored one, replacing any parcel with the same tag.
			if( depot_.TryGetValue( name, out parcels ) )
			{
				parcels.add( p );
			}
			// 新しく作る場合は、Parcels に詰める
			else
            {
				parcels = new Parcels();
				parcels.add( p );
                depot_.Add(name, parcels);
            }
        }

		/// <summary>
		/// Parcels を預ける
		/// </summary>
		public void add( string name, Parcels p )
		{
			// 既にある場合は、Parcels に詰める
			Parcels parcels = null;
			if( depot_.TryGetValue( name, out parcels ) )
			{
				// Merging copies entries into the stored Parcels, and where a tag exists in both,
				// the parcel from p wins.
				parcels.add( p );
			}
			// 新しく作る場合は、Parcels を追加
			else
			{
				// The caller's Parcels object itself is stored, so later additions made through
				// the caller's reference appear in the depot too.
				depot_.Add( name, p );
			}
		}

        /// <summary>
        /// 荷物を取り出す
        /// </summary>
        public Parcels get(string name, bool isRemove = true)
        {
            Parcels parcel;
            // An unknown name returns null through the out parameter and removes nothing.
            if(depot_.TryGetValue(name, out parcel)) {
                if(isRemove)
                    depot_.Remove(name);
            }
            return parcel;
        }

        private Dictionary<string, Parcels> depot_ = new Dictionary<string, Parcels>();
    }
}
