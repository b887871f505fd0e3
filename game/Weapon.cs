/*
 * Player-owned weapon built from a master id, from an owned id and master id, or from a server
 * dictionary; each constructor ends in onSetup, which looks up the master WeaponData by weaponId_,
 * hands it to the base through setData and builds the level from the rarity's experience table.
 * cheakIsStorong compares the master weapon type with a given one and sets the strong flag that
 * the stat getters read on each call. setupQualityUp swaps the master id and data for the
 * evolution target. WeaponCategoryOperator and WeaponKindOperator convert the two enums to and
 * from ints, text, sprites and random picks.
 */
using System.Collections.Generic;
using UnityEngine;
using game.data;

namespace game
{
    namespace character
    {
        //プレイヤー武器(DB)
        public class Weapon : CommonParameter
        {
            /// <summary>
            /// Master id, the key into GetMasterWeaponData; the inherited id is the owned
            /// instance's id instead.
            /// </summary>
            private int weaponId_;

            /// <summary>
            /// Null when the master data is not loaded or the id is not found; most getters below
            /// read it without a check.
            /// </summary>
            private WeaponData data_;
            /// <summary>
            /// Total experience; only the dictionary constructor sets it, so the other constructors
            /// start the level at 0.
            /// </summary>
            private long experience_;


            /// <summary>
            /// Set by cheakIsStorong. When true, stats are raised by 20% (rounded up) and the
            /// special blow chance by 5 points.
            /// </summary>
            protected bool isStorongWapon_ = false; 

            /// <summary>
            /// Sets no instance id, only the master id.
            /// </summary>
            public Weapon(int id)
            {
                weaponId_ = id;
                onSetup();
            }

            public Weapon(long id, int weaponId)
            {
                this.id = id;
                weaponId_ = weaponId;
                this.onSetup();
            }

            /// <summary>
            /// Every key must be present with exactly these boxed types, since unboxing casts throw
            /// on a missing key or a mismatched type, such as an int boxed where a long is read.
            /// </summary>
            public Weapon(Dictionary<string,object> data)
            {
                this.id = (long)data["id"];
                weaponId_ = (int)data["wid"];
                this.isFavorite = (bool)data["fav"];
                // Must come before onSetup, which feeds experience_ into the level.
                this.experience_ = (long)data["exp"];
                this.onSetup();
            }      

            /// <summary>
            /// クリティカル確率
            /// </summary>
            virtual public float criticalPercentage
            {
                get
                {
                    // Master data stores this in whole percent, so 25 becomes 0.25.
                    return (float)data_.criticalPercentage_ * 0.01f;
                }
            }

            /// <summary>
            /// クリティカル時のダメージ排率
            /// </summary>
            virtual public float criticalDamage
            {
                get
                {
                    // Same whole-percent scale: 150 becomes 1.5.
                    return (float)data_.criticalDamage_ * 0.01f;
                }
            }

            /// <summary>
            /// 必殺ブロー確率
            /// </summary>
            virtual public float specialBlowPercentage
            {
                get
                {
                    // With the strong flag, a master value of 10 gives 15.
                    int specialBlowPercentage = data_.specialBlowPercentage_;
                    if(isStorongWapon_)
                    {
                        specialBlowPercentage += strongSpPoint_;
                    }
                    // Returned in whole points, unlike criticalPercentage, which is scaled down to
                    // a fraction.
                    return (float)specialBlowPercentage;
                }
            }

            virtual public int breakBlowId
            {
                get
                {
                    return data_.breakBlowId_;
                }
            }

            /// <summary>
            /// セットアップ時に
            /// </summary>
            protected override void onSetup()
            {
                var id = weaponId_;
                // When the master data is not loaded, data_ stays null and neither the level nor
                // the data is set up.
                if (game.data.MasterParam.instance() != null)
                {
                    // TryGetValue writes null into data_ when the id is absent, so an earlier
                    // value is replaced.
                    game.data.MasterParam.instance().GetMasterWeaponData().TryGetValue(id, out data_);

                    // The lookup result goes to the base even when it is null.
                    setData(data_);
                    if(data_ != null)
                    {
                        var table = game.data.ExperienceTables.instance();
                        
                        //経験値値をもとにレベルを算出
                        setLevel(new common.Level(table.weaponRares[data_.rare_ - 1]));
                        // The table is picked by rarity: rare_ 1 takes weaponRares[0], so rare_
                        // must be 1 or more and within the table's length.
                        level.setExperience(experience_);
                    }
                }
            }

            /// <summary>
            /// The getters read the flag on every call, so this must run before stats are read for
            /// the matching type.
            /// </summary>
            virtual public void cheakIsStorong(int weaponTypeId_)
            {
                // Without master data the previous strong flag is left as it was.
                if (data_ != null)
                {
                    if (data_.weaponTypeId_ == weaponTypeId_)
                    {
                        isStorongWapon_ = true;
                    }
                    else
                    {
                        isStorongWapon_ = false;
                    }
                }
            }

            /// <summary>
            /// After setupQualityUp this returns the evolution's master id.
            /// </summary>
            virtual public int weaponId
            {
                get
                {
                    return weaponId_;
                }
            }

                        virtual public WeaponCategory weaponCategory
            {
                get
                {
                    // Fails with a null reference if the master data lookup in onSetup missed.
                    return WeaponCategoryOperator.fromInt(this.data.weaponCategoryId_);
                }
            }

            /// <summary>
            /// Example: enum value 2 gives category id 3.
            /// </summary>
            virtual public int getCategoryId()
            {
                // Changes the 0-based enum into the 1-based category id.
                return (int)this.weaponCategory + 1;
            }

            /// <summary>
            /// The enum's members are matched to raw category ids as they stand.
            /// </summary>
            public WeaponKind kind
            {
                get
                {
                    // The raw category id is cast straight to WeaponKind, with no offset, unlike
                    // getCategoryId.
                    WeaponKind kind = (WeaponKind)this.data.weaponCategoryId_;
                        return kind;
                }
            }

            /// <summary>
            /// Any category besides the three named, such as kHeal, gives "hit".
            /// </summary>
            public string getCategoryText()
            {
                switch (this.weaponCategory)
                {
                    case WeaponCategory.kSlash: return "slash";
                    case WeaponCategory.kHit: return "hit";
                    case WeaponCategory.kPierce: return "pierce";
                    default: return "hit";
                }
            }

            /// <summary>
            /// Only the master id and data change; onSetup is not rerun, so the level keeps the
            /// table of the old rarity. An evolution id missing from the master data leaves data_
            /// null.
            /// </summary>
            public void setupQualityUp()
            {
                // An id of -1 marks "no evolution". Experience and level are left as they were.
                if(this.data.evolutionUnitId_ != -1)
                {
                    
                    weaponId_ = this.data.evolutionUnitId_;
                    game.data.MasterParam.instance().GetMasterWeaponData().TryGetValue(weaponId_, out data_);
                    setData(data_);
                    
                }
            }
            /// <summary>
            /// Multiplier used by every stat getter below while the strong flag is set.
            /// </summary>
            protected const float strongScale_ = 1.2f;
            /// <summary>
            /// Whole points added to the special blow chance.
            /// </summary>
            const int strongSpPoint_ = 5;

            public int hp
            {
                get
                {
                    // Starts from maxHP of the base class.
                    int hp = maxHP;
                    if(isStorongWapon_)
                    {
                        // Rounds up. For example, 11 HP gives 13.2, which becomes 14.
                        hp = Mathf.CeilToInt((float)(hp * strongScale_));
                    }
                    // CeilToInt of a whole number leaves it unchanged; rounding happens only in
                    // the strong branch.
                    return Mathf.CeilToInt((float)hp);
                }
            }

            /// <summary>
            /// Always false for this class; a subclass can override it.
            /// </summary>
            virtual public bool isDefaultWeapon
            {
                get
                {
                    return false;
                }
            }

            /// <summary>
            /// Same rule as hp: the base value, times 1.2 and rounded up when strong.
            /// </summary>
            public override int speed
            {
                get
                {
                    int spd = base.speed;
                    if (isStorongWapon_)
                    {
                        spd = Mathf.CeilToInt((float)(spd * strongScale_));
                    }
                    return Mathf.CeilToInt((float)spd);
                }
            }          

            public override int attack
            {
                get
                {
                    int atk = base.attack;
                    if (isStorongWapon_)
                    {
                        atk = Mathf.CeilToInt((float)(atk * strongScale_));
                    }
                    return Mathf.CeilToInt((float)atk);
                }
            }

            /// <summary>
            /// fire, water, wind, light, dark, none and heal below each follow the same rule on
            /// their own base value.
            /// </summary>
            public override int fire
            {
                get
                {
                    int fire = base.fire;
                    if(isStorongWapon_)
                    {
                        fire = Mathf.CeilToInt((float)(fire * strongScale_));
                    }
                    return Mathf.CeilToInt((float)fire);
                }
            }

            public override int water
            {
                get
                {
                    int water = base.water;
                    if (isStorongWapon_)
                    {
                        water = Mathf.CeilToInt((float)(water * strongScale_));
                    }
                    return Mathf.CeilToInt((float)water);
                }
            }

            public override int wind
            {
                get
                {
                    int wind = base.wind;
                    if (isStorongWapon_)
                    {
                        wind = Mathf.CeilToInt((float)(wind * strongScale_));
                    }
                    return Mathf.CeilToInt((float)wind);
                }
            }

            public override int light
            {
                get
                {
                    int light = base.light;
                    if (isStorongWapon_)
                    {
                        light = Mathf.CeilToInt((float)(light * strongScale_));
                    }
                    return Mathf.CeilToInt((float)light);
                }
            }

            public override int dark
            {
                get
                {
                    int dark = base.dark;
                    if (isStorongWapon_)
                    {
                        dark = Mathf.CeilToInt((float)(dark * strongScale_));
                    }
                    return Mathf.CeilToInt((float)dark);
                }
            }

            public override int none
            {
                get
                {
                    int none = base.none;
                    if (isStorongWapon_)
                    {
                        none = Mathf.CeilToInt((float)(none * strongScale_));
                    }
                    return Mathf.CeilToInt((float)none);
                }
            }

            /// <summary>
            /// Healing power scales with the strong flag like the attack stats.
            /// </summary>
            public override int heal
            {
                get
                {
                    int heal = base.heal;
                    if (isStorongWapon_)
                    {
                        heal = Mathf.CeilToInt((float)(heal * strongScale_));
                    }
                    return Mathf.CeilToInt((float)heal);
                }
            }
        }

        /// <summary>
        /// Plain casts with no range check: an int with no matching member still gives a
        /// WeaponCategory value.
        /// </summary>
        public static class WeaponCategoryOperator
        {
            public static WeaponCategory fromInt(int i)
            {
                return (WeaponCategory)i;
            }

            public static int toInt(this WeaponCategory self)
            {
                return (int)self;
            }

            /// <summary>
            /// Short names, different from getCategoryText; kHeal or any other category gives the
            /// empty string.
            /// </summary>
            public static string toText(this WeaponCategory self)
            {
                if(self == WeaponCategory.kSlash) { return "zan"; }
                if(self == WeaponCategory.kHit) { return "da"; }
                if(self == WeaponCategory.kPierce) { return "totsu"; }

                return string.Empty;
            }

            public static WeaponCategory random(data.PanelRateData rate)
            {
                // The roll lands in 0 to 99. Because it uses <=, a roll of 0 always counts as
                // slash, and the slash band is one wider than rate.slash. Any roll above the
                // summed rates gives kHeal.
                int value = Random.Range(0, 100);
                // Thresholds are running sums. Example: rates 30, 30 and 30 give slash for rolls 0
                // to 30, hit for 31 to 60, pierce for 61 to 90 and kHeal for 91 to 99.
                int slash = rate.slash;
                int hit = slash + rate.hit;
                int pierce = hit + rate.pierce;

                WeaponCategory result = WeaponCategory.kHeal;
                if(value <= slash) { result = WeaponCategory.kSlash; }
                else if(slash < value && value <= hit)  { result = WeaponCategory.kHit; }
                else if(hit < value && value <= pierce) { result = WeaponCategory.kPierce; }
                return result;
            }
        }

        static public class WeaponKindOperator
        {
            public static int toInt(this WeaponKind self)
            {
                return (int)self;
            }

            public static WeaponKind fromInt(int n)
            {
                return (WeaponKind)n;
            }

            /// <summary>
            /// The kind's int value chooses the frame in the sprite's UV set.
            /// </summary>
            public static void setUV(this WeaponKind self, lib.sprite.Sprite sprite)
            {
                var uv = sprite.getUVSet();
                uv.set(sprite, self.toInt());
            }

            /// <summary>
            /// The kind's int value indexes sprites, and obj is sized to that sprite's pixel rect;
            /// obj needs a child named back_effect with a UI2DSpriteModifier, or the lookup throws.
            /// </summary>
            public static void SetSprite(this WeaponKind self, UI2DSprite obj, Sprite[] sprites)
            {
                obj.sprite2D = sprites[self.toInt()];
                obj.SetDimensions((int)obj.sprite2D.rect.width, (int)obj.sprite2D.rect.height);
                var uv = obj.transform.FindChild("back_effect").GetComponent<game.common.ngui.UI2DSpriteModifier>();
                // These channel values are above 1, and UnityEngine.Color works in the 0 to 1
                // range.
                uv.changeColor(new Color(255, 0, 0));
            }

            /// <summary>
            /// Each value from 0 to kMax minus one is equally likely.
            /// </summary>
            public static WeaponKind random()
            {
                // The upper bound is exclusive, so kMax itself is never returned.
                return (WeaponKind)UnityEngine.Random.Range(0, WeaponKindOperator.toInt(WeaponKind.kMax));
            }
        }
    }
}
