// Stand-in for UnityEngine.Networking (Unity engine; see README "Stand-ins"): UnityWebRequest does real HTTP with HttpClient
// and reads file:// URLs; the download handlers (buffer, file, texture, audio clip) and multipart forms work as in Unity.
// A request finishes on a later frame (its operation completes in the player loop), or when its state is read after the transfer ended.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
	public class UnityWebRequest : IDisposable
	{
		public enum Result { InProgress, Success, ConnectionError, ProtocolError, DataProcessingError }

		public const string kHttpVerbGET = "GET", kHttpVerbHEAD = "HEAD", kHttpVerbPOST = "POST", kHttpVerbPUT = "PUT", kHttpVerbCREATE = "CREATE", kHttpVerbDELETE = "DELETE";

		static readonly HttpClient s_Client = new HttpClient(new HttpClientHandler { UseCookies = false }) { Timeout = Timeout.InfiniteTimeSpan };
		readonly Dictionary<string, string> m_RequestHeaders = new Dictionary<string, string>();
		Dictionary<string, string> m_ResponseHeaders;
		readonly CancellationTokenSource m_Cancel = new CancellationTokenSource();
		readonly object m_Lock = new object();
		Task<(long code, byte[] body, Dictionary<string, string> headers, string error)> m_Task;
		UnityWebRequestAsyncOperation m_Operation;
		bool m_Finished;

		public UnityWebRequest() { }
		public UnityWebRequest(string url) { this.url = url; }
		public UnityWebRequest(Uri uri) { url = uri.AbsoluteUri; }
		public UnityWebRequest(string url, string method) { this.url = url; this.method = method; }
		public UnityWebRequest(string url, string method, DownloadHandler downloadHandler, UploadHandler uploadHandler)
		{
			this.url = url; this.method = method; this.downloadHandler = downloadHandler; this.uploadHandler = uploadHandler;
		}

		public string url { get; set; }
		public Uri uri { get => new Uri(url); set => url = value.AbsoluteUri; }
		public string method { get; set; } = kHttpVerbGET;
		public DownloadHandler downloadHandler { get; set; }
		public UploadHandler uploadHandler { get; set; }
		/// <summary>
		/// Stored only: Transfer never consults it, so HTTPS certificates are checked by
		/// HttpClient's default validation rather than by this handler's ValidateCertificate, as
		/// Unity does.
		/// </summary>
		public CertificateHandler certificateHandler { get; set; }
		public bool disposeDownloadHandlerOnDispose { get; set; } = true;
		public bool disposeUploadHandlerOnDispose { get; set; } = true;
		public bool disposeCertificateHandlerOnDispose { get; set; } = true;
		public int timeout { get; set; }
		/// <summary>
		/// redirectLimit, useHttpContinue and chunkedTransfer are kept but never passed to
		/// HttpClient, which follows redirects under its own settings; in Unity they shape the
		/// transfer.
		/// </summary>
		public int redirectLimit { get; set; } = 32;
		public bool useHttpContinue { get; set; } = true;
		public bool chunkedTransfer { get; set; }

		public long responseCode { get { Poll(); return m_Code; } }
		long m_Code;
		public Result result { get { Poll(); return m_Result; } }
		Result m_Result;
		public string error { get { Poll(); return m_Error; } }
		string m_Error;
		public bool isDone { get { Poll(); return m_Finished; } }
		public bool isNetworkError => result == Result.ConnectionError;
		public bool isHttpError => result == Result.ProtocolError;
		public bool isModifiable => m_Task == null;
		/// <summary>
		/// Reports 0 for the whole transfer and jumps to 1 when it ends, while Unity gives the
		/// fraction received so far; uploadProgress behaves the same way.
		/// </summary>
		public float downloadProgress => isDone ? 1f : m_Task == null ? -1f : 0f;
		public float uploadProgress => isDone ? 1f : m_Task == null ? -1f : 0f;
		public ulong downloadedBytes => (ulong)(downloadHandler?.data?.Length ?? 0);
		public ulong uploadedBytes => isDone ? (ulong)(uploadHandler?.data?.Length ?? 0) : 0;

		public void SetRequestHeader(string name, string value) => m_RequestHeaders[name] = value;
		public string GetRequestHeader(string name) => m_RequestHeaders.TryGetValue(name, out string v) ? v : null;
		public string GetResponseHeader(string name) => GetResponseHeaders()?.FirstOrDefault(p => string.Equals(p.Key, name, StringComparison.OrdinalIgnoreCase)).Value;
		public Dictionary<string, string> GetResponseHeaders() { Poll(); return m_ResponseHeaders; }

		public UnityWebRequestAsyncOperation SendWebRequest()
		{
			if (m_Operation != null) throw new InvalidOperationException("UnityWebRequest has already been sent; its field cannot be modified");
			m_Operation = new UnityWebRequestAsyncOperation(this);
			m_Task = Task.Run(Transfer);
			m_Operation.Begin(() => m_Task.IsCompleted, Poll);
			return m_Operation;
		}

		public void Abort()
		{
			m_Cancel.Cancel();
			lock (m_Lock)
			{
				if (m_Finished) return;
				m_Finished = true;
				m_Result = Result.ConnectionError;
				m_Error = "Request aborted";
			}
		}

		async Task<(long, byte[], Dictionary<string, string>, string)> Transfer()
		{
			try
			{
				var target = new Uri(url);
				if (target.IsFile)
				{
					if (!File.Exists(target.LocalPath)) return (0, null, null, "Cannot connect to destination host");
					return (200, await File.ReadAllBytesAsync(target.LocalPath, m_Cancel.Token), new Dictionary<string, string>(), null);
				}
				using var request = new HttpRequestMessage(new HttpMethod(method), target);
				if (uploadHandler?.data != null)
				{
					request.Content = new ByteArrayContent(uploadHandler.data);
					string type = GetRequestHeader("Content-Type") ?? uploadHandler.contentType;
					if (!string.IsNullOrEmpty(type)) request.Content.Headers.TryAddWithoutValidation("Content-Type", type);
				}
				foreach (var h in m_RequestHeaders)
				{
					if (string.Equals(h.Key, "Content-Type", StringComparison.OrdinalIgnoreCase)) continue;
					if (!request.Headers.TryAddWithoutValidation(h.Key, h.Value)) request.Content?.Headers.TryAddWithoutValidation(h.Key, h.Value);
				}
				using var cancel = CancellationTokenSource.CreateLinkedTokenSource(m_Cancel.Token);
				if (timeout > 0) cancel.CancelAfter(TimeSpan.FromSeconds(timeout));
				using HttpResponseMessage response = await s_Client.SendAsync(request, cancel.Token);
				byte[] body = await response.Content.ReadAsByteArrayAsync(cancel.Token);
				var headers = new Dictionary<string, string>();
				foreach (var h in response.Headers.Concat(response.Content.Headers)) headers[h.Key] = string.Join(", ", h.Value);
				return ((long)response.StatusCode, body, headers, null);
			}
			catch (OperationCanceledException) { return (0, null, null, m_Cancel.IsCancellationRequested ? "Request aborted" : "Request timeout"); }
			catch (HttpRequestException e) { return (0, null, null, e.InnerException?.Message ?? e.Message); }
			catch (Exception e) when (e is UriFormatException || e is IOException || e is UnauthorizedAccessException || e is NotSupportedException)
			{
				return (0, null, null, e is UriFormatException ? "Cannot resolve destination host" : e.Message);
			}
		}

		/// <summary>Takes in the transfer's outcome once it has ended: status, headers, the download handler's data.</summary>
		void Poll()
		{
			if (m_Task == null || !m_Task.IsCompleted) return;
			lock (m_Lock)
			{
				if (m_Finished) return;
				m_Finished = true;
				var (code, body, headers, failure) = m_Task.Result;
				m_Code = code; m_ResponseHeaders = headers;
				if (failure != null) { m_Result = Result.ConnectionError; m_Error = failure; return; }
				if (body != null && downloadHandler != null)
				{
					string handlerError = downloadHandler.Receive(body, this);
					if (handlerError != null) { m_Result = Result.DataProcessingError; m_Error = handlerError; }
				}
				if (code >= 400) { m_Result = Result.ProtocolError; m_Error = "HTTP/1.1 " + code + " " + ReasonPhrase(code); }
				else if (m_Result != Result.DataProcessingError) m_Result = Result.Success;
			}
		}

		static string ReasonPhrase(long code) => code switch
		{
			400 => "Bad Request", 401 => "Unauthorized", 403 => "Forbidden", 404 => "Not Found", 405 => "Method Not Allowed", 409 => "Conflict",
			500 => "Internal Server Error", 502 => "Bad Gateway", 503 => "Service Unavailable", _ => ((System.Net.HttpStatusCode)code).ToString()
		};

		/// <summary>
		/// The certificate handler is not disposed here, even when
		/// disposeCertificateHandlerOnDispose is set, unlike Unity.
		/// </summary>
		public void Dispose()
		{
			if (disposeDownloadHandlerOnDispose) downloadHandler?.Dispose();
			if (disposeUploadHandlerOnDispose) uploadHandler?.Dispose();
			m_Cancel.Dispose();
		}

		#region Factories

		public static UnityWebRequest Get(string uri) => new UnityWebRequest(uri, kHttpVerbGET, new DownloadHandlerBuffer(), null);
		public static UnityWebRequest Get(Uri uri) => Get(uri.AbsoluteUri);
		public static UnityWebRequest Delete(string uri) => new UnityWebRequest(uri, kHttpVerbDELETE);
		public static UnityWebRequest Head(string uri) => new UnityWebRequest(uri, kHttpVerbHEAD);
		public static UnityWebRequest Put(string uri, byte[] bodyData) => new UnityWebRequest(uri, kHttpVerbPUT, new DownloadHandlerBuffer(), new UploadHandlerRaw(bodyData));
		public static UnityWebRequest Put(string uri, string bodyData) => Put(uri, Encoding.UTF8.GetBytes(bodyData));
		/// <summary>The older form: the string is URL-encoded and sent as a form.</summary>
		public static UnityWebRequest Post(string uri, string postData)
		{
			var request = new UnityWebRequest(uri, kHttpVerbPOST, new DownloadHandlerBuffer(), null);
			if (!string.IsNullOrEmpty(postData))
				request.uploadHandler = new UploadHandlerRaw(Encoding.UTF8.GetBytes(Uri.EscapeDataString(postData).Replace("%20", "+"))) { contentType = "application/x-www-form-urlencoded" };
			return request;
		}
		public static UnityWebRequest Post(string uri, string postData, string contentType) =>
			new UnityWebRequest(uri, kHttpVerbPOST, new DownloadHandlerBuffer(), new UploadHandlerRaw(Encoding.UTF8.GetBytes(postData ?? "")) { contentType = contentType });
		public static UnityWebRequest PostWwwForm(string uri, string form) =>
			new UnityWebRequest(uri, kHttpVerbPOST, new DownloadHandlerBuffer(), new UploadHandlerRaw(Encoding.UTF8.GetBytes(form ?? "")) { contentType = "application/x-www-form-urlencoded" });
		public static UnityWebRequest Post(string uri, WWWForm formData)
		{
			var request = new UnityWebRequest(uri, kHttpVerbPOST, new DownloadHandlerBuffer(), new UploadHandlerRaw(formData.data));
			request.uploadHandler.contentType = formData.headers["Content-Type"];
			return request;
		}
		public static UnityWebRequest Post(string uri, Dictionary<string, string> formFields)
		{
			string body = string.Join("&", formFields.Select(p => EscapeURL(p.Key) + "=" + EscapeURL(p.Value)));
			return PostWwwForm(uri, body);
		}
		public static UnityWebRequest Post(string uri, List<IMultipartFormSection> multipartFormSections) => Post(uri, multipartFormSections, GenerateBoundary());
		public static UnityWebRequest Post(string uri, List<IMultipartFormSection> multipartFormSections, byte[] boundary)
		{
			byte[] body = SerializeFormSections(multipartFormSections, boundary);
			return new UnityWebRequest(uri, kHttpVerbPOST, new DownloadHandlerBuffer(), new UploadHandlerRaw(body)
			{
				contentType = "multipart/form-data; boundary=" + Encoding.UTF8.GetString(boundary)
			});
		}

		public static byte[] GenerateBoundary()
		{
			var chars = "abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789";
			var random = new System.Random();
			return Encoding.ASCII.GetBytes(new string(Enumerable.Range(0, 40).Select(_ => chars[random.Next(chars.Length)]).ToArray()));
		}

		public static byte[] SerializeFormSections(List<IMultipartFormSection> multipartFormSections, byte[] boundary)
		{
			string b = Encoding.UTF8.GetString(boundary);
			var body = new MemoryStream();
			void Write(string s) { byte[] bytes = Encoding.UTF8.GetBytes(s); body.Write(bytes, 0, bytes.Length); }
			foreach (IMultipartFormSection section in multipartFormSections)
			{
				Write("--" + b + "\r\nContent-Disposition: form-data; name=\"" + section.sectionName + "\"");
				if (!string.IsNullOrEmpty(section.fileName)) Write("; filename=\"" + section.fileName + "\"");
				Write("\r\n");
				if (!string.IsNullOrEmpty(section.contentType)) Write("Content-Type: " + section.contentType + "\r\n");
				Write("\r\n");
				byte[] data = section.sectionData ?? new byte[0];
				body.Write(data, 0, data.Length);
				Write("\r\n");
			}
			Write("--" + b + "--\r\n");
			return body.ToArray();
		}

		public static string EscapeURL(string s) => s == null ? null : Uri.EscapeDataString(s).Replace("%20", "+");
		public static string UnEscapeURL(string s) => s == null ? null : Uri.UnescapeDataString(s.Replace("+", " "));

		#endregion
	}

	public class UnityWebRequestAsyncOperation : AsyncOperation
	{
		internal UnityWebRequestAsyncOperation(UnityWebRequest request) { webRequest = request; }
		public UnityWebRequest webRequest { get; }
		/// <summary>
		/// Stays at 0.5 until the request ends, while Unity reports the transfer's real progress.
		/// </summary>
		public override float progress => webRequest.isDone ? 1f : 0.5f;
	}

	public abstract class CertificateHandler : IDisposable
	{
		protected virtual bool ValidateCertificate(byte[] certificateData) => false;
		public void Dispose() { }
	}

	public class DownloadHandler : IDisposable
	{
		protected byte[] m_Data;
		public bool isDone { get; private set; }
		public string error { get; protected set; }
		public byte[] data => GetData();
		public string text => GetText();
		protected virtual byte[] GetData() => m_Data;
		protected virtual string GetText() => m_Data == null ? null : Encoding.UTF8.GetString(m_Data);
		/// <summary>Takes the whole response body; answers an error text when the handler can't use it.</summary>
		internal string Receive(byte[] body, UnityWebRequest request)
		{
			m_Data = body;
			isDone = true;
			error = Complete(request);
			return error;
		}
		protected virtual string Complete(UnityWebRequest request) => null;
		public virtual void Dispose() { }
	}

	public sealed class DownloadHandlerBuffer : DownloadHandler
	{
		public static string GetContent(UnityWebRequest www) => www.downloadHandler?.text;
	}

	public sealed class DownloadHandlerFile : DownloadHandler
	{
		readonly string m_Path;
		public DownloadHandlerFile(string path) { m_Path = path; }
		/// <summary>
		/// The append flag is ignored, so Complete overwrites the file with the whole body, while
		/// Unity appends to an existing file when the flag is true; removeFileOnAbort is also never
		/// acted on here.
		/// </summary>
		public DownloadHandlerFile(string path, bool append) { m_Path = path; }
		public bool removeFileOnAbort { get; set; }
		/// <summary>
		/// The file is written in one go after the body has fully arrived, not while data streams
		/// in, so a transfer that fails writes nothing.
		/// </summary>
		protected override string Complete(UnityWebRequest request)
		{
			string folder = Path.GetDirectoryName(Path.GetFullPath(m_Path));
			Directory.CreateDirectory(folder);
			File.WriteAllBytes(m_Path, m_Data);
			return null;
		}
		protected override byte[] GetData() => null;
		protected override string GetText() => null;
	}

	public sealed class DownloadHandlerTexture : DownloadHandler
	{
		readonly bool m_Readable;
		Texture2D m_Texture;
		public DownloadHandlerTexture() : this(true) { }
		public DownloadHandlerTexture(bool readable) { m_Readable = readable; }
		public Texture2D texture => m_Texture;
		protected override string Complete(UnityWebRequest request)
		{
			var t = new Texture2D(2, 2);
			if (request.responseCode >= 400) return null;
			if (!t.LoadImage(m_Data, !m_Readable)) return "Failed to decode texture";
			m_Texture = t;
			return null;
		}
		public static Texture2D GetContent(UnityWebRequest www) => (www.downloadHandler as DownloadHandlerTexture)?.texture;
	}

	public sealed class DownloadHandlerAudioClip : DownloadHandler
	{
		readonly AudioType m_Type;
		readonly string m_Url;
		AudioClip m_Clip;
		public DownloadHandlerAudioClip(string url, AudioType audioType) { m_Url = url; m_Type = audioType; }
		public DownloadHandlerAudioClip(Uri uri, AudioType audioType) : this(uri.AbsoluteUri, audioType) { }
		/// <summary>
		/// streamAudio and compressed are stored but ignored: Complete always builds the clip from
		/// the full body, while Unity can stream the clip or keep it compressed.
		/// </summary>
		public bool streamAudio { get; set; }
		public bool compressed { get; set; }
		public AudioClip audioClip => m_Clip;
		protected override string Complete(UnityWebRequest request)
		{
			if (request.responseCode >= 400) return null;
			m_Clip = AudioClip.FromBytes(m_Data, m_Type, Path.GetFileNameWithoutExtension(new Uri(m_Url).LocalPath));
			return m_Clip.loadState == AudioDataLoadState.Failed ? "Failed to decode audio clip" : null;
		}
		public static AudioClip GetContent(UnityWebRequest www) => (www.downloadHandler as DownloadHandlerAudioClip)?.audioClip;
	}

	public static class UnityWebRequestTexture
	{
		public static UnityWebRequest GetTexture(string uri) => GetTexture(uri, false);
		public static UnityWebRequest GetTexture(string uri, bool nonReadable) => new UnityWebRequest(uri, UnityWebRequest.kHttpVerbGET, new DownloadHandlerTexture(!nonReadable), null);
	}

	public static class UnityWebRequestMultimedia
	{
		public static UnityWebRequest GetAudioClip(string uri, AudioType audioType) => new UnityWebRequest(uri, UnityWebRequest.kHttpVerbGET, new DownloadHandlerAudioClip(uri, audioType), null);
		public static UnityWebRequest GetAudioClip(Uri uri, AudioType audioType) => GetAudioClip(uri.AbsoluteUri, audioType);
	}

	public class UploadHandler : IDisposable
	{
		protected byte[] m_Data;
		public byte[] data => m_Data;
		public string contentType { get; set; }
		/// <summary>
		/// Always 1 here, even before the request is sent, while Unity's upload handler reports how
		/// much has been sent.
		/// </summary>
		public float progress => 1f;
		public virtual void Dispose() { }
	}

	public sealed class UploadHandlerRaw : UploadHandler
	{
		public UploadHandlerRaw(byte[] data) { m_Data = data; contentType = "application/octet-stream"; }
	}

	public sealed class UploadHandlerFile : UploadHandler
	{
		/// <summary>
		/// Reads the whole file when constructed, so a missing file throws at this point; Unity's
		/// UploadHandlerFile reads the file during the upload.
		/// </summary>
		public UploadHandlerFile(string filePath) { m_Data = File.ReadAllBytes(filePath); contentType = "application/octet-stream"; }
	}

	public interface IMultipartFormSection
	{
		string sectionName { get; }
		byte[] sectionData { get; }
		string fileName { get; }
		string contentType { get; }
	}

	public class MultipartFormDataSection : IMultipartFormSection
	{
		public MultipartFormDataSection(string name, byte[] data, string contentType) { sectionName = name; sectionData = data; this.contentType = contentType; }
		public MultipartFormDataSection(string name, byte[] data) : this(name, data, null) { }
		public MultipartFormDataSection(byte[] data) : this(null, data, null) { }
		public MultipartFormDataSection(string name, string data, Encoding encoding, string contentType) : this(name, (encoding ?? Encoding.UTF8).GetBytes(data), contentType) { }
		public MultipartFormDataSection(string name, string data, string contentType) : this(name, data, Encoding.UTF8, contentType) { }
		public MultipartFormDataSection(string name, string data) : this(name, data, "text/plain; encoding=utf-8") { }
		public MultipartFormDataSection(string data) : this(null, data) { }
		public string sectionName { get; }
		public byte[] sectionData { get; }
		public string fileName => null;
		public string contentType { get; }
	}

	public class MultipartFormFileSection : IMultipartFormSection
	{
		public MultipartFormFileSection(string name, byte[] data, string fileName, string contentType)
		{
			sectionName = name ?? "file"; sectionData = data; this.fileName = fileName ?? "file.dat"; this.contentType = contentType ?? "application/octet-stream";
		}
		public MultipartFormFileSection(byte[] data) : this(null, data, null, null) { }
		public MultipartFormFileSection(string fileName, byte[] data) : this(null, data, fileName, null) { }
		public MultipartFormFileSection(string name, string data, Encoding dataEncoding, string fileName) : this(name, (dataEncoding ?? Encoding.UTF8).GetBytes(data), fileName, "text/plain; charset=utf-8") { }
		public string sectionName { get; }
		public byte[] sectionData { get; }
		public string fileName { get; }
		public string contentType { get; }
	}
}

namespace UnityEngine
{
	using UnityEngine.Networking;

	public class WWWForm
	{
		readonly List<IMultipartFormSection> m_Sections = new List<IMultipartFormSection>();
		readonly byte[] m_Boundary = UnityWebRequest.GenerateBoundary();
		bool m_Binary;

		public void AddField(string fieldName, string value) => m_Sections.Add(new MultipartFormDataSection(fieldName, value ?? ""));
		public void AddField(string fieldName, int i) => AddField(fieldName, i.ToString());
		public void AddBinaryData(string fieldName, byte[] contents, string fileName = null, string mimeType = null)
		{
			m_Binary = true;
			m_Sections.Add(new MultipartFormFileSection(fieldName, contents, fileName, mimeType));
		}
		public Dictionary<string, string> headers => new Dictionary<string, string>
		{
			{ "Content-Type", m_Binary ? "multipart/form-data; boundary=\"" + Encoding.UTF8.GetString(m_Boundary) + "\"" : "application/x-www-form-urlencoded" }
		};
		public byte[] data => m_Binary ? UnityWebRequest.SerializeFormSections(m_Sections, m_Boundary)
			: Encoding.UTF8.GetBytes(string.Join("&", m_Sections.Select(s => UnityWebRequest.EscapeURL(s.sectionName) + "=" + UnityWebRequest.EscapeURL(Encoding.UTF8.GetString(s.sectionData)))));
	}

	/// <summary>The legacy download object: here it fetches at once (file:// or HTTP GET).</summary>
	[Obsolete("Use UnityWebRequest, a fully featured replacement which is more efficient and has additional features")]
	public class WWW : CustomYieldInstruction, IDisposable
	{
		readonly UnityWebRequest m_Request;

		/// <summary>
		/// Blocks the calling thread, sleeping 1 ms at a time, until the request finishes, so
		/// isDone is always true and yielding on it never waits; Unity's WWW downloads in the
		/// background and finishes on a later frame.
		/// </summary>
		public WWW(string url)
		{
			m_Request = UnityWebRequest.Get(url);
			m_Request.SendWebRequest();
			while (!m_Request.isDone) Thread.Sleep(1);
		}

		public string url => m_Request.url;
		public bool isDone => true;
		public override bool keepWaiting => false;
		public string error => m_Request.result == UnityWebRequest.Result.Success ? null : m_Request.error;
		public byte[] bytes => m_Request.downloadHandler.data;
		public string text => m_Request.downloadHandler.text;
		public Texture2D texture { get { var t = new Texture2D(2, 2); t.LoadImage(bytes); return t; } }
		public AudioClip GetAudioClip() => GetAudioClip(true, false, AudioType.UNKNOWN);
		public AudioClip GetAudioClip(bool threeD) => GetAudioClip(threeD, false, AudioType.UNKNOWN);
		public AudioClip GetAudioClip(bool threeD, bool stream) => GetAudioClip(threeD, stream, AudioType.UNKNOWN);
		public AudioClip GetAudioClip(bool threeD, bool stream, AudioType audioType) =>
			bytes == null ? null : AudioClip.FromBytes(bytes, audioType, Path.GetFileNameWithoutExtension(new Uri(url).LocalPath));
		public void Dispose() => m_Request.Dispose();
	}
}
