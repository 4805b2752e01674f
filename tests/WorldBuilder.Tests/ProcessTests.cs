/*
 * Tests drive processes by stepping the player loop frame by frame, against a local HTTP listener
 * that serves an in-memory zip holding one LocationData.json at /location.zip and answers 404 for
 * any other path. The constructor builds the zip and starts the server on a free loopback port;
 * Dispose closes the server, resets the loop and deletes the temporary folder. Each test starts a
 * ContainerProcess, runs frames until it finishes, then checks statuses, progress and files on
 * disk.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Daltavio.Processes;
using UnityEngine;
using Xunit;

// Processes run as coroutines; a ContainerProcess runs its children after their dependencies (as
// LoadLocationFromZipProcess chains download and extraction); DownloadFileProcess fetches a file over HTTP.
[Collection("Player")]
public class ProcessTests : IDisposable
{
	readonly string m_Folder = Directory.CreateTempSubdirectory("wb-processes-").FullName;
	readonly HttpListener m_Server = new HttpListener();
	readonly string m_Url;
	readonly byte[] m_Zip;

	public ProcessTests()
	{
		PlayerLoop.Reset(m_Folder);
		using (var stream = new MemoryStream())
		{
			// The archive must be disposed before ToArray so its central directory is written into
			// the stream, which is why this using ends first.
			using (var zip = new ZipArchive(stream, ZipArchiveMode.Create))
			using (var writer = new StreamWriter(zip.CreateEntry("LocationData.json").Open()))
				writer.Write("{}");
			m_Zip = stream.ToArray();
		}
		// Binding to port 0 lets the system pick a free port; the probe is stopped so HttpListener
		// can take it.
		var probe = new TcpListener(IPAddress.Loopback, 0);
		probe.Start();
		m_Url = $"http://127.0.0.1:{((IPEndPoint)probe.LocalEndpoint).Port}/";
		probe.Stop();
		m_Server.Prefixes.Add(m_Url);
		m_Server.Start();
		// Serve runs on a pool thread so requests are answered while the test thread runs frames.
		Task.Run(Serve);
	}

	public void Dispose()
	{
		m_Server.Close();
		PlayerLoop.Reset();
		Directory.Delete(m_Folder, true);
	}

	async Task Serve()
	{
		while (m_Server.IsListening)
		{
			HttpListenerContext context;
			// Once Dispose closes the listener, the pending GetContextAsync throws, and returning
			// here ends the loop.
			try { context = await m_Server.GetContextAsync(); }
			catch (Exception) { return; }
			if (context.Request.Url.AbsolutePath == "/location.zip") await context.Response.OutputStream.WriteAsync(m_Zip);
			else context.Response.StatusCode = 404;
			context.Response.Close();
		}
	}

	static void RunUntilFinished(Process process)
	{
		// A 30-second wall-clock limit makes a process that never finishes fail the assertion
		// instead of hanging the test.
		DateTime until = DateTime.Now.AddSeconds(30);
		while (!process.IsFinished() && DateTime.Now < until) PlayerLoop.RunFrame();
		Assert.True(process.IsFinished());
	}

	[Fact]
	public void ContainerProcess_downloads_then_extracts_and_reports_progress_and_success()
	{
		string zipPath = Path.Combine(m_Folder, "download", "location.zip");
		string extractionPath = Path.Combine(m_Folder, "location");
		var wait = new WaitProcess("", 1f);
		var download = new DownloadFileProcess(m_Url + "location.zip", zipPath);
		var extract = new ExtractFilesProcess(zipPath, extractionPath);
		var container = new ContainerProcess("Load location");
		container.Add(wait);
		container.Add(download);
		// The extraction depends on both the download and the wait, so it is still unfinished
		// after ten frames.
		container.Add(extract, new List<Process> { download, wait });

		container.Start();
		PlayerLoop.RunFrames(10);
		Assert.False(extract.IsFinished());
		Assert.InRange(container.Progress, 0.001f, 0.99f);

		RunUntilFinished(container);
		Assert.Equal(Process.ProcessStatus.Success, container.Status);
		Assert.Equal(1f, container.Progress);
		Assert.Equal("{}", File.ReadAllText(Path.Combine(extractionPath, "LocationData.json")));
	}

	[Fact]
	public void A_missing_file_fails_the_download_and_its_container()
	{
		string zipPath = Path.Combine(m_Folder, "missing.zip");
		var download = new DownloadFileProcess(m_Url + "missing.zip", zipPath);
		var extract = new ExtractFilesProcess(zipPath, Path.Combine(m_Folder, "location"));
		var container = new ContainerProcess("Load location");
		container.Add(download);
		container.Add(extract, download);
		Process.ProcessStatus reported = Process.ProcessStatus.None;
		container.onFinished += status => reported = status;

		container.Start();
		RunUntilFinished(container);
		// The 404 answer fails the download; no file is left, the extraction never runs, and
		// onFinished reports the failure.
		Assert.Equal(Process.ProcessStatus.Faild, download.Status);
		Assert.False(File.Exists(zipPath));
		Assert.False(extract.IsFinished());
		Assert.Equal(Process.ProcessStatus.Faild, reported);
	}
}
