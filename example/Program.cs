// Plays the platform's part for GallaVik through the stand-in in stubs/NinjaTrader:
//   dotnet run --project example -- FILLS.csv DATA_FOLDER
// FILLS.csv holds executions.csv's own columns, in its order.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using NinjaTrader.Cbi;
using NinjaTrader.Core;
using NinjaTrader.NinjaScript;
using NinjaTrader.NinjaScript.AddOns;

static class Program
{
	static int Main(string[] args)
	{
		// Exactly two arguments are required: the fills CSV and the folder used as the platform's
		// user data folder. A wrong count returns 2, a missing fills file returns 1, and a
		// completed run returns 0.
		if (args.Length != 2)
		{
			Console.Error.WriteLine("usage: dotnet run --project example -- FILLS.csv DATA_FOLDER");
			return 2;
		}
		if (!File.Exists(args[0]))
		{
			Console.Error.WriteLine("no such fills file: " + args[0]);
			return 1;
		}

		// The data folder and the Sim101 account are set before the add-on reaches Active, the
		// same order Platform.Start uses in the tests.
		Globals.UserDataDir = args[1];
		var accounts = new Dictionary<string, Account>();
		accounts["Sim101"] = new Account { Name = "Sim101" };
		lock (Account.All) Account.All.Add(accounts["Sim101"]);

		var addOn = new GallaVik();
		addOn.SetState(State.SetDefaults);
		addOn.SetState(State.Active);

		CultureInfo inv = CultureInfo.InvariantCulture;
		foreach (string line in File.ReadAllLines(args[0]))
		{
			// Blank lines and the header row are skipped. Every other line must have at least 14
			// fields, since f[13] is read.
			if (line.Trim().Length == 0 || line.StartsWith("ExecutionId,")) continue;
			List<string> f = Fields(line);
			Account account;
			// An account first named in the file is created once, added to Account.All under its
			// lock, and announced before its first fill. Later rows reuse it through the
			// dictionary, and Sim101 is never announced.
			if (!accounts.TryGetValue(f[1], out account))
			{
				account = accounts[f[1]] = new Account { Name = f[1] };
				lock (Account.All) Account.All.Add(account);
				Account.RaiseAccountStatusUpdate(account);
			}
			// Only "Buy" maps to Long; any other action is Short. Only "1" sets IsEntry or IsExit.
			// Numbers and the yyyy-MM-dd HH:mm:ss.fff time parse with the invariant culture, so
			// "100.5" reads the same on any machine.
			var fill = new Execution
			{
				ExecutionId    = f[0],
				Account        = account,
				Instrument     = new Instrument
				{
					FullName         = f[2],
					MasterInstrument = new MasterInstrument { Name = f[3], PointValue = double.Parse(f[8], inv), TickSize = double.Parse(f[9], inv) }
				},
				MarketPosition = f[4] == "Buy" ? MarketPosition.Long : MarketPosition.Short,
				Quantity       = int.Parse(f[5], inv),
				Price          = double.Parse(f[6], inv),
				Time           = DateTime.ParseExact(f[7], "yyyy-MM-dd HH:mm:ss.fff", inv),
				Commission     = double.Parse(f[10], inv),
				Name           = f[11],
				IsEntry        = f[12] == "1",
				IsExit         = f[13] == "1"
			};
			// The fill joins the account's list before the event is raised, so a handler reading
			// Executions already finds it.
			lock (account.Executions) account.Executions.Add(fill);
			account.RaiseExecutionUpdate(fill);
		}

		addOn.SetState(State.Terminated);
		return 0;
	}

	// One CSV line: fields may be quoted, with "" for a quote inside.
	static List<string> Fields(string line)
	{
		var fields = new List<string>();
		var field = new StringBuilder();
		bool quoted = false;
		for (int i = 0; i < line.Length; i++)
		{
			char c = line[i];
			// Inside quotes, a doubled quote adds one quote and skips its pair. Any other quote
			// toggles quoting, and commas split only outside quotes. Example: "x,""y""",z gives
			// x,"y" and z.
			if (c == '"' && quoted && i + 1 < line.Length && line[i + 1] == '"') { field.Append(c); i++; }
			else if (c == '"') quoted = !quoted;
			else if (c == ',' && !quoted) { fields.Add(field.ToString()); field.Clear(); }
			else field.Append(c);
		}
		// The last field is added after the loop, so "a," yields "a" and an empty field, and an
		// empty line yields one empty field.
		fields.Add(field.ToString());
		return fields;
	}
}
