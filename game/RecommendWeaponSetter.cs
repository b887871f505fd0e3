/*
 * Picks the weapon with the highest value for the stat chosen by kRecommendType, and maps each
 * type to an index from 0 to 5. getBestWeapon calls cheakIsStorong on each non-default weapon with
 * the doll's weapon type before that weapon's stats are read. It calls it again with -1 on every
 * weapon it drops and on the final winner before returning.
 */
using System.Collections.Generic;
using game.character;
using UnityEngine;

public class RecommendWeaponSetter
{
    public enum kRecommendType : int
    {
        kAttack = 0,
        kHP,
        kHeal,
        kSpeed,
        kBalance,
        kTakeOff
    }

    public RecommendWeaponSetter()
    {
    }

    /// <summary>
    /// Returns null for an empty list. The first weapon seeds the maximum, and later ones replace
    /// it only when strictly greater, so ties keep the earlier weapon. kTakeOff never replaces, so
    /// it returns the first weapon.
    /// </summary>
    public Weapon getBestWeapon( RecommendWeaponSetter.kRecommendType type , Kajitama doll, List<Weapon> weapons)
    {
        Weapon maxWeapon = null;
        foreach (Weapon weapon in weapons)
        {
            // Default weapons skip the type call, but they still get the -1 call below whether
            // they lose or win.
            if ( !weapon.isDefaultWeapon)
            {
                weapon.cheakIsStorong(doll.data.weaponTypeId_);
            }

            if (maxWeapon != null)
            {
                bool isRepRelacement = false;
                switch (type)
                {
                    case RecommendWeaponSetter.kRecommendType.kAttack:
                        if (maxWeapon.attack < weapon.attack)
                        {
                            isRepRelacement = true;
                        }
                        break;
                    case RecommendWeaponSetter.kRecommendType.kHP:
                        if (maxWeapon.maxHP < weapon.maxHP)
                        {
                            isRepRelacement = true;
                        }
                        break;
                    case RecommendWeaponSetter.kRecommendType.kHeal:
                        if (maxWeapon.heal < weapon.heal)
                        {
                            isRepRelacement = true;
                        }
                        break;
                    case RecommendWeaponSetter.kRecommendType.kSpeed:
                        if (maxWeapon.speed < weapon.speed)
                        {
                            isRepRelacement = true;
                        }
                        break;
                    case RecommendWeaponSetter.kRecommendType.kBalance:
                        {
                            // kBalance compares the sum of all four stats. For example, 10+50+5+3
                            // = 68 against 20+40+5+5 = 70 makes the second weapon the new maximum.
                            int maxTotal = maxWeapon.attack + maxWeapon.maxHP + maxWeapon.heal + maxWeapon.speed;
                            int nowTotal = weapon.attack + weapon.maxHP + weapon.heal + weapon.speed;
                            if (maxTotal < nowTotal)
                            {
                                isRepRelacement = true;
                            }
                        }
                        break;
                    case RecommendWeaponSetter.kRecommendType.kTakeOff:
                        break;
                }

                // Only one weapon is left holding the type call at any time; the displaced one is
                // passed -1 before the switch.
                if (isRepRelacement)
                {
                    // 強さをリセット　
                    maxWeapon.cheakIsStorong(-1);

                    maxWeapon = weapon;
                }
                else
                {
                    weapon.cheakIsStorong(-1);
                }
            }
            else
            {
                maxWeapon = weapon;
            }
        }

        if (maxWeapon != null)
        {
            maxWeapon.cheakIsStorong(-1);
        }

        return maxWeapon;
    }

    /// <summary>
    /// Indices match the enum's declared values 0 to 5; any undefined value cast to the enum falls
    /// through to 0.
    /// </summary>
    public int TypeToIndex(RecommendWeaponSetter.kRecommendType type)
    {
        int ret = 0;
        switch (type)
        {
            case RecommendWeaponSetter.kRecommendType.kAttack:
                ret = 0;
                break;
            case RecommendWeaponSetter.kRecommendType.kHP:
                ret = 1;
                break;
            case RecommendWeaponSetter.kRecommendType.kHeal:
                ret = 2;
                break;
            case RecommendWeaponSetter.kRecommendType.kSpeed:
                ret = 3;
                break;
            case RecommendWeaponSetter.kRecommendType.kBalance:
                ret = 4;
                break;
            case RecommendWeaponSetter.kRecommendType.kTakeOff:
                ret = 5;
                break;
        }
        return ret;
    }

}
