/*
 * Pairs a Unity material with its surface type and an optional texture asset guid for JSON saving,
 * keeping the guid only in string form.
 */
using Newtonsoft.Json;
using UnityEngine;
using WorldBuilder.AssetManagment;

public class WBMaterial
{
    [JsonProperty("Material")] private Material m_Material;
    [JsonIgnore] public Material Material => m_Material;
    [JsonProperty("TextureAssetGuid")] private string m_TextureAssetGuidAsString;
    [JsonIgnore] public string TextureAssetGuidAsString => m_TextureAssetGuidAsString;
    [JsonProperty("MaterialSurfaceType")] private MaterialHelper.SurfaceType m_SurfaceType;
    [JsonIgnore] public MaterialHelper.SurfaceType SurfaceType => m_SurfaceType;

    /// <summary>
    /// Not serialized; only its string form is saved.
    /// </summary>
    [JsonIgnore] private System.Guid m_TextureAssetGuid;

    public WBMaterial(Material material, MaterialHelper.SurfaceType surfaceType)
    {
        m_Material = material;
        m_SurfaceType = surfaceType;
    }
    
    public WBMaterial(Material material, MaterialHelper.SurfaceType surfaceType, System.Guid textureAssetGuid)
    {
        m_Material = material;
        m_SurfaceType = surfaceType;
        m_TextureAssetGuid = textureAssetGuid;

        // An empty guid leaves the string field null, the same as the two-argument constructor.
        if(m_TextureAssetGuid != System.Guid.Empty)
        {
            m_TextureAssetGuidAsString = m_TextureAssetGuid.ToString();
        }
        
    }
}
