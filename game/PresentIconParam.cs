/*
 * Holds two string-keyed dictionaries, both null until assigned. It is the only subclass shown
 * whose constructor sets isIconSet_ to true.
 */
using System.Collections.Generic;
using UnityEngine;

public class PresentIconParam : IconParam
{
    public Dictionary<string, object> shopData_ = null;
    public Dictionary<string, object> shopSetData_ = null;

    public PresentIconParam()
    {
        isIconSet_ = true;
    }

    private void Start()
    {
    }

    private void Update()
    {
    }
}
