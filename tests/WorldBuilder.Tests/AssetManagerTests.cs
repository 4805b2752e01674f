using System.IO;
using System.IO.Compression;
using System.Linq;
using Newtonsoft.Json.Linq;
using SkiaSharp;
using Xunit;

// As a user runs it in an opened project: the asset manager lists the built-in assets; an image, a model
// (with a thumbnail), a PDF and a PowerPoint file (its slides made by the converter stand-in) are imported through the
// import panel (file dialogs answered on the console; a wrong file type is refused), get meta files and thumbnails in the
// project's asset folder and are found by search; each one's inspector shows its details; a material is created in the
// material creator and edited again; a script asset is created and one imported; an asset is renamed and one deleted.
public class AssetManagerTests : System.IDisposable
{
	readonly PlayerRun m_Run = new PlayerRun();

	/// <summary>
	/// xUnit makes a new instance for each test and disposes it afterwards, so each test plays in a
	/// PlayerRun of its own.
	/// </summary>
	public void Dispose() => m_Run.Dispose();

	[Fact]
	public void Assets_are_imported_found_inspected_and_created_in_the_asset_manager()
	{
		string project = Path.Combine(m_Run.Documents, "Projects", "Moon Base");
		string files = Directory.CreateDirectory(Path.Combine(m_Run.Home, "files")).FullName;
		Directory.CreateDirectory(project);
		File.WriteAllBytes(Path.Combine(files, "pic.png"), AssetTests.Encode(64, 48, SKEncodedImageFormat.Png));
		File.WriteAllBytes(Path.Combine(files, "other.png"), AssetTests.Encode(64, 48, SKEncodedImageFormat.Png)); // picked first, then replaced by pic.png: not imported
		// Offered to the image import before other.png; the panel refuses it, which the "can't be
		// chosen here" assertion checks.
		File.WriteAllBytes(Path.Combine(files, "tone.wav"), AssetTests.Wav(8000, 4000));
		File.WriteAllBytes(Path.Combine(files, "doc.pdf"), AssetTests.OnePagePdf());
		string scripts = Directory.CreateDirectory(Path.Combine(files, "Tools")).FullName;
		File.WriteAllText(Path.Combine(scripts, "Tool.cs"), "public class Tool { }");
		// Two slides, so the deck's inspector reaches "Image: 2 of 2" after two ArrowRight clicks.
		WritePresentation(Path.Combine(files, "deck.pptx"), "First", "Second");
		// a slide left by an earlier conversion of a three-slide deck.pptx is not taken
		string leftovers = Directory.CreateDirectory(Path.Combine(UnityEngine.Application.temporaryCachePath, "Temp", "deck")).FullName;
		// If this slide were taken, the deck would show three images instead of two.
		File.WriteAllBytes(Path.Combine(leftovers, "slide3.png"), AssetTests.Encode(4, 4, SKEncodedImageFormat.Png));
		// The vertices span 0..2 in x, 0..1 in y and 0..3 in z. The inspector shows this as width
		// 2.0 m, height 1.0 m and depth 3.0 m.
		File.WriteAllText(Path.Combine(files, "box.obj"), "o Box\nv 0 0 0\nv 2 0 0\nv 2 1 0\nv 0 1 3\nf 1 2 3\nf 1 3 4\n");
		// Opens the import panel, picks the type and runs the extra steps. It then answers the
		// last file dialog with path, clicks Import and waits. The file picked last is the one
		// imported, so files picked in more are replaced by it.
		string Import(string type, string path, string more = "") => $"click Import\nclick \"{type}:2\"\n{more}click ...:4\n{path}\nclick Import\nwait 1\n";

		// A path on a line of its own answers the file dialog opened just before it, and wait runs
		// virtual seconds of the player. The model import picks pic.png as its thumbnail.
		string output = m_Run.Play(m_Run.Login + $"click LoadButton\n{project}\nclick Ok\nwait 1\nclick OpenProjectButton\nwait 2\nclick AssetManager\n" +
			"dump AssetManagerParent\n" +
			Import("Image", Path.Combine(files, "pic.png"), $"click ...:4\n{Path.Combine(files, "tone.wav")}\nclick ...:4\n{Path.Combine(files, "other.png")}\ntype Name Picture\n") +
			Import("3D model", Path.Combine(files, "box.obj"), $"click ...:2\n{Path.Combine(files, "pic.png")}\n") +
			Import("Image sequence", Path.Combine(files, "doc.pdf")) + Import("Image sequence", Path.Combine(files, "deck.pptx")) +
			"type AssetSearchField pic\nkey enter\ndump AssetManagerParent\ntype AssetSearchField\nkey enter\n" +
			"click Picture\ndump PopupContent\nclick Ok\nwait 1\nclick box\ndump PopupContent\nclick Ok\nwait 1\n" +
			"click Silence\ndump PopupContent\nclick Ok\nwait 1\nclick doc\ndump PopupContent\nclick Ok\nwait 1\n" +
			"click deck\nclick ArrowRight\nclick ArrowRight\ndump PopupContent\nclick Ok\nwait 1\n" +
			"click MaterialCreatorButton\ntype sliderMetallicity 0.25\nclick Add\nwait 1\nkey enter\ntype AssetSearchField\nkey enter\n" +
			"click \"Edit Unnamed Material\"\nwait 1\ndump sliderMetallicity\ntype sliderMetallicity 0.75\nclick \"Save Changes\"\nwait 1\n" +
			"click Import\nclick Script:2\nclick \"New script\"\ntype \"Script Asset Name\" Greeter\nclick Create\nwait 1\n" +
			$"click Import\nclick Script:2\nclick \"Import scripts\"\nclick ...\n{scripts}\nclick Import\nwait 1\n" +
			$"type AssetSearchField\nkey enter\nclick \"Edit Picture\"\ntype Name Photo\nclick ...\n{Path.Combine(files, "pic.png")}\nclick Save\nwait 1\n" +
			"click \"Delete doc\"\ntype AssetSearchField o\nkey enter\ndump AssetManagerParent\n");

		// the built-in assets are listed; the wrong file type is refused; the imports are found by search
		Assert.Contains("Button #White \"White\"", output);
		Assert.Contains("Button #Silence \"Silence\"", output);
		Assert.Contains("tone.wav can't be chosen here", output);
		// Starts at the first search, which is for "pic". Up to the click on Picture it holds only
		// the filtered listing, where box must not appear.
		string found = output.Substring(output.IndexOf("key Return to TextField AssetSearchField"));
		Assert.Contains("Button #Picture", found);
		Assert.DoesNotContain("Button #box", found.Substring(0, found.IndexOf("clicked Button Picture")));

		// the inspectors' details (image size, model size, audio length, pages)
		Assert.Contains("Image size: \t64 x 48 px", output);
		Assert.Contains("Width: \t\t2.0 m\\nHeight: \t\t1.0 m\\nDepth: \t\t3.0 m", output);
		Assert.Contains("Length: \t\t0:01 min", output);
		Assert.Contains("Image: \t\t1 of 1", output);
		Assert.Contains("Image: \t\t2 of 2", output);
		Assert.DoesNotContain("[Exception]", output);

		// meta files with thumbnails (the image's own, the model's chosen one), the edited material, the script folders;
		// the deleted PDF has neither meta nor asset file
		string last = output.Substring(output.LastIndexOf("VisualElement #AssetManagerParent"));
		// The search "o" matches both Photo and doc, so doc's absence comes from the deletion. A
		// single Photo shows the rename left no second button.
		Assert.Single(System.Text.RegularExpressions.Regex.Matches(last, "Button #Photo "));
		Assert.DoesNotContain("Button #doc ", last);

		string local = Path.Combine(project, "Assets", "Local");
		var metas = Directory.GetFiles(local, "*.wbm").Select(file => JObject.Parse(File.ReadAllText(file))).ToList();
		JObject Meta(string name) => metas.Single(meta => (string)meta["Name"] == name);
		// Photo, box, deck, the material, Greeter and Tools. doc is deleted, and other.png and
		// tone.wav are never imported.
		Assert.Equal(6, metas.Count);
		Assert.NotEmpty(Meta("Photo")["Thumbnails"]);
		Assert.NotEmpty(Meta("box")["Thumbnails"]);
		// Shown when the material is opened again: the value it was created with, before it is
		// changed to 0.75.
		Assert.Contains("Slider #sliderMetallicity \"0.25\"", output);
		using (ZipArchive archive = ZipFile.OpenRead(Path.Combine(local, Meta("Unnamed Material")["Id"] + ".wbb")))
			Assert.Contains("\"Metallic\":0.75", new StreamReader(archive.Entries.Single().Open()).ReadToEnd());
		Assert.True(Directory.Exists(Path.Combine(local, (string)Meta("Greeter")["Id"])));
		Assert.True(File.Exists(Path.Combine(local, (string)Meta("Tools")["Id"], "Tool.cs")));
		// The two script assets are folders rather than .wbb files, so the 6 metas go with 4 .wbb
		// files.
		Assert.Equal(metas.Count, Directory.GetFiles(local, "*.wbb").Length + 2);
	}

	[Fact]
	public void A_new_material_does_not_take_the_texture_of_the_one_made_before_it_and_an_edited_one_keeps_its_texture()
	{
		string project = Path.Combine(m_Run.Documents, "Projects", "Moon Base"), picture = Path.Combine(m_Run.Home, "pic.png");
		Directory.CreateDirectory(project);
		File.WriteAllBytes(picture, AssetTests.Encode(4, 4, SKEncodedImageFormat.Png));

		// The first material takes Picture as its texture and is edited and saved without a
		// change. The second is added with no texture chosen.
		m_Run.Play(m_Run.Login + $"click LoadButton\n{project}\nclick Ok\nwait 1\nclick OpenProjectButton\nwait 2\nclick AssetManager\n" +
			$"click Import\nclick \"Image:2\"\nclick ...:4\n{picture}\ntype Name Picture\nclick Import\nwait 1\n" +
			"click MaterialCreatorButton\nselect .dropdown-field-fancy Picture\nclick Add\nwait 1\n" +
			"click \"Edit Unnamed Material\"\nwait 1\nclick \"Save Changes\"\nwait 1\nclick MaterialCreatorButton\nclick Add\nwait 1\n");

		var metas = Directory.GetFiles(Path.Combine(project, "Assets", "Local"), "*.wbm").Select(file => JObject.Parse(File.ReadAllText(file))).ToList();
		string Texture(JObject meta)
		{
			using ZipArchive archive = ZipFile.OpenRead(Path.Combine(project, "Assets", "Local", meta["Id"] + ".wbb"));
			return (string)JObject.Parse(new StreamReader(archive.Entries.Single().Open()).ReadToEnd())["TextureAssetGuid"];
		}
		string pictureId = (string)metas.Single(meta => (string)meta["Name"] == "Picture")["Id"];
		// OrderBy puts null before any string, so the material without a texture comes first.
		Assert.Equal(new[] { null, pictureId }, metas.Where(meta => (string)meta["Name"] == "Unnamed Material").Select(Texture).OrderBy(id => id));
	}

	/// <summary>A PowerPoint file whose slides hold the texts.</summary>
	static void WritePresentation(string path, params string[] texts)
	{
		using ZipArchive zip = ZipFile.Open(path, ZipArchiveMode.Create);
		void Add(string name, string xml) { using var writer = new StreamWriter(zip.CreateEntry(name).Open()); writer.Write(xml); }
		const string p = "xmlns:p=\"http://schemas.openxmlformats.org/presentationml/2006/main\"", r = "xmlns:r=\"http://schemas.openxmlformats.org/officeDocument/2006/relationships\"";
		// Slide i is rId{i} here and slides/slide{i}.xml in the relationships. The texts' order is
		// therefore the slide order, numbered from 0.
		Add("ppt/presentation.xml", $"<p:presentation {p} {r}><p:sldIdLst>{string.Concat(texts.Select((_, i) => $"<p:sldId r:id=\"rId{i}\"/>"))}</p:sldIdLst></p:presentation>");
		Add("ppt/_rels/presentation.xml.rels", "<Relationships xmlns=\"http://schemas.openxmlformats.org/package/2006/relationships\">" +
			string.Concat(texts.Select((_, i) => $"<Relationship Id=\"rId{i}\" Target=\"slides/slide{i}.xml\"/>")) + "</Relationships>");
		for (int i = 0; i < texts.Length; i++)
			Add($"ppt/slides/slide{i}.xml", $"<p:sld {p} xmlns:a=\"http://schemas.openxmlformats.org/drawingml/2006/main\"><a:p><a:r><a:t>{texts[i]}</a:t></a:r></a:p></p:sld>");
	}
}
