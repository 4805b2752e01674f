/*
 * Lists what the asset loading processes call to build objects from asset files. The methods that
 * return IEnumerator run as coroutines and hand their result to a callback; the others return it
 * at once.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace WorldBuilder.AssetManagment
{
    /// <summary>Turns the files of assets into their objects (implemented by AssetImport).</summary>
    public interface IAssetImporter
    {
        IEnumerator ImportAudioFromMemoryStream(MemoryStream ms, Action<AudioClip> callback, string filename);
        List<TextureFrame> ImportImage(Stream stream, string path);
        List<TextureFrame> ImportImage(string path);
        string ImportVideoFileUrl(string path);
        IEnumerator CreateTempPDFImages(string path, Action<List<string>> resultCallback);
        /// <summary>
        /// The callback's list holds the paths of the page images, and
        /// CreateTempFilesForImageSequenceProcess ignores its second value.
        /// </summary>
        IEnumerator CreateTempPowerPointImages(string path, Action<List<string>, string> resultCallback);
        GameObject ImportModel(Stream stream, string path);
        string ImportText(Stream stream);
        Material ImportCubemapMaterial(string path);
        Material ImportCubemapMaterial(Stream stream, string path);
        WBMaterial ImportMaterial(Stream stream, string path);
    }
}
