using System;
using System.IO;
using System.Reflection;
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
	public static void Set(bool active)
	{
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
