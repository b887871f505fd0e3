/*
 * Holds a Kajitama reference and two flags, all starting null or false, and its constructor sets
 * the inherited isIconSet_ to false.
 */
using UnityEngine;

public class DollIconParam : IconParam
{
    public game.character.Kajitama doll_ = null;
    public bool isEquip_ = false;
    public bool isCheck_ = false;

    public DollIconParam()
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
