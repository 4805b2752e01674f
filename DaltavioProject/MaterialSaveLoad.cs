/*
 * Holds a material's Guid, name, color, metallicity and smoothness and writes them out as two
 * files named after the Guid. One is a ".wbb" file made from this object's JSON, and the other is
 * a ".wbm" metadata file. The two files stay paired only while Guid is unchanged between the two
 * saves.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Text;
using UnityEngine;
using WorldBuilder.AssetManagment;
using WorldBuilder.Plugins;
using WorldBuilder.Serialization;

public class MaterialSaveLoad
{
    public Guid Guid;
    public string Name;
    public Color Color;
    public float Metallicity;
    public float Smoothness;

    public void SetNewGuid()
    {
        Guid = Guid.NewGuid();
    }

    // metadata + saving workflow
    // SAVE
    public void SaveToZipFile(string path)
    {
        // Create data 

        string materialJson = JsonUtility.ToJson(this, true);
        byte[] materialJsonData = Encoding.UTF8.GetBytes(materialJson);

        // create zipfile name

        string r = Guid.ToString();
        // For a folder path "Assets", the data goes to "Assets/<guid>.wbb", and the Guid string is
        // also passed as the entry name.
        string zipFileName = Path.Combine(path, r + ".wbb");

        AssetFileHandler.CreateWithBinary(zipFileName, materialJsonData, r);
    }

    public void SaveMetaData(string path, IReferenceProvider referenceProvider)
    {
        var metaData = new AssetMetaData();
        var thumbnails = new List<Thumbnail>();

        // The metadata uses the Material asset type, a fixed description and an empty thumbnail
        // list.
        metaData.ChangeValues(Guid, AssetTypes.Material, Name, "Material Created with Material Creator", null, thumbnails, null);

        string metadataFilePath = Path.Combine(path, Guid.ToString() + ".wbm");

        AssetMetaFileHandler.Save(metadataFilePath, metaData);
    }
}
