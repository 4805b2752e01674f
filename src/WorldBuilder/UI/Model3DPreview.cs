/*
 * Builds a small offscreen scene for rendering one model. A root object at the origin holds a
 * clone of the model, an orthographic camera and a directional light, all on the "Preview" layer,
 * and the camera draws only that layer into its own render texture. Setup must run before the
 * render texture, size or bounds getters return meaningful values. It centres the clone on the
 * origin by its combined renderer bounds and then places the camera from those bounds.
 * DestroyPreview removes the root and, with it, every object Setup parented beneath it.
 */
using UnityEngine;
using UnityEngine.Rendering.Universal;

namespace WorldBuilder.UI
{
    public class Model3DPreview : AssetPreviewBase
    {
        private const string PREVIEW_LAYER_NAME = "Preview";

        private const float ROTATION_SPEED = 3f;

        private const float CAM_ANGLE_X = 30f;
        private const float CAM_ANGLE_Y = 30f;

        private const float LIGHT_ANGLE_X = 50f;
        private const float LIGHT_ANGLE_Y = 30f;

        private GameObject m_Preview;
        private GameObject m_Model;
        private RenderTexture m_RenderTexture;
        private int m_Width = 0;
        private int m_Height = 0;

        private bool m_Rotate = false;
        private Bounds m_ModelBounds;

        public int Width => m_Width;
        public int Height => m_Height;
        public GameObject Model => m_Model;
        public Bounds ModelBounds => m_ModelBounds;

        public GameObject Setup(int width, int height, GameObject model)
        {
            m_Width = width;
            m_Height = height;

            var layer = LayerMask.NameToLayer(PREVIEW_LAYER_NAME);

            m_Preview = InstantiatePreview(layer);
            // The third argument requests a 24-bit depth buffer, so the camera can depth-sort the
            // model's surfaces.
            m_RenderTexture = new RenderTexture(m_Width, m_Height, 24);

            m_Model = InstantiateModel(model, layer);
            var renderers = m_Model.GetComponentsInChildren<Renderer>();
            // Without renderers there are no bounds to frame, so Setup returns null. The root
            // already created stays in place for DestroyPreview to remove.
            if (renderers == null || renderers.Length == 0) { return null; }
            m_ModelBounds = GetModelBounds(renderers);
            // The clone sits at the origin, so moving it by the negated bounds centre puts that
            // centre on the origin. For example, a centre of (0, 1, 0) moves the clone to (0, -1,
            // 0).
            m_Model.transform.position = -m_ModelBounds.center;

            var camera = InstantiateCamera(m_Preview.transform, layer, m_ModelBounds);
            PositionCamera(camera, m_ModelBounds);

            InstantiateLight(layer);

            return m_Preview;
        }

        public void DestroyPreview()
        {
            GameObject.Destroy(m_Preview);
        }

        public RenderTexture GetRenderTexture()
        {
            return m_RenderTexture;
        }

        public void Rotate(bool rotate)
        {
            m_Rotate = rotate;
        }

        private GameObject InstantiatePreview(int layer)
        {
            return new GameObject("Model3DPreview")
            {
                transform =
                {
                    position = Vector3.zero,
                    rotation = Quaternion.identity
                },
                layer = layer,
            };
        }

        private GameObject InstantiateModel(GameObject model, int layer)
        {
            GameObject modelClone = GameObject.Instantiate(model, m_Preview.transform);
            modelClone.layer = layer;
            modelClone.transform.localPosition = Vector3.zero;
            // GetComponentsInChildren includes the clone itself, so every object in the hierarchy
            // ends up on the preview layer and passes the camera's culling mask.
            var childTransforms = modelClone.GetComponentsInChildren<Transform>();
            if (childTransforms != null)
            {
                foreach (var childTransform in childTransforms)
                {
                    childTransform.gameObject.layer = layer;
                }
            }

            return modelClone;
        }

        private Bounds GetModelBounds(Renderer[] renderers)
        {
            if (renderers == null || renderers.Length == 0) { return new Bounds(); }
            Bounds bounds = renderers[0].bounds;
            if (renderers.Length == 1) { return bounds; }
            for (int i = 1; i < renderers.Length; i++)
            {
                var renderer = renderers[i];
                bounds.Encapsulate(renderer.bounds);
            }

            return bounds;
        }

        private GameObject InstantiateCamera(Transform parent, int layer, Bounds modelBounds)
        {
            var cameraGameObject = new GameObject("Camera");
            cameraGameObject.layer = layer;
            cameraGameObject.transform.SetParent(parent);

            var camera = cameraGameObject.AddComponent<Camera>();
            camera.cullingMask = LayerMask.GetMask(PREVIEW_LAYER_NAME);
            camera.targetTexture = m_RenderTexture;
            camera.orthographic = true;

            var cameraData = cameraGameObject.AddComponent<UniversalAdditionalCameraData>();
            cameraData.SetRenderer(0);

            camera.clearFlags = CameraClearFlags.Color;
            // The largest bounds dimension sets the orthographic size, which is half the view
            // height. For example, size (2, 1, 4) gives 4, an 8-unit-tall view.
            camera.orthographicSize = Mathf.Max(new float[] { modelBounds.size.x, modelBounds.size.y, modelBounds.size.z }) / 1f;
            camera.nearClipPlane = 0f;

            return cameraGameObject;
        }

        private void PositionCamera(GameObject cameraGameObject, Bounds modelBounds)
        {
            // The larger of the x and y extents, doubled, equals the larger of width and height.
            // Extents (1, 0.5, z) give 2, and tan 30° ≈ 0.577 places the camera near (1.15, 1.15,
            // -2) under the root. The camera is then pitched 30° down and yawed 30° left.
            float correctedModelRadius = 2f * Mathf.Max(modelBounds.extents.x, modelBounds.extents.y);
            float cameraDistanceX = correctedModelRadius * Mathf.Tan(CAM_ANGLE_Y * Mathf.Deg2Rad);
            float cameraDistanceY = correctedModelRadius * Mathf.Tan(CAM_ANGLE_X * Mathf.Deg2Rad);
            cameraGameObject.transform.localPosition = new Vector3(cameraDistanceX, cameraDistanceY, -correctedModelRadius);
            cameraGameObject.transform.eulerAngles = new Vector3(CAM_ANGLE_X, -CAM_ANGLE_Y, 0);
        }

        private void InstantiateLight(int layer)
        {
            var lightGameObject = new GameObject("Light")
            {
                layer = layer
            };
            lightGameObject.transform.SetParent(m_Preview.transform);
            // The light uses its own x angle but the camera's y angle, so it shares the camera's
            // yaw.
            lightGameObject.transform.eulerAngles += new Vector3(LIGHT_ANGLE_X, -CAM_ANGLE_Y, 0);
            var lightComponent = lightGameObject.AddComponent<Light>();
            lightComponent.type = LightType.Directional;
        }
    }
}
