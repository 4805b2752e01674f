/*
 * Shows one texture asset on the screen; the guid is stored as text and resolved to a Texture2D
 * when set and after loading.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

namespace WorldBuilder.Core.Components
{
    /// <summary>A screen showing an image asset.</summary>
    public class ImageScreenData : ScreenData
    {
        [JsonProperty("ImageAssetGuid")] private string m_ImageAssetGuid = "";
        [JsonIgnore] public string ImageAssetGuid => m_ImageAssetGuid;

        public override List<string> GetAssetReferences()
        {
            return Guid.TryParse(m_ImageAssetGuid, out Guid id) && id != Guid.Empty ? new List<string> { m_ImageAssetGuid } : null;
        }

        public override void AfterDeserialization()
        {
            base.AfterDeserialization();
            // An unparsable or unknown guid gives null, which clears the texture; SetScreenTexture
            // then keeps the previous aspect ratio.
            SetScreenTexture(GetObjectFromAssetGuid<Texture2D>(m_ImageAssetGuid));
        }

        public void SetImage(Guid imageAssetGuid)
        {
            m_ImageAssetGuid = imageAssetGuid.ToString();
            SetScreenTexture(GetObjectFromAssetGuid<Texture2D>(imageAssetGuid));
        }
    }
}
