/*
 * Serves files from a folder over HTTP on a loopback port the system picks: the constructor finds
 * the port, starts the listener and queues the first request, and each Serve call queues the next
 * one before answering the current one.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;

namespace Imogen.Tests
{
	/// <summary>
	/// Serves the files of a folder on 127.0.0.1 while a test runs; a missing file is a 404.
	/// </summary>
	class WebServer : IDisposable
	{
		readonly HttpListener _listener = new HttpListener();
		readonly string _folder;
		public readonly string Root;

		public WebServer(string folder)
		{
			_folder = folder;
			// Binding to port 0 makes the system choose a free port; the probe is stopped so the
			// HttpListener can bind that same port.
			TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			int port = ((IPEndPoint) probe.LocalEndpoint).Port;
			probe.Stop();
			Root = "http://127.0.0.1:" + port + "/";
			_listener.Prefixes.Add(Root);
			_listener.Start();
			_listener.BeginGetContext(Serve, null);
		}

		void Serve(IAsyncResult ar)
		{
			HttpListenerContext ctx;
			try
			{
				ctx = _listener.EndGetContext(ar);
				// The next request is queued before this one is answered, so requests can overlap;
				// if EndGetContext throws, for instance after Dispose, the loop ends.
				_listener.BeginGetContext(Serve, null);
			}
			catch (Exception)
			{
				return;
			}
			// Without TrimStart, Path.Combine would treat "/a.txt" as rooted and ignore the
			// folder.
			string file = Path.Combine(_folder, ctx.Request.Url.AbsolutePath.TrimStart('/'));
			if (File.Exists(file))
			{
				byte[] data = File.ReadAllBytes(file);
				ctx.Response.ContentLength64 = data.Length;
				ctx.Response.OutputStream.Write(data, 0, data.Length);
			}
			else
				ctx.Response.StatusCode = 404;
			// Close sends the response, with the default status 200 when a file was written.
			ctx.Response.Close();
		}

		public void Dispose()
		{
			_listener.Close();
		}
	}
}
