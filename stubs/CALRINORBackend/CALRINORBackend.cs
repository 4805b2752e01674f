// Stand-in for the CALRINOR marketplace backend (sign-in, products, file storage, orders) that the CALRINOR plugin calls
// under its base URL. It holds everything in memory and answers the plugin's calls with the JSON shapes the plugin reads:
//   POST micro_auth/oauth/register | login | forgot-password | logout, GET api/orders/list-all, GET api/products/details/<guid>,
//   POST micro_product/product/add, PATCH micro_product/product/details/<guid>?id=<id>,
//   POST micro_file/file/upload-single?...&entityId=<product id> (multipart), DELETE and GET micro_file/file/<guid>.
// Calls other than register, login, forgot-password and the file download need "Authorization: Bearer <access token>".
// Nobody has bought anything: the order list holds only what an own call of a test (AddOrder) or of the person running it
// (the console command "order <email> <product-guid>") adds. Password resets are not mailed; they are listed (PasswordResets).
// Run: CALRINORBackend [port] (default 8090); the environment setting CALRINOR_URL=http://localhost:<port>/ then points the
// plugin at it. Console: order <email> <product-guid>; product <name> <categories, e.g. 10,11> <file>... (adds a product).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

public class CALRINORBackend : IDisposable
{
	public class Account { public int Id; public string FirstName, LastName, Email, Password; }
	public class Product { public int Id, OwnerId; public string Guid, Name, ShortDescription, FullDescription, CreatedAt; public int[] Categories = new int[0]; }
	public class StoredFile { public int Id, ProductId, ContentType, CreatedBy; public bool IsImage; public string Guid, Name, MimeType; public byte[] Bytes; }
	public class Order { public int AccountId; public string ProductGuid, LicenseGuid, CreatedAt; }

	readonly HttpListener m_Listener = new HttpListener();
	readonly object m_Lock = new object();
	readonly List<Account> m_Accounts = new List<Account>();
	readonly List<Product> m_Products = new List<Product>();
	readonly List<StoredFile> m_Files = new List<StoredFile>();
	readonly List<Order> m_Orders = new List<Order>();
	readonly Dictionary<string, int> m_Tokens = new Dictionary<string, int>();

	/// <summary>The base URL, as CALRINOR_URL takes it.</summary>
	public string Url { get; }
	/// <summary>The e-mail addresses a password reset was sent to.</summary>
	public List<string> PasswordResets { get; } = new List<string>();

	/// <summary>Serves on localhost at the port (0: a free one).</summary>
	public CALRINORBackend(int port)
	{
		if (port == 0)
		{
			var probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			port = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
		}
		m_Listener.Prefixes.Add($"http://localhost:{port}/");
		m_Listener.Prefixes.Add($"http://127.0.0.1:{port}/");
		m_Listener.Start();
		Url = $"http://localhost:{port}/";
		Task.Run(Serve);
	}

	public static void Main(string[] args)
	{
		using (var backend = new CALRINORBackend(args.Length > 0 ? int.Parse(args[0]) : 8090))
		{
			Console.WriteLine("CALRINOR backend: " + backend.Url);
			string line;
			while ((line = Console.ReadLine()) != null)
			{
				string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
				try
				{
					if (words.Length == 3 && words[0] == "order")
						backend.AddOrder(words[1], words[2]);
					else if (words.Length >= 3 && words[0] == "product")
						Console.WriteLine("product " + backend.AddProduct(words[1], words[1], words[2].Split(',').Select(int.Parse).ToArray(),
							words.Skip(3).Select(path => (Path.GetFileName(path), File.ReadAllBytes(path), ContentTypeOf(path))).ToArray()));
					else if (words.Length > 0)
						Console.WriteLine("commands: order <email> <product-guid> | product <name> <categories> <file>...");
				}
				catch (Exception e) { Console.WriteLine(e.Message); }
			}
			System.Threading.Thread.Sleep(System.Threading.Timeout.Infinite);
		}
	}

	/// <summary>The file content type the plugin reads (1 image, 2 video, 3 CAD, 4 document, 0 other), by the file's extension.</summary>
	static int ContentTypeOf(string path)
	{
		string extension = Path.GetExtension(path).ToLowerInvariant();
		return Array.FindIndex(new[] { ".png .jpg .jpeg .webp", ".mp4 .webm .mov", ".obj .fbx .glb .gltf", ".pdf .ppt .pptx" },
			extensions => extension.Length > 0 && extensions.Split(' ').Contains(extension)) + 1;
	}

	public void Dispose() => m_Listener.Close();

	/// <summary>Adds a product of the shop itself (of no account) with its files and its images (name, bytes).</summary>
	public string AddProduct(string name, string description, int[] categories, (string name, byte[] bytes, int contentType)[] files, params (string name, byte[] bytes)[] images)
	{
		lock (m_Lock)
		{
			Product product = NewProduct(0, name, description, description, categories);
			foreach (var file in files)
				StoreFile(product, 0, file.name, file.bytes, file.contentType);
			foreach (var image in images)
				StoreFile(product, 0, image.name, image.bytes, 0).IsImage = true;
			return product.Guid;
		}
	}

	/// <summary>Records that the account bought the product.</summary>
	public void AddOrder(string email, string productGuid)
	{
		lock (m_Lock)
		{
			Account account = m_Accounts.Find(a => a.Email == email) ?? throw new ArgumentException("No account " + email);
			if (m_Products.Find(p => p.Guid == productGuid) == null)
				throw new ArgumentException("No product " + productGuid);
			m_Orders.Add(new Order() { AccountId = account.Id, ProductGuid = productGuid, LicenseGuid = Guid.NewGuid().ToString(), CreatedAt = Now() });
		}
	}

	/// <summary>The product as the backend holds it (null if there is none).</summary>
	public Product FindProduct(string guid) { lock (m_Lock) return m_Products.Find(p => p.Guid == guid); }

	/// <summary>The files of a product.</summary>
	public List<StoredFile> FilesOf(string productGuid) { lock (m_Lock) return m_Files.FindAll(f => f.ProductId == FindProduct(productGuid)?.Id); }

	async Task Serve()
	{
		while (m_Listener.IsListening)
		{
			HttpListenerContext context;
			try { context = await m_Listener.GetContextAsync(); }
			catch (Exception) { return; }
			_ = Task.Run(() => Handle(context));
		}
	}

	void Handle(HttpListenerContext context)
	{
		HttpListenerResponse response = context.Response;
		try
		{
			byte[] body;
			using (var buffer = new MemoryStream()) { context.Request.InputStream.CopyTo(buffer); body = buffer.ToArray(); }
			object answer;
			lock (m_Lock)
				answer = Answer(context.Request, body, response);
			byte[] bytes = answer as byte[] ?? Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(answer));
			if (!(answer is byte[]))
				response.ContentType = "application/json";
			response.OutputStream.Write(bytes, 0, bytes.Length);
		}
		catch (Exception e) { response.StatusCode = 500; Console.Error.WriteLine(e); }
		response.Close();
	}

	object Answer(HttpListenerRequest request, byte[] body, HttpListenerResponse response)
	{
		string path = request.Url.AbsolutePath.Trim('/');
		string method = request.HttpMethod;
		JObject json = body.Length > 0 && (request.ContentType ?? "").StartsWith("application/json") ? JObject.Parse(Encoding.UTF8.GetString(body)) : new JObject();

		if (method == "POST" && path == "micro_auth/oauth/register")
			return Register((string)json["firstName"], (string)json["lastName"], (string)json["email"], (string)json["password"]);
		if (method == "POST" && path == "micro_auth/oauth/login")
			return Login((string)json["email"], (string)json["password"]);
		if (method == "POST" && path == "micro_auth/oauth/forgot-password")
		{
			string email = (string)json["email"];
			if (m_Accounts.Exists(a => a.Email == email))
			{
				PasswordResets.Add(email);
				Console.WriteLine("Password reset mail to " + email);
			}
			return Result("success", "If an account with this e-mail address exists, a mail to reset its password was sent.");
		}
		if (method == "GET" && path.StartsWith("micro_file/file/"))
		{
			StoredFile file = m_Files.Find(f => f.Guid == path.Substring("micro_file/file/".Length));
			if (file == null)
				return Fail(response, 404, "No such file");
			response.ContentType = file.MimeType;
			return file.Bytes;
		}

		string header = request.Headers["Authorization"] ?? "";
		if (!header.StartsWith("Bearer ") || !m_Tokens.TryGetValue(header.Substring("Bearer ".Length), out int accountId))
			return Fail(response, 401, "Unauthorized");

		if (method == "POST" && path == "micro_auth/oauth/logout")
		{
			m_Tokens.Remove(header.Substring("Bearer ".Length));
			return Result("success", "Logged out");
		}
		if (method == "GET" && path == "api/orders/list-all")
			return new { status = "success", message = "", requestId = Guid.NewGuid().ToString(), data = new { items = m_Orders.FindAll(o => o.AccountId == accountId).Select(ShopItem).ToList() } };
		if (method == "GET" && path.StartsWith("api/products/details/"))
		{
			Product product = m_Products.Find(p => p.Guid == path.Substring("api/products/details/".Length));
			return product == null ? Fail(response, 404, "No such product") : new { status = "success", data = Detail(product) };
		}
		if (method == "POST" && path == "micro_product/product/add")
		{
			Product product = NewProduct(accountId, (string)json["name"], (string)json["shortDescription"], (string)json["fullDescription"], json["categories"]?.ToObject<int[]>() ?? new int[0]);
			return new { status = "success", message = "Product created", requestId = Guid.NewGuid().ToString(), data = new { guid = product.Guid } };
		}
		if (method == "PATCH" && path.StartsWith("micro_product/product/details/"))
		{
			Product product = m_Products.Find(p => p.Guid == path.Substring("micro_product/product/details/".Length) && p.Id.ToString() == request.QueryString["id"]);
			if (product == null)
				return Fail(response, 404, "No such product");
			if (product.OwnerId != accountId)
				return Fail(response, 403, "Not the owner of the product");
			product.Name = (string)json["name"] ?? product.Name;
			product.ShortDescription = (string)json["shortDescription"] ?? product.ShortDescription;
			product.FullDescription = (string)json["fullDescription"] ?? product.FullDescription;
			product.Categories = json["categories"]?.ToObject<int[]>() ?? product.Categories;
			if (json["fileIds"]?.ToObject<int[]>() is int[] fileIds)
				m_Files.RemoveAll(f => f.ProductId == product.Id && !f.IsImage && !fileIds.Contains(f.Id));
			return Result("success", "Product updated");
		}
		if (method == "POST" && path == "micro_file/file/upload-single")
		{
			Product product = m_Products.Find(p => p.Id.ToString() == request.QueryString["entityId"]);
			if (product == null || request.QueryString["entityName"] != "Product")
				return Fail(response, 404, "No such product");
			if (product.OwnerId != accountId)
				return Fail(response, 403, "Not the owner of the product");
			var (fileName, bytes) = ReadFilePart(request.ContentType, body);
			if (bytes == null)
				return Fail(response, 400, "No file");
			int.TryParse(request.QueryString["fileContentType"], out int contentType);
			StoredFile file = StoreFile(product, accountId, fileName, bytes, contentType);
			return new { status = "success", message = "File uploaded", requestId = Guid.NewGuid().ToString(), data = new { file = new { id = file.Id, guid = file.Guid } } };
		}
		if (method == "DELETE" && path.StartsWith("micro_file/file/"))
		{
			StoredFile file = m_Files.Find(f => f.Guid == path.Substring("micro_file/file/".Length));
			if (file == null)
				return Fail(response, 404, "No such file");
			if (m_Products.Find(p => p.Id == file.ProductId)?.OwnerId != accountId)
				return Fail(response, 403, "Not the owner of the file");
			m_Files.Remove(file);
			return Result("success", "File deleted");
		}
		return Fail(response, 404, "Not found");
	}

	object Register(string firstName, string lastName, string email, string password)
	{
		if (string.IsNullOrWhiteSpace(firstName) || string.IsNullOrWhiteSpace(lastName) || string.IsNullOrEmpty(password) || email == null || !email.Contains('@'))
			return Result("error", "Please give a name, a valid e-mail address and a password.");
		if (m_Accounts.Exists(a => a.Email == email))
			return Result("error", "An account with this e-mail address exists already.");
		m_Accounts.Add(new Account() { Id = m_Accounts.Count + 1, FirstName = firstName, LastName = lastName, Email = email, Password = password });
		return Result("success", "Account created");
	}

	object Login(string email, string password)
	{
		Account account = m_Accounts.Find(a => a.Email == email && a.Password == password);
		if (account == null)
			return new { status = "error", message = "Wrong e-mail address or password.", requestId = Guid.NewGuid().ToString(), data = (object)null };
		string accessToken = Guid.NewGuid().ToString("N");
		m_Tokens[accessToken] = account.Id;
		return new { status = "success", message = "Logged in", requestId = Guid.NewGuid().ToString(),
			data = new { accessToken, refreshToken = Guid.NewGuid().ToString("N"), data = new { email = account.Email, id = account.Id } } };
	}

	Product NewProduct(int ownerId, string name, string shortDescription, string fullDescription, int[] categories)
	{
		var product = new Product() { Id = m_Products.Count + 1, OwnerId = ownerId, Guid = Guid.NewGuid().ToString(), Name = name ?? "",
			ShortDescription = shortDescription ?? "", FullDescription = fullDescription ?? "", Categories = categories, CreatedAt = Now() };
		m_Products.Add(product);
		return product;
	}

	StoredFile StoreFile(Product product, int createdBy, string name, byte[] bytes, int contentType)
	{
		var file = new StoredFile() { Id = m_Files.Count == 0 ? 1 : m_Files.Max(f => f.Id) + 1, Guid = Guid.NewGuid().ToString(), ProductId = product.Id,
			Name = name, Bytes = bytes, ContentType = contentType, CreatedBy = createdBy, MimeType = MimeType(name) };
		m_Files.Add(file);
		return file;
	}

	object ShopItem(Order order)
	{
		Product product = m_Products.Find(p => p.Guid == order.ProductGuid);
		return new { createdAt = order.CreatedAt, orderItems = new[] { new { name = product.Name, entityId = product.Id, lisenceGuid = order.LicenseGuid,
			productGuid = product.Guid, images = FileList(product, true), files = FileList(product, false) } } };
	}

	object Detail(Product product)
	{
		object Localized(string value) => new[] { new { value, language = "en" } };
		Account owner = m_Accounts.Find(a => a.Id == product.OwnerId);
		return new { id = product.Id, guid = product.Guid, productTypeId = 1, name = Localized(product.Name), shortDescription = Localized(product.ShortDescription),
			fullDescription = Localized(product.FullDescription), isDownload = true, createdAt = product.CreatedAt, createdBy = product.OwnerId,
			files = FileList(product, false), images = FileList(product, true), owner = new { id = product.OwnerId, label = owner == null ? "CALRINOR" : owner.FirstName + " " + owner.LastName },
			categories = product.Categories };
	}

	List<object> FileList(Product product, bool images)
	{
		return m_Files.FindAll(f => f.ProductId == product.Id && f.IsImage == images).Select(f => (object)new { guid = f.Guid, fileType = images ? 2 : 1,
			mimeType = f.MimeType, virtualPath = "product/" + f.Guid + Path.GetExtension(f.Name), fileContentType = f.ContentType,
			originalFilename = f.Name, createdBy = f.CreatedBy.ToString() }).ToList();
	}

	/// <summary>The "file" part of a multipart form: its file name and bytes.</summary>
	static (string, byte[]) ReadFilePart(string contentType, byte[] body)
	{
		string boundary = contentType?.Split("boundary=").ElementAtOrDefault(1)?.Trim('"');
		if (boundary == null)
			return (null, null);
		string text = Encoding.Latin1.GetString(body);
		foreach (string part in text.Split("--" + boundary))
		{
			int headerEnd = part.IndexOf("\r\n\r\n");
			if (headerEnd < 0 || !part.Contains("name=\"file\""))
				continue;
			string headers = part.Substring(0, headerEnd);
			int nameStart = headers.IndexOf("filename=\"") + "filename=\"".Length;
			string fileName = Encoding.UTF8.GetString(Encoding.Latin1.GetBytes(headers.Substring(nameStart, headers.IndexOf('"', nameStart) - nameStart)));
			string content = part.Substring(headerEnd + 4);
			return (fileName, Encoding.Latin1.GetBytes(content.EndsWith("\r\n") ? content.Substring(0, content.Length - 2) : content));
		}
		return (null, null);
	}

	static string MimeType(string name)
	{
		switch (Path.GetExtension(name ?? "").ToLowerInvariant())
		{
			case ".png": return "image/png";
			case ".jpg": case ".jpeg": return "image/jpeg";
			case ".webp": return "image/webp";
			case ".zip": return "application/zip";
			case ".json": return "application/json";
			case ".pdf": return "application/pdf";
			case ".mp4": return "video/mp4";
			default: return "application/octet-stream";
		}
	}

	static object Result(string status, string message) => new { status, message, requestId = Guid.NewGuid().ToString() };

	static object Fail(HttpListenerResponse response, int code, string message)
	{
		response.StatusCode = code;
		return Result("error", message);
	}

	static string Now() => DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ss.fffZ");
}
