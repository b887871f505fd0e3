/*
 * Adds a material id and a material count, both public ints, to the inherited icon fields.
 */
using UnityEngine;

public class MaterialIconParam : IconParam
{
    public int materialId_;
    public int materialNum_;

    private void Start()
    {
    }

    private void Update()
    {
    }
}
