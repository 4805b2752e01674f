using UnityEngine;

namespace WorldBuilder.AssetManagment
{
    /// <summary>Creates URP Lit materials and switches them between opaque and transparent, as URP's material editor does.</summary>
    public static class MaterialHelper
    {
        /// <summary>
        /// The values are those of URP's _Surface property: 0 for opaque, 1 for transparent.
        /// </summary>
        public enum SurfaceType
        {
            Opaque = 0,
            Transparent = 1
        }

        public static Material CreateURPLitMaterial()
        {
            // Shader.Find returns null when the shader isn't part of the build.
            Material material = new Material(Shader.Find("Universal Render Pipeline/Lit"));
            SetSurfaceType(material, SurfaceType.Opaque);
            return material;
        }

        public static void SetSurfaceType(Material material, SurfaceType surfaceType)
        {
            bool transparent = surfaceType == SurfaceType.Transparent;
            material.SetFloat("_Surface", (float)surfaceType);
            // blend factors (SrcAlpha 5, OneMinusSrcAlpha 10, One 1, Zero 0) and render queues (Transparent 3000, Geometry 2000) as URP's
            material.SetFloat("_SrcBlend", transparent ? 5f : 1f);
            material.SetFloat("_DstBlend", transparent ? 10f : 0f);
            // Transparent surfaces write no depth, so objects behind them are still drawn.
            material.SetFloat("_ZWrite", transparent ? 0f : 1f);
            material.renderQueue = transparent ? 3000 : 2000;
            // The keyword selects the shader's transparent variant; the floats alone don't switch
            // it.
            if (transparent)
                material.EnableKeyword("_SURFACE_TYPE_TRANSPARENT");
            else
                material.DisableKeyword("_SURFACE_TYPE_TRANSPARENT");
        }
    }
}
