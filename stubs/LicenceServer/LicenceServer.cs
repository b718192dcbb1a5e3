// Stand-in for the Synora licence server, which cannot be reached from here. It always refuses:
// POST /v1/activate, /v1/check and /v1/deactivate answer {"ok":false,"error":"not_found",...}
// naming the key that was sent, and never a token.
//   dotnet run --project stubs/LicenceServer -- PORT     (listens on http://127.0.0.1:PORT/)
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Threading;

public static class LicenceServer
{
	public static int Main(string[] args)
	{
		int port;
		if (args.Length != 1 || !int.TryParse(args[0], out port))
		{
			Console.Error.WriteLine("usage: dotnet run --project stubs/LicenceServer -- PORT");
			return 1;
		}
		Start(port);
		Console.WriteLine("licence server stand-in on http://127.0.0.1:" + port + "/ (refuses every key)");
		Thread.Sleep(Timeout.Infinite);
		return 0;
	}

	public static HttpListener Start(int port)
	{
		var listener = new HttpListener();
		listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
		listener.Start();
		new Thread(() =>
		{
			while (listener.IsListening)
			{
				try { Answer(listener.GetContext()); }
				catch (Exception) { }
			}
		}) { IsBackground = true }.Start();
		return listener;
	}

	static void Answer(HttpListenerContext context)
	{
		HttpListenerResponse response = context.Response;
		string path = context.Request.Url.AbsolutePath;
		response.StatusCode = 404;
		if (context.Request.HttpMethod == "POST" && (path == "/v1/activate" || path == "/v1/check" || path == "/v1/deactivate"))
		{
			string key;
			try
			{
				using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
				using (JsonDocument body = JsonDocument.Parse(reader.ReadToEnd()))
					key = body.RootElement.GetProperty("key").GetString();
			}
			catch (Exception)
			{
				response.StatusCode = 400;
				response.Close();
				return;
			}
			byte[] answer = JsonSerializer.SerializeToUtf8Bytes(new { ok = false, error = "not_found", message = "The licence key " + key + " was not found." });
			response.ContentType = "application/json";
			response.OutputStream.Write(answer, 0, answer.Length);
		}
		response.Close();
	}
}
