/*
 * Tests the CALRINOR plugin end to end against one CALRINORBackend object, which a module
 * initializer creates and whose URL it puts into CALRINOR_URL. CALRINORTests calls the plugin's
 * request processes directly: each test registers an account under a random e-mail, logs in, and
 * pumps PlayerLoop frames until each process finishes. CALRINORPlayerTests instead scripts the
 * player through PlayerRun.Play with newline-separated commands, then checks the dumped UI text
 * and the files written under the run's Documents folder. Both classes put products and orders
 * straight into the shared backend and key their checks to GUIDs and e-mails they created
 * themselves.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using CyvaZo.AccountManagment;
using Daltavio.Processes;
using EllaRa.AccountManagment;
using EllaRa.BackendCalls;
using UnityEngine;
using Xunit;

// The CALRINOR plugin's backend (its stand-in, on a free port) for the whole test run: CALRINOR_URL points the plugin
// at it before any plugin type reads it, so that no test reaches the marketplace host the code names.
static class CALRINORBackendForTests
{
	/// <summary>
	/// Set once, at module initialization, and read by both test classes and by the export tests,
	/// so every test talks to the same backend object.
	/// </summary>
	public static CALRINORBackend Backend;

	/// <summary>
	/// A module initializer runs before any other code in the test assembly. The environment
	/// variable is therefore set before any plugin type can read it.
	/// </summary>
	[ModuleInitializer]
	internal static void Start()
	{
		// The Url read on the next line comes from the constructed backend, not from the port
		// argument passed here.
		Backend = new CALRINORBackend(0);
		Environment.SetEnvironmentVariable("CALRINOR_URL", Backend.Url);
	}
}

// The CALRINOR backend through the plugin's request classes: an account and its token; products and their files;
// the purchase list, which holds only what an order adds.
[Collection("Player")]
public class CALRINORTests : IDisposable
{
	/// <summary>
	/// xUnit builds a new instance for each test, so each test gets its own temporary folder and
	/// its own e-mail.
	/// </summary>
	readonly string m_Folder = Directory.CreateTempSubdirectory("wb-calrinor-").FullName;
	readonly CALRINORBackend m_Backend = CALRINORBackendForTests.Backend;
	/// <summary>
	/// The e-mail is unique per test because the backend is shared; with a fixed address, the
	/// second test to register would get the "exists" refusal.
	/// </summary>
	readonly string m_Email = Guid.NewGuid().ToString("N") + "@example.org";

	/// <summary>
	/// PlayerLoop is called statically, so its state is shared; the Player collection keeps tests
	/// in this collection from running in parallel with each other over it.
	/// </summary>
	public CALRINORTests() => PlayerLoop.Reset(m_Folder);

	public void Dispose()
	{
		// The loop is reset to its default before the test's folder is deleted.
		PlayerLoop.Reset();
		Directory.Delete(m_Folder, true);
	}

	/// <summary>
	/// Returns the same process it was given, so callers can read Status and result properties such
	/// as ProductGuid or FileId after the run.
	/// </summary>
	static T Run<T>(T process) where T : Process
	{
		process.Start();
		// The 30-second wall-clock limit turns a hung request into a failed assertion rather than
		// a test that never ends.
		DateTime until = DateTime.Now.AddSeconds(30);
		while (!process.IsFinished() && DateTime.Now < until) PlayerLoop.RunFrame();
		// Checked after the loop: a process that is still unfinished after 30 seconds fails here,
		// whatever its Status says.
		Assert.True(process.IsFinished());
		return process;
	}

	/// <summary>
	/// Both steps must succeed. Later calls depend on the login having set the token and
	/// CALRINORCommunicationSettings.UserId.
	/// </summary>
	void LogIn()
	{
		Assert.Equal(Process.ProcessStatus.Success, Run(new CreateAccountProcess("Ada", "Lovelace", m_Email, "secret")).Status);
		Assert.Equal(Process.ProcessStatus.Success, Run(new LoginWebRequestProcess(m_Email, "secret")).Status);
	}

	[Fact]
	public void An_account_is_created_once_and_its_token_refused_after_logout()
	{
		LogIn();
		// Registering the same e-mail again, even with another password, must fail. Faild is the
		// enum member's name as it stands.
		CreateAccountProcess twice = Run(new CreateAccountProcess("Ada", "Lovelace", m_Email, "other"));
		Assert.Equal(Process.ProcessStatus.Faild, twice.Status);
		Assert.Contains("exists", twice.ResultMessage);

		// A UserId of -1 would mean the login never filled it in.
		Assert.NotEqual(-1, CALRINORCommunicationSettings.UserId);
		// The same request is made before and after logout: it succeeds while the token is valid
		// and fails once logout has taken effect.
		Assert.Equal(Process.ProcessStatus.Success, Run(new CALRINORPurchasedItemsProcess("Purchases")).Status);
		Assert.Equal(Process.ProcessStatus.Success, Run(new LogoutWebRequestProcess()).Status);
		Assert.Equal(Process.ProcessStatus.Faild, Run(new CALRINORPurchasedItemsProcess("Purchases")).Status);
	}

	[Fact]
	public void A_product_is_created_renamed_and_its_uploaded_file_deleted()
	{
		LogIn();
		var details = new CALRINOR_NewProductDetails() { ownerId = CALRINORCommunicationSettings.UserId, productTypeId = 1, name = "World", shortDescription = "A world", fullDescription = "A world", vendorId = 1, categories = new[] { 10, 14 } };
		// Two identifiers are in play: the GUID addresses detail and patch requests, while the
		// numeric ProductDetail.id is what the upload and the patch take as the product id.
		string guid = Run(new CALRINORCreateProductProcess(details)).ProductGuid;
		CALRINORProductDetailProcess detail = Run(new CALRINORProductDetailProcess(guid));
		Assert.Equal("World", detail.ProductDetail.name[0].value);

		string path = Path.Combine(m_Folder, "world.vrml");
		File.WriteAllText(path, "#VRML V2.0 utf8");
		CALRINORUploadFileProcess upload = Run(new CALRINORUploadFileProcess(path, detail.ProductDetail.id, 8));
		Assert.Equal(Process.ProcessStatus.Success, upload.Status);
		// The patch replaces the categories with 16 only and links the uploaded file through its
		// numeric FileId. The later detail check expects exactly that file and that category.
		var rename = new CALRINOR_PatchProductDetails() { name = "Renamed", shortDescription = "Short", fullDescription = "Full", categories = new[] { 16 }, fileIds = new[] { upload.FileId } };
		Assert.Equal(Process.ProcessStatus.Success, Run(new CALRINORPatchProductProcess(guid, detail.ProductDetail.id, rename)).Status);

		detail = Run(new CALRINORProductDetailProcess(guid));
		// A single tuple comparison checks name, short description and the only category together.
		Assert.Equal(("Renamed", "Short", 16), (detail.ProductDetail.name[0].value, detail.ProductDetail.shortDescription[0].value, detail.ProductDetail.categories.Single()));
		Assert.Equal("world.vrml", detail.ProductDetail.files.Single().originalFilename);
		// The stored bytes are read straight from the backend, which shows the upload carried the
		// file's content unchanged, not just its name.
		Assert.Equal("#VRML V2.0 utf8", Encoding.UTF8.GetString(m_Backend.FilesOf(guid).Single().Bytes));

		// Deleting takes the file's GUID, not the numeric FileId that the patch used.
		Assert.Equal(Process.ProcessStatus.Success, Run(new CALRINORDeleteFileProcess(upload.FileGuid)).Status);
		Assert.Empty(Run(new CALRINORProductDetailProcess(guid)).ProductDetail.files);
	}

	[Fact]
	public void The_purchase_list_holds_only_what_an_order_adds()
	{
		LogIn();
		// AddProduct alone puts a product in the backend without an order, so the purchase list
		// must still be empty on the next line.
		string guid = m_Backend.AddProduct("Chair", "A chair", new[] { 10, 11 }, new[] { ("chair.obj", Encoding.UTF8.GetBytes("v 0 0 0"), (int)CALRINORFileContentTypes.CAD) });
		Assert.Empty(Run(new CALRINORPurchasedItemsProcess("Purchases")).OrderItems);

		// Only after AddOrder for this account's e-mail does the product appear, with its name,
		// GUID and file.
		m_Backend.AddOrder(m_Email, guid);
		CALRINORPurchasedItemsProcess.OrderItem item = Run(new CALRINORPurchasedItemsProcess("Purchases")).OrderItems.Single();
		Assert.Equal(("Chair", guid, "chair.obj"), (item.name, item.productGuid, item.files.Single().originalFilename));
	}
}

// The CALRINOR plugin as a user runs it: the player with the CALRINOR plugin, its windows and the projects screen.
public class CALRINORPlayerTests : IDisposable
{
	readonly PlayerRun m_Run = new PlayerRun();

	public void Dispose() => m_Run.Dispose();

	[Fact]
	public void A_wrong_password_is_refused_an_account_created_and_logged_in_with_logged_out_and_a_password_reset_sent()
	{
		string email = Guid.NewGuid().ToString("N") + "@example.org";
		// The first attempt uses the run's own account with a wrong password. The rest registers a
		// new e-mail, logs in with it, logs out and requests a password reset for it.
		string output = m_Run.Play($"type LoginEmail {m_Run.Email}\ntype LoginPassword wrong\nclick LoginButton\ndump PopupText\nclick Ok\n" +
			$"click CreateAccountButton\ntype CreateAccountFirstName Ada\ntype CreateAccountLastName Lovelace\ntype CreateAccountEmail {email}\n" +
			"type CreateAccountPassword secret\ntoggle CreateAccountAcceptTerms\nclick CreateAccountSubmitButton\nclick Ok\n" +
			"type LoginPassword secret\nclick LoginButton\ndump ProjectsHUBScreen\nclick ProfileButton\nclick Logout\nwait 2\ndump LoginWindow\n" +
			$"click ForgotPasswordButton\ntype ResetPasswordEmail {email}\nclick ResetPasswordButton\n");

		Assert.Contains("#PopupText \"<line-height=120%>Wrong e-mail address or password.", output);
		// Order checks through IndexOf: the LoadButton must appear in the dump after the "Logged
		// in as" line, and the LoginButton after the logout click.
		int loggedIn = output.IndexOf("Logged in as: " + email);
		Assert.True(output.IndexOf("Button #LoadButton", loggedIn) > loggedIn);
		Assert.True(output.IndexOf("#LoginButton", output.IndexOf("clicked Button Logout")) > 0);
		// The backend records each reset request's e-mail, which is checked here.
		Assert.Contains(email, CALRINORBackendForTests.Backend.PasswordResets);
	}

	[Fact]
	public void A_purchased_template_is_offered_on_the_create_project_screen_and_a_project_created_from_it()
	{
		// The archive is disposed before zip.ToArray() so the zip is complete; leaveOpen true
		// keeps the MemoryStream usable after that.
		var zip = new MemoryStream();
		using (var archive = new ZipArchive(zip, ZipArchiveMode.Create, true))
			using (var writer = new StreamWriter(archive.CreateEntry("Project/Locations/Crater/LocationData.json").Open()))
				writer.Write("{\"LocationName\": \"Crater\"}");
		// The template file is stored with content type 0.
		string guid = CALRINORBackendForTests.Backend.AddProduct("Moon Base", "A moon base with a crater.", new[] { 15 }, new[] { ("MoonBase.zip", zip.ToArray(), 0) });
		CALRINORBackendForTests.Backend.AddOrder(m_Run.Email, guid);

		string output = m_Run.Play(m_Run.Login + "click CreateProjectButton\nwait 2\ndump TemplateSelectionScrollView\nclick TemplateSelectionButton:2\n"
			+ "type ProjectNameTextField Moon\nclick CreateButton\nwait 2\n");

		// The template's title label shows the product GUID, not its name.
		Assert.Contains($"Label #TitleLabel \"{guid}\"", output);
		Assert.Contains("Label #DescriptionLabel \"A moon base with a crater.\"", output);
		// The zip's leading Project/ folder is dropped. Project/Locations/Crater/LocationData.json
		// ends up as Projects/Moon/Locations/Crater/LocationData.json.
		Assert.True(File.Exists(Path.Combine(m_Run.Documents, "Projects", "Moon", "Locations", "Crater", "LocationData.json")));
	}

	[Fact]
	public void The_theme_plugin_applies_its_theme_and_locks_the_theme_selection()
	{
		// Only the theme plugin's effects are checked: the log line naming the theme, and a
		// settings page that has a Tools button but no Themes button.
		string output = m_Run.Play(m_Run.Login + "click CreateProjectButton\nwait 2\ntype ProjectNameTextField Moon\nclick CreateButton\nwait 2\nclick Settings\ndump SettingsPage\n");

		Assert.Contains("Custom theme loaded: CALRINORTheme", output);
		Assert.Contains("Button \"Tools\"", output);
		Assert.DoesNotContain("Button \"Themes\"", output);
	}

	// The files a wizard run selected before come back from the project's Config.json (the player has no drag and drop).
	[Fact]
	public void The_AR_app_wizard_runs_at_project_open_and_creates_the_product_with_the_config_of_the_selected_files()
	{
		CALRINORBackend backend = CALRINORBackendForTests.Backend;
		// The talk is bought by the run's account, so its PDF is among the files the wizard can
		// list.
		string talk = backend.AddProduct("Talk", "A talk", new[] { 10, 11 }, new[] { ("talk.pdf", Encoding.UTF8.GetBytes("%PDF-1.4"), (int)CALRINORFileContentTypes.ThirdPartyDocuments) });
		backend.AddOrder(m_Run.Email, talk);
		string project = Path.Combine(m_Run.Documents, "Projects", "AR");
		Directory.CreateDirectory(Path.Combine(project, "Locations", "Main"));
		File.WriteAllText(Path.Combine(project, "Locations", "Main", "LocationData.json"), "{\"LocationName\": \"Main\"}");
		// WizardsToRunAtOpen names the wizard the project opens with; Config.json holds the URL
		// the wizard reads back as the earlier selection.
		File.WriteAllText(Path.Combine(project, "builderProjectSettings.json"), "{\"WizardsToRunAtOpen\":[\"CALRINOR_DALNOREN_ArAppWizard\"]}");
		// The URL has the form backend Url + micro_file/file/ + the stored file's GUID. The
		// uploaded Config.json must contain it unchanged.
		string url = backend.Url + "micro_file/file/" + backend.FilesOf(talk).Single().Guid;
		File.WriteAllText(Path.Combine(project, "Config.json"), $"{{\"PresentationsUrl\":\"{url}\"}}");

		string output = m_Run.Play(m_Run.Login + $"click LoadButton\n{project}\nclick Ok\nclick OpenProjectButton\nwait 3\n"
			+ "type \"Product Name: \" Moon AR\ntype \"Description Short: \" An AR talk\nclick \"Create/Update\"\nwait 2\nclick Ok\n"
			+ "dump CALRINOR_DALNOREN_ArAppWizardWindow\nclick Close\nwait 2\ndump ProjectsHUBScreen\n");

		// The wizard writes the GUID of the product it created into projectSettings.json under
		// CALRINOR_PRODUCT_GUID.
		string guid = Newtonsoft.Json.Linq.JObject.Parse(File.ReadAllText(Path.Combine(project, "projectSettings.json")))["CALRINOR_PRODUCT_GUID"].ToString();
		Assert.Equal(("Moon AR", "An AR talk"), (backend.FindProduct(guid).Name, backend.FindProduct(guid).ShortDescription));
		// Single also checks that the new product has exactly one file.
		CALRINORBackend.StoredFile config = backend.FilesOf(guid).Single();
		Assert.Equal("Config.json", config.Name);
		Assert.Contains(url, Encoding.UTF8.GetString(config.Bytes));
		Assert.Contains("Label \"talk.pdf\"", output);
		// After Create/Update and Close, the projects screen with its LoadButton must be dumped.
		Assert.True(output.IndexOf("Button #LoadButton", output.IndexOf("Create/Update")) > 0);
	}

	[Fact]
	public void A_purchased_image_is_downloaded_into_the_project_and_listed_as_an_asset()
	{
		// A 2x2 texture encoded to PNG gives real image bytes for the comparison below.
		byte[] png = new Texture2D(2, 2).EncodeToPNG();
		string guid = CALRINORBackendForTests.Backend.AddProduct("Poster", "A poster", new[] { 10 }, new[] { ("poster.png", png, (int)CALRINORFileContentTypes.Image) });
		CALRINORBackendForTests.Backend.AddOrder(m_Run.Email, guid);

		string output = m_Run.Play(m_Run.Login + "click CreateProjectButton\nwait 2\ntype ProjectNameTextField Moon\nclick CreateButton\nwait 2\n"
			+ "click AssetManager\nwait 3\nclick \"Image\"\ndump AssetManagerParent\n");

		string assets = Path.Combine(m_Run.Documents, "Projects", "Moon", "Assets");
		// The downloaded file is named after the stored file's GUID, while the .wbm entry under
		// CALRINOR is named after the product GUID.
		string file = CALRINORBackendForTests.Backend.FilesOf(guid).Single().Guid + ".png";
		Assert.Equal(png, File.ReadAllBytes(Path.Combine(assets, "Products", file)));
		Assert.True(File.Exists(Path.Combine(assets, "CALRINOR", guid + ".wbm")));
		Assert.Contains("Button #Poster \"Poster\"", output);
	}

	// Account one buys a poster and a template, account two a map and another template; two logs in after one logs out.
	[Fact]
	public void Each_opened_project_gets_the_purchases_and_each_login_the_templates_of_the_account_logged_in()
	{
		CALRINORBackend backend = CALRINORBackendForTests.Backend;
		using PlayerRun two = new PlayerRun();
		byte[] png = new Texture2D(2, 2).EncodeToPNG();
		// Each call adds a product that uses its name as description, with one file, and orders it
		// for the given e-mail.
		string Product(string email, string name, int category, string file, byte[] bytes, int contentType)
		{
			string guid = backend.AddProduct(name, name, new[] { category }, new[] { (file, bytes, contentType) });
			backend.AddOrder(email, guid);
			return guid;
		}
		var zip = new MemoryStream();
		using (var archive = new ZipArchive(zip, ZipArchiveMode.Create, true))
			using (var writer = new StreamWriter(archive.CreateEntry("Project/Locations/Main/LocationData.json").Open()))
				writer.Write("{\"LocationName\": \"Main\"}");
		string poster = Product(m_Run.Email, "Poster", 10, "poster.png", png, (int)CALRINORFileContentTypes.Image);
		string map = Product(two.Email, "Map", 10, "map.png", png, (int)CALRINORFileContentTypes.Image);
		string moon = Product(m_Run.Email, "Moon", 15, "Moon.zip", zip.ToArray(), 0);
		string mars = Product(two.Email, "Mars", 15, "Mars.zip", zip.ToArray(), 0);

		// {0} is the project name. Each creation dumps the template list, which the later split
		// checks.
		string create = "click CreateProjectButton\nwait 2\ndump TemplateSelectionScrollView\ntype ProjectNameTextField {0}\nclick CreateButton\nwait 2\n";
		string exit = "click ExitProjectButton\nclick Yes\nwait 1\n";
		// One session: account one creates A, opens the asset manager and exits; then creates B,
		// exits and logs out; then account two logs in and creates C.
		string output = m_Run.Play(m_Run.Login + string.Format(create, "A") + "click AssetManager\nwait 3\ndump AssetManagerParent\n" + exit
			+ string.Format(create, "B") + exit + "click ProfileButton\nclick Logout\nwait 2\n" + two.Login + string.Format(create, "C"));

		string Purchase(string project, string guid) => Path.Combine(m_Run.Documents, "Projects", project, "Assets", "CALRINOR", guid + ".wbm");
		// Only project A's asset manager is dumped, so exactly one Poster button is expected.
		Assert.Single(System.Text.RegularExpressions.Regex.Matches(output, "Button #Poster "));
		// B gets the poster although its asset manager is never opened, and C gets two's map but
		// not one's poster.
		Assert.True(File.Exists(Purchase("B", poster)) && File.Exists(Purchase("C", map)) && !File.Exists(Purchase("C", poster)));
		// Split at the logout click: logins[0] covers account one's template lists, logins[1]
		// account two's.
		string[] logins = output.Split("clicked Button Logout");
		Assert.Contains(moon, logins[0]);
		Assert.Contains(mars, logins[1]);
		Assert.DoesNotContain(moon, logins[1]);
	}

	[Fact]
	public void A_publishing_target_creates_its_product_and_its_edit_renames_it()
	{
		// The second Name field is found by its label with the current value appended, "Name: Moon
		// World".
		m_Run.Play(m_Run.Login + "click CreateProjectButton\nwait 2\ntype ProjectNameTextField Moon\nclick CreateButton\nwait 2\n"
			+ "click WorldMenu\nclick \"Publishing Targets\"\nclick \"Add Publishing Target\"\nclick \"CALRINOR Publishing\"\n"
			+ "type \"Name: \" Moon World\ntype \"Domain Description: \" A world on the moon\nclick Save\nwait 1\nclick Ok\nwait 1\nclick Ok\nwait 1\n"
			+ "click Edit\ntype \"Name: Moon World\" Mars World\nclick Save\nclick Ok\n");

		string targets = File.ReadAllText(Path.Combine(m_Run.Documents, "Projects", "Moon", "publishingTargets.json"));
		string guid = Newtonsoft.Json.Linq.JArray.Parse(targets)[0]["ProductGuid"].ToString();
		CALRINORBackend.Product product = CALRINORBackendForTests.Backend.FindProduct(guid);
		// The target's product gets categories 10 and 14, joined as "10,14". Its name follows the
		// edit, while the description keeps the first value.
		Assert.Equal(("Mars World", "A world on the moon", "10,14"), (product.Name, product.ShortDescription, string.Join(",", product.Categories)));
		// The renamed target is also written to publishingTargets.json.
		Assert.Contains("\"Name\": \"Mars World\"", targets);
	}

	// Published twice: the second upload replaces the product's files.
	[Fact]
	public void An_export_is_published_to_the_product_of_a_CALRINOR_target()
	{
		// Publishing runs twice; the popup after the first publish is dumped and confirmed before
		// the second.
		string output = m_Run.Play(m_Run.Login + "click CreateProjectButton\nwait 2\ntype ProjectNameTextField Moon\nclick CreateButton\nwait 2\n"
			+ "click WorldMenu\nwait 1\nclick Export\nwait 1\nclick Main\nclick Export:3\ntype \"Export Name: \" First\nclick Export\nwait 1\nclick Yes\nwait 3\n"
			+ "click \"Publishing Targets\"\nclick \"Add Publishing Target\"\nclick \"CALRINOR Publishing\"\ntype \"Name: \" Moon World\n"
			+ "type \"Domain Description: \" A world on the moon\nclick Save\nwait 1\nclick Ok\nwait 1\nclick Ok\nwait 1\n"
			+ "click Publishing\ntoggle \"[ ] \"\ntoggle \"[ ] \"\nclick Publish\nwait 2\ndump PopupContainer\nclick Ok\nwait 1\nclick Publish\nwait 2\n");

		string targets = File.ReadAllText(Path.Combine(m_Run.Documents, "Projects", "Moon", "publishingTargets.json"));
		string guid = Newtonsoft.Json.Linq.JArray.Parse(targets)[0]["ProductGuid"].ToString();
		Assert.Contains("Updated product with the id", output);
		CALRINORBackend backend = CALRINORBackendForTests.Backend;
		// Publishing sets the product's categories to just 16.
		Assert.Equal(new[] { 16 }, backend.FindProduct(guid).Categories);
		// After two publishes, the product still holds one copy of each of the three exported
		// files, compared after sorting by name.
		Assert.Equal(new[] { "Main.vrml", "Main.zip", "world-builder-loader" }, backend.FilesOf(guid).Select(f => f.Name).Order());
		string vrml = Encoding.UTF8.GetString(backend.FilesOf(guid).Single(f => f.Name == "Main.vrml").Bytes);
		// The published VRML's domain is the backend URL followed by product/, the product GUID
		// and a trailing slash.
		Assert.Contains($"<Domain>{backend.Url}product/{guid}/</Domain>", vrml);
		Assert.Contains("<Description>A world on the moon</Description>", vrml);
	}
}
