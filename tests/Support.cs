using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using NinjaTrader.Cbi;
using NinjaTrader.Core;
using NinjaTrader.NinjaScript;
using NinjaTrader.NinjaScript.AddOns;
using Xunit;

// The add-on's state is static (GallaVik's start and SynoraLicensing.Init act once per process).
[assembly: CollectionBehavior(DisableTestParallelization = true)]

static class Platform
{
	public static string NewFolder()
	{
		return Directory.CreateTempSubdirectory().FullName;
	}

	// Does what the platform does at start-up: its accounts, a data folder, then GallaVik out of SetDefaults.
	public static GallaVik Start(string dataDir, params Account[] accounts)
	{
		lock (Account.All) { Account.All.Clear(); Account.All.AddRange(accounts); }
		Globals.UserDataDir = dataDir;
		var addOn = new GallaVik();
		addOn.SetState(State.SetDefaults);
		addOn.SetState(State.Active);
		return addOn;
	}

	public static string[] Rows(string dataDir)
	{
		return File.ReadAllLines(Path.Combine(dataDir, "Synora", "executions.csv"));
	}

	public static Execution Fill(Account account, string id)
	{
		return new Execution
		{
			ExecutionId = id, Account = account, MarketPosition = MarketPosition.Long, Quantity = 1, Price = 100.5,
			Time = new DateTime(2026, 12, 11, 14, 30, 1, 250), Name = "Entry", IsEntry = true,
			Instrument = new Instrument { FullName = "ES 03-27", MasterInstrument = new MasterInstrument { Name = "ES", PointValue = 50, TickSize = 0.25 } }
		};
	}

	// What the platform's Output window shows while the action runs.
	public static string Output(Action action)
	{
		TextWriter console = Console.Out;
		var output = new StringWriter();
		Console.SetOut(output);
		try { action(); }
		finally { Console.SetOut(console); }
		return output.ToString();
	}
}

// No licence key can be made here, so a test that needs a licence sets the client's state itself.
static class Licence
{
	public static void Set(bool active, string key = "")
	{
		Field("key").SetValue(null, key);
		Field("token").SetValue(null, active ? "token" : "");
		Field("expires").SetValue(null, active ? DateTimeOffset.UtcNow.AddDays(1).ToUnixTimeSeconds() : 0L);
	}

	public static FieldInfo Field(string name)
	{
		return typeof(SynoraLicensing).GetField(name, BindingFlags.NonPublic | BindingFlags.Static);
	}

	public static void Raise(string method)
	{
		typeof(SynoraLicensing).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
	}
}

// The licence client's two server addresses, on this machine; nothing listens there unless a test serves.
static class Api
{
	public static int First, Second;

	[ModuleInitializer]
	internal static void PointTheClientHere()
	{
		var first = new TcpListener(IPAddress.Loopback, 0);
		var second = new TcpListener(IPAddress.Loopback, 0);
		first.Start();
		second.Start();
		First = ((IPEndPoint)first.LocalEndpoint).Port;
		Second = ((IPEndPoint)second.LocalEndpoint).Port;
		first.Stop();
		second.Stop();
		Environment.SetEnvironmentVariable("SYNORA_API", "http://127.0.0.1:" + First + ",http://127.0.0.1:" + Second);
	}

	// Answers every request with this status and body, until disposed.
	public static HttpListener Serve(int port, int status, string body)
	{
		var listener = new HttpListener();
		listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
		listener.Start();
		new Thread(() =>
		{
			try
			{
				while (true)
				{
					HttpListenerResponse response = listener.GetContext().Response;
					byte[] bytes = Encoding.UTF8.GetBytes(body);
					response.StatusCode = status;
					response.ContentType = body.StartsWith("{") ? "application/json" : "text/html";
					response.OutputStream.Write(bytes, 0, bytes.Length);
					response.Close();
				}
			}
			catch (Exception) { }
		}) { IsBackground = true }.Start();
		return listener;
	}
}
