/*
 * Adds a single Kajitama field, doll_, to the inherited IconParam fields; Start and Update are
 * empty.
 */
using UnityEngine;

public class FriendIconParam : IconParam
{
    public game.character.Kajitama doll_;

    private void Start()
    {
    }

    private void Update()
    {
    }
}
