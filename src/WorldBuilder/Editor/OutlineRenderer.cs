/*
 * Each frame, draws the meshes of the selected objects with an outline material into an offscreen
 * texture through a dedicated camera, and exposes that texture as OutlineTexture. The texture
 * follows the screen size: when the width or height changes, the old texture is destroyed and a
 * new one is assigned as the camera's target.
 */
using System.ComponentModel;
using UnityEngine;
using UnityEngine.Rendering;

namespace WorldBuilder.Editor
{
    public class OutlineRenderer : MonoBehaviour
    {
        [SerializeField]
        private Camera m_Camera;

        [SerializeField]
        private Material m_OutlineMat;

        [SerializeField]
        private WorldEditor m_WorldEditor;

        private RenderTexture m_RenderTexture;

        public RenderTexture OutlineTexture { get { return m_RenderTexture; } }

        private void LateUpdate()
        {
            // Setting the camera on the render parameters limits the queued draws to m_Camera,
            // which is then rendered manually at the end of the frame.
            RenderParams renderParams = new RenderParams(m_OutlineMat);
            renderParams.camera = m_Camera;
            renderParams.layer = 8;
            if(m_RenderTexture == null || m_RenderTexture.width != Screen.width || m_RenderTexture.height != Screen.height)
            {
                if (m_RenderTexture != null)
                {
                    Destroy(m_RenderTexture);
                }
                m_RenderTexture = new RenderTexture(Screen.width, Screen.height, 0, RenderTextureFormat.ARGB32);
                m_RenderTexture.filterMode = FilterMode.Point;
                m_RenderTexture.antiAliasing = 1;
                m_RenderTexture.autoGenerateMips = false;
                m_RenderTexture.depth = 0;
                m_RenderTexture.wrapMode = TextureWrapMode.Clamp;
                m_Camera.targetTexture = m_RenderTexture;
            }


            foreach (WorldEditor.SelectedObject selectedObject in m_WorldEditor.SelectedGameObjects)
            {
                GameObject g = selectedObject.gameObject;
                MeshFilter mesh = g.GetComponent<MeshFilter>();
                // Selected objects without a MeshFilter get no outline.
                if (mesh == null)
                {
                    continue;
                }

                Mesh m = mesh.mesh;

                Transform transform = g.transform;
                Matrix4x4 m4 = Matrix4x4.TRS(transform.position, transform.rotation, transform.localScale);
                // Each submesh is queued separately so that meshes with several submeshes are
                // outlined in full.
                for (int i = 0; i < m.subMeshCount; i++)
                {
                    Graphics.RenderMesh(ref renderParams, m, i, m4);
                }

            }
            m_Camera.Render();
        }
    }
}
