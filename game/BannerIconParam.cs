/*
 * Adds a public int nextScene_, defaulting to 0, to the inherited IconParam fields; Start and
 * Update do nothing.
 */
using UnityEngine;

public class BannerIconParam : IconParam
{
    public int nextScene_ = 0;

    private void Start()
    {
    }

    private void Update()
    {
    }
}
