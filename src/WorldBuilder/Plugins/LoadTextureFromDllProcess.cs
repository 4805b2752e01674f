using System.Collections;
using System.IO;
using System.Reflection;
using Daltavio.Processes;
using UnityEngine;

namespace WorldBuilder.Plugins
{
    /// <summary>Loads an image embedded in a plugin's DLL (a manifest resource) into a texture.</summary>
    public class LoadTextureFromDllProcess : Process
    {
        private readonly Assembly m_Assembly;
        private readonly string m_ResourceName;

        public Texture2D Result { get; private set; }

        public LoadTextureFromDllProcess(Assembly assembly, string manifestResourceName) : base("Load " + manifestResourceName)
        {
            m_Assembly = assembly;
            m_ResourceName = manifestResourceName;
        }

        protected override IEnumerator ProcessFunc()
        {
            // A null assembly gives a null stream, which using accepts, so it fails through the
            // same branch as a missing resource.
            using (Stream stream = m_Assembly?.GetManifestResourceStream(m_ResourceName))
            {
                if (stream == null)
                {
                    Debug.LogError("Embedded image not found: " + m_ResourceName);
                    m_Status = ProcessStatus.Faild;
                    yield break;
                }

                using (var memoryStream = new MemoryStream())
                {
                    stream.CopyTo(memoryStream);
                    // The 2×2 size is only a placeholder, because LoadImage resizes the texture to
                    // the decoded image. On a decode failure Result stays null.
                    var texture = new Texture2D(2, 2) { name = m_ResourceName };
                    if (texture.LoadImage(memoryStream.ToArray()))
                        Result = texture;
                    else
                        m_Status = ProcessStatus.Faild;
                }
            }
        }
    }
}
