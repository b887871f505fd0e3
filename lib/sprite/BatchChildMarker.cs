/*
 * Adds no fields or behaviour; only its presence on a GameObject matters.
 */
using UnityEngine;

namespace lib.sprite
{

public class BatchChildMarker : MonoBehaviour
{
    public BatchChildMarker(){}
}

}
