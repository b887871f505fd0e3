/*
 * MonoBehaviour that holds an area status value alongside the inherited IconParam fields; Start
 * and Update are empty.
 */
using UnityEngine;

public class AreaLabelIconParam : IconParam
{
    public game.scene.map.UiMapArea.AreaStatus areaStatus_;

    private void Start()
    {
    }

    private void Update()
    {
    }
}
