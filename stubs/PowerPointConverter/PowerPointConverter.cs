// Stand-in of the PowerPoint converter program that AssetImport.CreateTempPowerPointImagesExternal starts (the original
// renders the slides with PowerPoint; see README, "Stand-ins"): `PowerPointConverter.exe <file.pptx> <export folder>`
// writes one PNG a slide (slide1.png, slide2.png, ... in the presentation's order), a white 1280 x 720 page with the
// slide's text lines, and prints what it wrote.
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Xml.Linq;
using SkiaSharp;

public static class PowerPointConverter
{
	static readonly XNamespace Presentation = "http://schemas.openxmlformats.org/presentationml/2006/main";
	static readonly XNamespace Drawing = "http://schemas.openxmlformats.org/drawingml/2006/main";
	static readonly XNamespace Relationships = "http://schemas.openxmlformats.org/officeDocument/2006/relationships";

	public static int Main(string[] args)
	{
		if (args.Length < 2)
		{
			Console.Error.WriteLine("usage: PowerPointConverter.exe <file.pptx> <export folder>");
			return 2;
		}
		try
		{
			using ZipArchive presentation = ZipFile.OpenRead(args[0]);
			Directory.CreateDirectory(args[1]);
			string[] slides = SlidePaths(presentation);
			for (int i = 0; i < slides.Length; i++)
			{
				XDocument slide = XDocument.Load(presentation.GetEntry(slides[i]).Open());
				string[] lines = slide.Descendants(Drawing + "p").Select(p => string.Concat(p.Descendants(Drawing + "t").Select(t => t.Value))).Where(l => l.Length > 0).ToArray();
				string file = Path.Combine(args[1], "slide" + (i + 1) + ".png");
				WritePage(file, lines);
				Console.WriteLine(file);
			}
			return 0;
		}
		catch (Exception exception) when (exception is IOException || exception is InvalidDataException || exception is System.Xml.XmlException || exception is NullReferenceException)
		{
			Console.Error.WriteLine("Can't convert " + args[0] + ": " + exception.Message);
			return 1;
		}
	}

	/// <summary>The slides' parts in the order the presentation lists them (ppt/presentation.xml and its relationships).</summary>
	static string[] SlidePaths(ZipArchive presentation)
	{
		XDocument main = XDocument.Load(presentation.GetEntry("ppt/presentation.xml").Open());
		XDocument relations = XDocument.Load(presentation.GetEntry("ppt/_rels/presentation.xml.rels").Open());
		return main.Descendants(Presentation + "sldId")
			.Select(id => (string)id.Attribute(Relationships + "id"))
			.Select(rid => (string)relations.Root.Elements().First(r => (string)r.Attribute("Id") == rid).Attribute("Target"))
			.Select(target => "ppt/" + target.TrimStart('/').Replace("ppt/", ""))
			.ToArray();
	}

	static void WritePage(string file, string[] lines)
	{
		using var bitmap = new SKBitmap(1280, 720);
		using var canvas = new SKCanvas(bitmap);
		using var font = new SKFont(SKTypeface.Default, 40);
		using var paint = new SKPaint { Color = SKColors.Black, IsAntialias = true };
		canvas.Clear(SKColors.White);
		for (int i = 0; i < lines.Length; i++)
			canvas.DrawText(lines[i], 60, 100 + i * 60, font, paint);
		using FileStream stream = File.Create(file);
		bitmap.Encode(stream, SKEncodedImageFormat.Png, 100);
	}
}
