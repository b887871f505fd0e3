/*
 * Holds a SummonBeastData reference and an equip flag, and its constructor sets the inherited
 * isIconSet_ to false.
 */
using UnityEngine;

public class SummonBeastIconParam : IconParam
{
    public game.data.SummonBeastData summonBeast_ = null;
    public bool isEquip_ = false;

    public SummonBeastIconParam()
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
