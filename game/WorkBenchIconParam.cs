/*
 * Adds a weapon id, both public and marked SerializeField, to the inherited icon fields.
 */
using UnityEngine;

public class WorkBenchIconParam : IconParam
{
    [SerializeField]
    public int weaponId_;

    private void Start()
    {
    }

    private void Update()
    {
    }
}
