using System;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using UnityEngine;

namespace WorldBuilder.AssetManagment
{
    /// <summary>
    /// A preview of an asset: an image (kept in the meta file as PNG data) or the path of a video.
    /// </summary>
    public class Thumbnail
    {
        /// <summary>
        /// The aliases share the values 0 and 1, so the saved value does not depend on which name
        /// was used.
        /// </summary>
        public enum ThumbnailType
        {
            Texture = 0,
            IMAGE = Texture,
            Video = 1,
            VideoUrl = Video
        }

        [JsonProperty("Type")] private ThumbnailType m_Type;
        [JsonProperty("VideoFilePath")] private string m_VideoFilePath;
        /// <summary>
        /// The PNG data as text. It is written only in OnSerializing and read back lazily.
        /// </summary>
        [JsonProperty("Texture")] private string m_TextureData;

        [JsonIgnore] private Texture2D m_Texture;

        [JsonIgnore] public ThumbnailType Type => m_Type;

        /// <summary>
        /// The parameterless constructor lets Json.NET fill the JsonProperty fields.
        /// </summary>
        [JsonConstructor]
        private Thumbnail()
        {
        }

        public Thumbnail(ThumbnailType type, string url)
        {
            m_Type = type;
            m_VideoFilePath = url;
        }

        public Thumbnail(ThumbnailType type, Texture2D texture)
        {
            m_Type = type;
            m_Texture = texture;
        }

        public Texture2D GetTextureThumbnail()
        {
            // The texture is decoded once, on first request. A thumbnail built from a texture has
            // no data and returns its texture directly.
            if (m_Texture == null && !string.IsNullOrEmpty(m_TextureData))
                LoadTexture();
            return m_Texture;
        }

        public string GetVideoFilePath()
        {
            return m_VideoFilePath;
        }

        /// <summary>Creates the texture from the PNG data read from the meta file.</summary>
        public void LoadTexture()
        {
            m_Texture = AssetMetaData.DecodeTexture(m_TextureData);
        }

        [OnSerializing]
        private void OnSerializing(StreamingContext context)
        {
            // Only texture thumbnails get data; a video thumbnail keeps just its path.
            if (m_Texture != null)
                m_TextureData = AssetMetaData.EncodeTexture(m_Texture);
        }
    }
}
