/*
 * Hands out one Material per texture-name and shader-name pair, cloned from the base material
 * given to setBaseMaterial, and destroys every clone with the component. With ExecuteInEditMode
 * the cache also lives in the editor, so OnDestroy uses DestroyImmediate when not playing.
 */
using UnityEngine;
using System.Collections.Generic;

namespace lib.sprite
{
[ExecuteInEditMode()]
public class MaterialCache : MonoBehaviour
{
    private Dictionary<string, Material> cache_;
    private Material baseMaterial_;
    /// <summary>
    /// Lists each created material so the inspector shows them.
    /// </summary>
    public List<Material> materialsForInspector_;

    void Awake()
    {
        materialsForInspector_ = new List<Material>();
        cache_ = new Dictionary<string, Material>();
    }

    void OnDestroy()
    {
        if(cache_ != null)
        {
            foreach(KeyValuePair<string, Material> pair in cache_)
            {
                if(pair.Value != null)
                {
                    if(Application.isPlaying)
                        Destroy(pair.Value);
                    else
                        DestroyImmediate(pair.Value);
                }
            }
            cache_.Clear();
            cache_ = null;
        }
    }

    public Material find(Texture texture)
    {
        return find(texture, null);
    }

    public Material find(Texture texture, Shader s)
    {
        if(cache_ == null)
            return null;

        // A missing shader reads baseMaterial_, so setBaseMaterial must come first. The key is
        // texture name plus shader name; a null texture adds "", and textures sharing a name share
        // one material.
        string shaderName = s != null ? s.name : baseMaterial_.shader.name;

        string textureName = texture != null ? texture.name : "";
        textureName = textureName + shaderName;

        if(cache_.ContainsKey(textureName))
        {
            Material ret = cache_[textureName];
            // A cached material whose texture was cleared or destroyed gets the given texture
            // back.
            if(ret.mainTexture == null)
                ret.mainTexture = texture;
            return ret;
        }

        Material material = Instantiate(baseMaterial_) as Material;
        material.mainTexture = texture;
        if(s != null)
            material.shader = s;

        cache_.Add(textureName, material);
        materialsForInspector_.Add(material);

        return material;
    }

    public void setBaseMaterial(Material baseMaterial)
    {
        baseMaterial_ = baseMaterial;
    }
}

}
