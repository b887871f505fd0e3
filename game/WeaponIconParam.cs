/*
 * Holds a Weapon, a Kajitama in equipDoll_ and a check flag, all starting null or false; the
 * constructor sets isIconSet_ to false.
 */
using UnityEngine;

public class WeaponIconParam : IconParam
{
    public game.character.Weapon weapon_ = null;
    public game.character.Kajitama equipDoll_ = null;
    public bool isCheck_ = false;

    public WeaponIconParam()
    {
        isIconSet_ = false;
    }

    private void Start()
    {
    }

    private void Update()
    {
    }
}
