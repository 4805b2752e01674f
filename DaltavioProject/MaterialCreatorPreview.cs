/*
 * Builds a small offscreen scene and renders it into a RenderTexture that callers can display as a
 * material preview. The scene is a root object with a camera, a sphere and a directional light as
 * children, all on the "Preview" layer. Setup must run first, because it stores the size and
 * creates every object. GetRenderTexture and UpdateMaterial then read the fields it fills, and
 * UpdateMaterial swaps the sphere's material. DestroyPreview destroys the root object, which takes
 * its parented children with it.
 */
using System;
using UnityEngine;
using UnityEngine.Rendering.Universal;

public class MaterialCreatorPreview
{
    private const string PREVIEW_LAYER_NAME = "Preview";

    int m_Width = 0;
    int m_Height = 0;

    GameObject m_Preview = null;
    GameObject m_Sphere = null;
    RenderTexture m_RenderTexture = null;

    public int Width { get => m_Width; }
    public int Height { get => m_Height; }
    
    public void Setup(int width = 400, int height = 400)
    {
        m_Width = width;
        m_Height = height;

        SetupPreview();
    }

    public void DestroyPreview()
    {
        UnityEngine.Object.Destroy(m_Preview);
    }

    public RenderTexture GetRenderTexture()
    {
        return m_RenderTexture;
    }

    public void UpdateMaterial(Material material)
    {
        MeshRenderer meshRenderer = m_Sphere.GetComponent<MeshRenderer>();
        meshRenderer.material = material;
    }

    private void SetupPreview()
    {
        // The "Preview" layer must be defined in the project, because NameToLayer returns -1 for
        // an unknown name.
        int layerIndex = LayerMask.NameToLayer(PREVIEW_LAYER_NAME);

        GameObject preview = new GameObject("MaterialCreator");
        preview.layer = layerIndex;
        m_Preview = preview;

        // The 24 asks for a 24-bit depth buffer so the sphere is depth-tested when rendered.
        m_RenderTexture = new RenderTexture(m_Width, m_Height, 24);

        GameObject cameraGameObject = new GameObject("Camera");
        cameraGameObject.layer = layerIndex;
        cameraGameObject.transform.SetParent(preview.transform);

        Camera camera = cameraGameObject.AddComponent<Camera>();
        // The camera renders only objects on the preview layer, which keeps it separate from the
        // main scene.
        camera.cullingMask = LayerMask.GetMask(PREVIEW_LAYER_NAME);
        camera.targetTexture = m_RenderTexture;

        UniversalAdditionalCameraData cameraData = cameraGameObject.AddComponent<UniversalAdditionalCameraData>();
        // Selects the first renderer in the active URP asset's renderer list.
        cameraData.SetRenderer(0);

        camera.clearFlags = CameraClearFlags.Skybox;

        GameObject sphere = GameObject.CreatePrimitive(PrimitiveType.Sphere);
        sphere.layer = layerIndex;
        sphere.transform.SetParent(preview.transform);
        // The camera sits at the origin looking down +Z, so a sphere moved 1.2 units along Z fills
        // the view in front of it.
        sphere.transform.position += new Vector3(0, 0, 1.2f);
        m_Sphere = sphere;

        GameObject lightGameObject = new GameObject("Light");
        lightGameObject.layer = layerIndex;
        lightGameObject.transform.SetParent(preview.transform);
        // Tilts the light down and to the side so the sphere shows shading instead of being lit
        // head-on.
        lightGameObject.transform.eulerAngles += new Vector3(50.0f, -30.0f, 0.0f);

        Light light = lightGameObject.AddComponent<Light>();
        light.type = LightType.Directional;
    }
}
