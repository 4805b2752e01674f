using System.Collections.Generic;
using UnityEngine;

namespace WorldBuilder.UI
{
    /// <summary>
    /// Provides a list of Sprites and Textures. 
    /// </summary>
    [CreateAssetMenu(menuName = "Web World Builder/UI/Icon Provider")]
    public class IconProvider : ScriptableObject, IIconProvider
    {
        [System.Serializable]
        public class IconData
        {
            public string name;
            public Sprite icon;
        }
        [SerializeField]
        private List<IconData> m_IconList = new List<IconData>();
        /// <summary>
        /// This dictionary holds a reference to a sprite which was added to this provider in the inspector window.
        /// You should use the Add function to add new icons. Thereby all icons are consistently between multiple messages.
        /// </summary>
        private Dictionary<string, Sprite> m_Icons = new Dictionary<string, Sprite>();

        /// <summary>
        /// Duplicate or null names in the inspector list make Dictionary.Add throw here.
        /// </summary>
        private void OnEnable()
        {
            foreach (var data in m_IconList)
            {
                m_Icons.Add(data.name, data.icon);
            }
        }

        /// <summary>
        /// Keeps the first icon registered under a name. A later Add with the same name is ignored,
        /// not replaced.
        /// </summary>
        public void Add(string name, Sprite icon)
        {
            if (!m_Icons.ContainsKey(name))
                m_Icons.Add(name, icon);
        }

        /// <summary>
        /// Lookups are case-sensitive and return null for unknown names.
        /// </summary>
        public Sprite GetIconSpriteByName(string name)
        {
            if (m_Icons.TryGetValue(name, out Sprite icon))
            {
                return icon;
            }
            return null;
        }

        public Texture2D GetIconByName(string name)
        {
            // For a sprite packed into an atlas, this returns the whole atlas texture.
            if (m_Icons.TryGetValue(name, out Sprite icon))
            {
                return icon.texture;
            }
            return null;
        }

        /// <summary>
        /// Returns a new list on each call, in dictionary enumeration order.
        /// </summary>
        public List<string> GetIconNames()
        {
            List<string> iconNames = new List<string>();

            foreach(KeyValuePair<string, Sprite> pair in m_Icons){
                iconNames.Add(pair.Key);
            }

            return iconNames;
        }
    }
}
