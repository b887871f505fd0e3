/*
 * Base MonoBehaviour for icon data: a public id_ and an isIconSet_ flag that subclasses extend,
 * with empty Start and Update.
 */
using UnityEngine;

/// <summary>
/// アイコンに持たせる情報の基底クラス
/// </summary>
public class IconParam : MonoBehaviour
{
    public int id_;
    public bool isIconSet_;

    private void Start()
    {
    }

    private void Update()
    {
    }
}
