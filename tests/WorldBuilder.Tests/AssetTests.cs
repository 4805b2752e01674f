using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using CyvaZo.Scripts.Serialization;
using Newtonsoft.Json;
using Scripts.Processes;
using Scripts.Serialization;
using WorldBuilder.Core.Processes;
using WorldBuilder.Plugins.Serialization;
using SkiaSharp;
using UnityEngine;
using WorldBuilder.AssetManagment;
using Xunit;

// Import images, audio, models, PDF pages and materials (AssetImport, through asset files and their load
// process); find assets written with their meta file in the asset database; save a location's asset archive and load it back.
[Collection("Player")]
public class AssetTests : IDisposable
{
	readonly string m_Folder = Directory.CreateTempSubdirectory("wb-assets-").FullName;
	readonly AssetImport m_Importer = new AssetImport();

	public AssetTests() => PlayerLoop.Reset(m_Folder);

	public void Dispose()
	{
		PlayerLoop.Reset();
		Directory.Delete(m_Folder, true);
	}

	class CoroutineHost : MonoBehaviour { }

	static void Run(IEnumerator routine)
	{
		bool done = false;
		new GameObject("host").AddComponent<CoroutineHost>().StartCoroutine(Wrap(routine, () => done = true));
		RunFramesUntil(() => done);
	}

	static IEnumerator Wrap(IEnumerator routine, Action onDone)
	{
		yield return routine;
		onDone();
	}

	internal static void RunFramesUntil(Func<bool> condition)
	{
		DateTime until = DateTime.Now.AddSeconds(30);
		while (!condition() && DateTime.Now < until) PlayerLoop.RunFrame();
		Assert.True(condition());
	}

	string Write(string name, byte[] data)
	{
		string path = Path.Combine(m_Folder, name);
		File.WriteAllBytes(path, data);
		return path;
	}

	internal static byte[] Encode(int width, int height, SKEncodedImageFormat format)
	{
		using var bitmap = new SKBitmap(width, height);
		bitmap.Erase(SKColors.Orange);
		return bitmap.Encode(format, 90).ToArray();
	}

	/// <summary>A Radiance HDR image: header, size line, then run-length encoded scanlines of RGBE (1, 0.5, 0.25) pixels.</summary>
	static byte[] Hdr(int width, int height)
	{
		var data = new List<byte>(Encoding.ASCII.GetBytes($"#?RADIANCE\nFORMAT=32-bit_rle_rgbe\n\n-Y {height} +X {width}\n"));
		for (int y = 0; y < height; y++)
		{
			data.AddRange(new byte[] { 2, 2, (byte)(width >> 8), (byte)width });
			foreach (byte component in new byte[] { 128, 64, 32, 129 }) data.AddRange(new byte[] { (byte)(128 + width), component });
		}
		return data.ToArray();
	}

	internal static byte[] Wav(int frequency, int samples)
	{
		var stream = new MemoryStream();
		var writer = new BinaryWriter(stream);
		writer.Write(Encoding.ASCII.GetBytes("RIFF")); writer.Write(36 + samples * 2); writer.Write(Encoding.ASCII.GetBytes("WAVEfmt "));
		writer.Write(16); writer.Write((short)1); writer.Write((short)1); writer.Write(frequency); writer.Write(frequency * 2); writer.Write((short)2); writer.Write((short)16);
		writer.Write(Encoding.ASCII.GetBytes("data")); writer.Write(samples * 2);
		for (int i = 0; i < samples; i++) writer.Write((short)(Math.Sin(i * 0.1) * 10000));
		return stream.ToArray();
	}

	/// <summary>A PDF with one empty page of 200 x 100 points.</summary>
	internal static byte[] OnePagePdf()
	{
		string[] objects =
		{
			"<< /Type /Catalog /Pages 2 0 R >>",
			"<< /Type /Pages /Kids [3 0 R] /Count 1 >>",
			"<< /Type /Page /Parent 2 0 R /MediaBox [0 0 200 100] >>"
		};
		var pdf = new StringBuilder("%PDF-1.4\n");
		var offsets = new List<int>();
		for (int i = 0; i < objects.Length; i++)
		{
			offsets.Add(pdf.Length);
			pdf.Append($"{i + 1} 0 obj\n{objects[i]}\nendobj\n");
		}
		int xref = pdf.Length;
		pdf.Append($"xref\n0 {objects.Length + 1}\n0000000000 65535 f \n");
		foreach (int offset in offsets) pdf.Append($"{offset:D10} 00000 n \n");
		pdf.Append($"trailer\n<< /Size {objects.Length + 1} /Root 1 0 R >>\nstartxref\n{xref}\n%%EOF\n");
		return Encoding.ASCII.GetBytes(pdf.ToString());
	}

	/// <summary>Packs files into an asset file with the import handler and loads it as an asset of the type.</summary>
	object ImportAndLoad(AssetTypes type, params string[] paths)
	{
		var metaData = new AssetMetaData();
		metaData.ChangeValues(Guid.NewGuid(), type, "Imported", "");
		string assetFile = Path.Combine(m_Folder, "Local", metaData.Id + ".wbb");
		Guid imported = Guid.Empty;
		AssetImportHandler.ImportAsset(null, type, assetFile, paths.ToList(), metaData.Id, id => imported = id);
		RunFramesUntil(() => imported == metaData.Id);

		var asset = new Asset(null, metaData, assetFile, null, null, null, new LoadLocalAssetProcess(metaData, null));
		asset.Load();
		RunFramesUntil(() => asset.IsLoaded);
		return asset.GetObject();
	}

	[Fact]
	public void AssetImport_imports_png_jpeg_webp_and_hdr_images_as_textures_of_their_size()
	{
		var images = new Dictionary<string, byte[]>
		{
			["a.png"] = Encode(5, 3, SKEncodedImageFormat.Png),
			["b.jpg"] = Encode(6, 4, SKEncodedImageFormat.Jpeg),
			["c.webp"] = Encode(7, 2, SKEncodedImageFormat.Webp),
			["d.hdr"] = Hdr(9, 2)
		};
		var sizes = images.Select(image =>
		{
			List<TextureFrame> frames = m_Importer.ImportImage(Write(image.Key, image.Value));
			Assert.Single(frames);
			return (frames[0].Texture.width, frames[0].Texture.height);
		}).ToList();

		Assert.Equal(new[] { (5, 3), (6, 4), (7, 2), (9, 2) }, sizes);
		Color hdrPixel = m_Importer.ImportImage(Path.Combine(m_Folder, "d.hdr"))[0].Texture.GetPixel(0, 0);
		Assert.Equal((1f, 0.5f), (hdrPixel.r, hdrPixel.g));
		Assert.Null(m_Importer.ImportImage(Write("e.gif", new byte[] { 1 })));
	}

	[Fact]
	public void AssetImport_turns_each_pdf_page_into_a_texture_frame()
	{
		List<TextureFrame> frames = null;
		Run(AssetImport.ConvertPDFToTextureFrames(Write("slides.pdf", OnePagePdf()), result => frames = result));

		TextureFrame page = Assert.Single(frames);
		Assert.Equal(0, page.PageNumber);
		Assert.True(page.Texture.width > page.Texture.height);
	}

	[Fact]
	public void Imported_audio_model_image_and_material_files_load_as_clip_gameobject_tree_texture_and_material()
	{
		var clip = (AudioClip)ImportAndLoad(AssetTypes.Audio, Write("tone.wav", Wav(8000, 4000)));
		Assert.Equal(0.5f, clip.length, 3);

		Write("box.mtl", Encoding.ASCII.GetBytes("newmtl red\nKd 1 0 0\n"));
		string obj = Write("box.obj", Encoding.ASCII.GetBytes(
			"mtllib box.mtl\no Quad\nusemtl red\nv 0 0 0\nv 1 0 0\nv 1 1 0\nv 0 1 0\nf 1 2 3 4\no Triangle\nv 0 0 1\nv 1 0 1\nv 0 1 1\nf 5 6 7\n"));
		var model = (GameObject)ImportAndLoad(AssetTypes.Model, obj, Path.Combine(m_Folder, "box.mtl"));
		Assert.Equal(new[] { "Quad", "Triangle" }, Enumerable.Range(0, model.transform.childCount).Select(i => model.transform.GetChild(i).name));
		UnityEngine.Mesh quad = model.transform.GetChild(0).GetComponent<MeshFilter>().mesh;
		Assert.Equal(4, quad.vertices.Length);
		Assert.Equal(6, quad.GetTriangles(0).Length);
		Assert.Equal(Color.red, model.transform.GetChild(0).GetComponent<MeshRenderer>().materials[0].GetColor("_BaseColor"));
		Assert.NotNull(model.transform.GetChild(1).GetComponent<MeshCollider>());

		var texture = (Texture2D)ImportAndLoad(AssetTypes.Image, Write("photo.png", Encode(4, 4, SKEncodedImageFormat.Png)));
		Assert.Equal(4, texture.width);

		// a material file as the material creator writes it
		var paint = new Material(Shader.Find("Universal Render Pipeline/Lit")) { color = new Color(0.2f, 0.4f, 0.6f, 0.5f) };
		string json = JsonConvert.SerializeObject(new WBMaterial(paint, MaterialHelper.SurfaceType.Transparent), new JsonSerializerSettings { Converters = { new ColorConverter(), new MaterialConverter(), new WBMaterialConverter() } });
		var material = (Material)ImportAndLoad(AssetTypes.CustomMaterial, Write("Paint", AssetFileHandler.EncodeString(json)));
		Assert.Equal((paint.color, 3000), (material.color, material.renderQueue));
	}

	[Fact]
	public void A_model_chosen_alone_is_packed_with_the_material_library_and_texture_it_names()
	{
		Write("wood.png", Encode(2, 2, SKEncodedImageFormat.Png));
		Write("crate.mtl", Encoding.ASCII.GetBytes("newmtl wood\nKd 1 0 0\nmap_Kd wood.png\n"));
		string obj = Write("crate.obj", Encoding.ASCII.GetBytes("mtllib crate.mtl\nusemtl wood\nv 0 0 0\nv 1 0 0\nv 0 1 0\nf 1 2 3\n"));

		Material material = ((GameObject)ImportAndLoad(AssetTypes.Model, obj)).GetComponentInChildren<MeshRenderer>(true).materials[0];

		Assert.Equal(Color.red, material.GetColor("_BaseColor"));
		Assert.Equal("wood", material.GetTexture("_BaseMap")?.name);
	}

	[Fact]
	public void An_asset_written_with_its_meta_file_is_found_in_the_asset_database_by_type_and_search_term()
	{
		var thumbnail = new Texture2D(8, 4);
		var metaData = new AssetMetaData();
		metaData.ChangeValues(Guid.NewGuid(), AssetTypes.Image, "Red Brick Wall", "Old bricks", null, new List<Thumbnail> { new Thumbnail(Thumbnail.ThumbnailType.Texture, thumbnail) });
		metaData.Origin.ChangeValues(AssetSourceTypes.LocalDisk, "Creator", null, null, null, null, "CC0");
		string metaPath = Path.Combine(m_Folder, "Local", metaData.Id + AssetMetaFileHandler.META_FILE_EXTENSION);
		AssetMetaFileHandler.Save(metaPath, metaData);

		AssetMetaData loaded = AssetMetaFileHandler.Load(metaPath);
		var sound = new AssetMetaData();
		sound.ChangeValues(Guid.NewGuid(), AssetTypes.WavSound, "Brick falling", "");
		var database = new GameObject("AssetDatabase").AddComponent<AssetDatabase>();
		database.AddAsset(new Asset(loaded));
		database.AddAsset(new Asset(sound));

		Asset found = Assert.Single(database.Search(new List<AssetTypes> { AssetTypes.Texture }, "brick"));
		Assert.Same(found, database.Search(metaData.Id));
		Assert.Equal(("Red Brick Wall", "CC0", 8), (found.MetaData.Name, found.MetaData.Origin.License, found.MetaData.Thumbnails[0].GetTextureThumbnail().width));
		Assert.Equal(2, database.Search(new List<AssetTypes> { AssetTypes.Image | AssetTypes.Audio }, "BRICK").Count);
		Assert.Empty(database.Search(new List<AssetTypes> { AssetTypes.Audio }, "wall"));
		Assert.True(database.IsDirty());
	}

	class TestAssetsProvider : IAssetsProvider
	{
		public string Name() => "TestAssetsProvider";
		public void Refresh() { }
	}

	[Fact]
	public void A_locations_asset_archive_is_saved_from_its_export_list_and_loaded_back_into_assets()
	{
		var database = new GameObject("AssetDatabase").AddComponent<AssetDatabase>();
		var exportList = new AssetExportList();
		foreach (var (type, file, data) in new[] { (AssetTypes.Image, "photo.png", Encode(3, 2, SKEncodedImageFormat.Png)), (AssetTypes.Audio, "tone.wav", Wav(8000, 800)) })
		{
			var metaData = new AssetMetaData();
			metaData.ChangeValues(Guid.NewGuid(), type, file, "");
			string assetFile = Path.Combine(m_Folder, metaData.Id + AssetFileHandler.ASSET_FILE_EXTENSION);
			AssetFileHandler.CreateWithBinary(assetFile, data, file);
			database.AddAsset(new Asset(new TestAssetsProvider(), metaData, assetFile, null, null, null, null));
			exportList.Assets.Add(new AssetExport { AssetType = type, AssetFilename = Path.GetFileName(assetFile), Guid = metaData.Id.ToString() });
		}
		string exportListFile = Write("Location.AssetExportListFile", Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(exportList, JsonSerializationHelper.CreateJsonSerializerSettings())));
		string archiveFile = Path.Combine(m_Folder, "Location.AssetArchiveFile");
		Directory.CreateDirectory(Path.Combine(Application.dataPath, "Resources", "BuiltInAssets"));
		File.WriteAllText(Path.Combine(Application.dataPath, "Resources", "BuiltInAssets", "BuiltInAssets.json"), "{\"m_Assets\":[]}");

		var save = new SaveAssetArchiveProcess(archiveFile, exportListFile);
		save.Start();
		RunFramesUntil(save.IsFinished);
		var load = new LoadAssetArchiveProcess(archiveFile, exportListFile, Path.Combine(m_Folder, "videos"));
		load.Start();
		RunFramesUntil(load.IsFinished);

		Assert.Equal(2, load.LoadedAssets.Count);
		Assert.Equal(2, ((Texture2D)load.LoadedAssets[exportList.Assets[0].Guid].Object).height);
		Assert.Equal(0.1f, ((AudioClip)load.LoadedAssets[exportList.Assets[1].Guid].Object).length, 3);
	}
}
