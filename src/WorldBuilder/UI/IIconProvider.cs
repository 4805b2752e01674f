/*
 * Contract for named icons: add a Sprite under a name, get it back as Sprite or Texture2D, and
 * list the names.
 */
using System.Collections.Generic;
using UnityEngine;

namespace WorldBuilder.UI
{
    /// <summary>
    /// Icons by name.
    /// </summary>
    public interface IIconProvider
    {
        void Add(string name, Sprite icon);
        Sprite GetIconSpriteByName(string name);
        Texture2D GetIconByName(string name);
        List<string> GetIconNames();
    }
}
