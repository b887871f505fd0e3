/*
 * Static helpers for a Unity client: sprite lookup and visibility, setting one or two
 * local-position axes, unit and bit conversions, recursive layer assignment, remaining-time text,
 * and pushing the selected party's leader, members and summon into a Cache. The transform setters
 * copy localPosition, change fields on the copy and assign it back, because Vector3 is a value
 * type and editing the copy alone would not move the object. setupCache reads all party data from
 * PlayerParam.instance() and uses its three flags to pick which Cache setters to call.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using game;
using game.character;
using game.data;
using lib.sprite;
using Range = game.Range;
using Sprite = lib.sprite.Sprite;
using game.net.api;
using game.net;

namespace game.util
{
    public static class Utility
    {
        /// <summary>
        /// Linear search that returns the first sprite with a matching name, or null when none
        /// matches.
        /// </summary>
        public static Sprite find(IEnumerable<Sprite> list, string name)
        {
            foreach (var sp in list)
            {
                if (sp.name == name)
                {
                    return sp;
                }
            }
            return null;
        }

        public static void show(Sprite s)
        {
            s.show();
            s.update();
        }

        public static void hide(Sprite s)
        {
            s.hide();
            s.update();
        }

        public static void setTransformX(GameObject o, float value)
        {
            var v = o.transform.localPosition;
            v.x = value;
            o.transform.localPosition = v;
        }

        public static void setTransformX(Component o, float value)
        {
            var v = o.transform.localPosition;
            v.x = value;
            o.transform.localPosition = v;
        }

        public static void setTransformY(GameObject o, float value)
        {
            var v = o.transform.localPosition;
            v.y = value;
            o.transform.localPosition = v;
        }

        public static void setTransformY(Component o, float value)
        {
            var v = o.transform.localPosition;
            v.y = value;
            o.transform.localPosition = v;
        }

        public static void setTransformZ(GameObject o, float value)
        {
            var v = o.transform.localPosition;
            v.z = value;
            o.transform.localPosition = v;
        }

        public static void setTransformZ(Component o, float value)
        {
            var v = o.transform.localPosition;
            v.z = value;
            o.transform.localPosition = v;
        }

        public static void setTransformXY(GameObject o, float x, float y)
        {
            var v = o.transform.localPosition;
            v.x = x;
            v.y = y;
            o.transform.localPosition = v;
        }

        public static void setTransformXY(Component o, float x, float y)
        {
            var v = o.transform.localPosition;
            v.x = x;
            v.y = y;
            o.transform.localPosition = v;
        }

        /// <summary>
        /// cmを現在の解像度のピクセルに変換する
        /// </summary>
        /// <param name="centi">centi.</param>
        public static float centiToPixel(float centi)
        {
            // The result is in a 640-unit-wide virtual screen, and a reported dpi of 0 falls back
            // to 72. With width 1280 and dpi 0, 72/2.54 gives about 28.35 pixels per cm; times
            // 0.5, 1 cm comes to about 14.17.
            float virtualPixelPerPixel = 640.0f / Screen.width;
            var dpi = Screen.dpi == 0 ? 72f : Screen.dpi;
            float pixelPerCenti = dpi / 2.54f;
            return centi * pixelPerCenti * virtualPixelPerPixel;
        }

        /// <summary>
        /// Every slot gets the same t, so a reference type yields count references to one object,
        /// and a negative count throws at allocation. The catch logs the failing index and the
        /// count before rethrowing.
        /// </summary>
        public static T[] duplicateArray<T>(T t, int count)
        {
            var a = new T[count];
            foreach (var i in Range.each(0, count))
            {
                try
                {
                    a[i] = t;
                }
                catch
                {
                    UnityEngine.Debug.Log(i + "/" + count);
                    throw;
                }
            }

            return a;
        }

        /// <summary>
        /// Shifts the mask right until it reaches zero, which returns the index of its highest set
        /// bit. Counting indices from 0, mask 256 (layer 8) returns 8 on the ninth shift. Masks 0
        /// and 1 both return the first index, and a mask with several bits reports only the
        /// highest.
        /// </summary>
        public static int layerMaskToLayerValue(LayerMask layer)
        {
            uint val = (uint)layer.value;
            foreach (var i in new Range(0, 32))
            {
                val = val >> 1;
                if (val == 0)
                    return i;
            }
            return 0;
        }

        /// <summary>
        /// Extension method that sets the layer on go and, recursively, on every descendant,
        /// visiting children from last to first.
        /// </summary>
        public static void setLayer(this GameObject go, int layer)
        {
            go.layer = layer;

            Transform t = go.transform;

            for (int i = t.childCount; i-- > 0; )
            {
                setLayer(t.GetChild(i).gameObject, layer);
            }
        }

        /// <summary>
        /// Treats time minus ServerTime.current as milliseconds and drops the seconds. For
        /// 90,061,000 ms: 90061 s, 1501 min leaves 1 minute, 25 h leaves 1 hour, and 1 day. A time
        /// in the past gives negative parts, because integer division truncates toward zero.
        /// </summary>
        internal static string createRemainTimeText(long time)
        {

            long nowTime = ServerTime.current;

            long rem_m = time - nowTime;

            long temp = rem_m / 1000L;
            temp /= 60L;
            long minutes = temp % 60L;
            temp /= 60L;
            long hours = temp % 24L;
            temp /= 24;
            long days = temp;

            return string.Format("{0}日{1}時間{2}分", days, hours, minutes);
        }

        internal static void setupCache(Cache cache, bool requireUpdateCacheLeader, bool requireUpdateCacheUnit, bool requireUpdateCacheSummon)
        {
            // Uses the party currently selected in PlayerParam.
            int selectPartyIndex = PlayerParam.instance().GetUsePartyID();
            setupCache(cache, selectPartyIndex, requireUpdateCacheLeader, requireUpdateCacheUnit, requireUpdateCacheSummon);
        }

        internal static void setupCache(Cache cache, int selectPartyIndex, bool requireUpdateCacheLeader, bool requireUpdateCacheUnit, bool requireUpdateCacheSummon)
        {
            UnityEngine.Debug.Log("requireUpdateCacheLeader = " + requireUpdateCacheLeader);
            UnityEngine.Debug.Log("requireUpdateCacheUnit = " + requireUpdateCacheUnit);
            UnityEngine.Debug.Log("requireUpdateCacheSummon = " + requireUpdateCacheSummon);
            UnityEngine.Debug.Log("selectPartyIndex = " + selectPartyIndex);

            var members_cids = new int[4];
            var members_exps = new long[4];

            // Party slots 1 to 4 are the members and go to array indices 0 to 3, with an empty
            // slot sending id and experience 0; slot 0 is the leader, read below.
            for (int i = 1; i < 5; ++i)
            {
                Kajitama data = PlayerParam.instance().getPartyMember(selectPartyIndex, i);

                if (data != null)
                {
                    members_cids[i - 1] = data.data.id_;
                    members_exps[i - 1] = data.level.totalExperience;
                }
                else
                {
                    members_cids[i - 1] = 0;
                    members_exps[i - 1] = 0;
                }
            }

            game.character.Weapon weapon = null;
            game.character.Weapon weapon_sub = null;
            Kajitama leader = PlayerParam.instance().getPartyMember(selectPartyIndex, 0);

            if (leader != null)
            {
                weapon = leader.weapon;
                weapon_sub = leader.weaponSub;
            }

            // A default weapon counts as no leader weapon and sends 0s, while the sub weapon is
            // sent whenever it is present.
            bool hasLeaderWeapon = weapon != null && (!weapon.isDefaultWeapon);

            int party_hp = (int)PlayerParam.instance().getPartyHP(selectPartyIndex, false);
            int party_offense = (int)PlayerParam.instance().getPartyAttack(selectPartyIndex, false);

            long summonID = PlayerParam.instance().GetParties()[selectPartyIndex].summonBeast_;
            SummonBeastData summon = PlayerParam.instance().getSummonBeast(summonID);

            // A summon that getSummonBeast does not return sends id 0.
            int cid_summon = summon != null ? summon.beastId : 0;

            // A unit update, or leader and summon together, takes the full setDeck path and
            // returns. Otherwise leader and summon are sent separately: leader true, summon false
            // and unit false calls only setLeader, and all three false sends nothing.
            if (requireUpdateCacheUnit || (requireUpdateCacheLeader && requireUpdateCacheSummon))
            {
                cache.setDeck(
                    leader != null ? leader.data.id_ : 0,
                    leader != null ? leader.level.totalExperience : 0,
                    hasLeaderWeapon ? weapon.data.id_ : 0,
                    hasLeaderWeapon ? weapon.level.totalExperience : 0,
                    weapon_sub != null ? weapon_sub.data.id_ : 0,
                    weapon_sub != null ? weapon_sub.level.totalExperience : 0,
                    members_cids, members_exps,
                    cid_summon,
                    party_offense,
                    party_hp
                );
                return;
            }

            if (requireUpdateCacheLeader)
            {
                cache.setLeader(
                    leader != null ? leader.data.id_ : 0,
                    leader != null ? leader.level.totalExperience : 0,
                    hasLeaderWeapon ? weapon.data.id_ : 0,
                    hasLeaderWeapon ? weapon.level.totalExperience : 0,
                    weapon_sub != null ? weapon_sub.data.id_ : 0,
                    weapon_sub != null ? weapon_sub.level.totalExperience : 0,
                    party_offense,
                    party_hp
                );
            }

            if (requireUpdateCacheSummon)
            {
                cache.setSummon(cid_summon);
            }
        }

        public static string uuidOf()
        {
            // A new random GUID in its default hyphenated 36-character form.
            return System.Guid.NewGuid().ToString();
        }

        /// <summary>
        /// 動画再生
        /// </summary>
        public static void playMovie(string filename)
        {
            //FullScreenMovieScaleAspectFit(アスペクト比維持)
            Handheld.PlayFullScreenMovie(
                filename,
                Color.black,
                FullScreenMovieControlMode.Minimal,
                FullScreenMovieScalingMode.AspectFit
            );
        }
    }
}
