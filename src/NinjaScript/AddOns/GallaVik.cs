using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Text;
using System.Windows;
using NinjaTrader.Code;
using NinjaTrader.Cbi;
using NinjaTrader.Core;
using NinjaTrader.Gui;
using NinjaTrader.NinjaScript;

namespace NinjaTrader.NinjaScript.AddOns
{
	/// <summary>
	/// Writes every execution to Documents\NinjaTrader 8\Synora\executions.csv so Synora can pick it up.
	/// </summary>
	/// <remarks>
	/// No login, no network code.
	///
	/// Every path in is wrapped, so a failure is reported and the row is dropped instead of throwing.
	///
	/// Paid feature. Nothing is written to executions.csv unless a Pro licence is active. On the
	/// free plan the logger still runs but discards what it hears, and back-fills once a licence appears.
	/// </remarks>
	public class GallaVik : AddOnBase
	{
		/// <summary>
		/// Column order here must match the field order in Write. ExecutionId has to stay first,
		/// because Start rebuilds the saved-id set from each line's first field.
		/// </summary>
		const string Header = "ExecutionId,Account,Instrument,Root,Action,Quantity,Price,Time,PointValue,TickSize,Commission,OrderName,IsEntry,IsExit";

		static readonly object fileLock = new object();
		/// <summary>
		/// Ids already in the file or written this session, guarded by fileLock. Because it is
		/// static, every instance shares one set, so a fill is written once per process. The
		/// header's own first field also lands here, which does no harm.
		/// </summary>
		static readonly HashSet<string> written = new HashSet<string>();
		// Accounts we are already subscribed to, so an account is never hooked twice and
		// no fill is written twice.
		static readonly HashSet<Account> hooked = new HashSet<Account>();

		static string filePath;
		static string statusPath;
		static bool started;
		static int fillsThisSession;
		// True only for the instance that actually ran Start. NinjaTrader applies state changes
		// to every AddOnBase instance, even ones that did nothing. Without this a second
		// instance's teardown would remove the first one's handlers.
		bool owner;

		protected override void OnStateChange()
		{
			if (State == State.SetDefaults)
			{
				Name        = "GallaVik";
				Description = "Writes every execution to Documents\\NinjaTrader 8\\Synora\\executions.csv for Synora.";
				return;
			}

			if (State == State.Terminated)
			{
				// Only the instance that started may unhook, or another window's teardown
				// would strip out a logger that is still writing.
				if (!owner) return;
				try
				{
					// Fully detach: remove the subscriptions, and clear started so a fresh
					// instance can start again.
					Account.AccountStatusUpdate -= OnAccountStatusUpdate;
					SynoraLicensing.Changed     -= OnLicenceChanged;
					lock (hooked)
					{
						foreach (Account a in hooked) a.ExecutionUpdate -= OnExecutionUpdate;
						hooked.Clear();
					}
					// Cleared under the same lock TryStart tests, so a new instance sees either
					// started or stopped, never a half state.
					lock (fileLock) { started = false; }
				}
				catch
				{
				}
				return;
			}

			TryStart();
		}

		// Start here as well as in OnStateChange, and attach the licence menu item to the window.
		protected override void OnWindowCreated(Window window)
		{
			TryStart();
			SynoraLicenceMenu.Attach(window);
		}

		protected override void OnWindowDestroyed(Window window)
		{
			SynoraLicenceMenu.Detach(window);
		}

		void TryStart()
		{
			// A second CHART window calls OnWindowCreated, so this can fire more than once.
			lock (fileLock)
			{
				// The test and the set happen under one lock, so two windows opening together
				// cannot both run Start.
				if (started) return;
				started = true;
				owner = true;
			}
			try { Start(); }
			catch (Exception ex) { Say("START FAILED: " + ex.Message); lock (fileLock) { started = false; owner = false; } }
		}

		void Start()
		{
			// UserDataDir is the user's documents folder, e.g. C:\Users\Me\Documents\NinjaTrader 8.
			string dataDir = Globals.UserDataDir;
			// Fallback when the platform gives no data folder, e.g. Documents\NinjaTrader 8.
			if (string.IsNullOrEmpty(dataDir))
				dataDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "NinjaTrader 8");

			string dir = Path.Combine(dataDir, "Synora");
			Directory.CreateDirectory(dir);
			filePath   = Path.Combine(dir, "executions.csv");
			statusPath = Path.Combine(dir, "logger-status.txt");
			// Remember what is already in the file so a restart never writes a fill twice.
			lock (fileLock)
			{
				// A new file gets the header only, so the first appended fill becomes line two.
				if (!File.Exists(filePath))
				{
					File.WriteAllText(filePath, Header + "\r\n", Encoding.UTF8);
				}
				else
				{
					foreach (string line in File.ReadAllLines(filePath))
					{
						// The id ends at the first comma outside quotes, since a quoted id may hold one.
						int comma = -1;
						bool quoted = false;
						for (int i = 0; i < line.Length && comma < 0; i++)
							if (line[i] == '"') quoted = !quoted; else if (line[i] == ',' && !quoted) comma = i;
						// comma > 0 skips blank lines and lines that start with a comma. A quoted
						// id is unquoted so it matches the raw ExecutionId that Write checks.
						if (comma > 0) written.Add(Unquote(line.Substring(0, comma)));
					}
				}
			}

			SynoraLicensing.Init(dir);
			SynoraLicensing.Changed += OnLicenceChanged;

			// Watch for accounts that appear later too.
			Account.AccountStatusUpdate += OnAccountStatusUpdate;

			List<Account> snapshot = new List<Account>();
			// Copy the accounts under the lock, then hook outside it, so back-filling and file
			// writes never run while Account.All is held.
			lock (Account.All) foreach (Account a in Account.All) snapshot.Add(a);
			foreach (Account a in snapshot) Hook(a);

			WriteStatus("started");
			if (SynoraLicensing.IsLicensed)
				Say("Pro licence active. Logging to " + filePath + "  (" + snapshot.Count + " account(s) watched)");
			else
				Say("no active Pro licence, so automatic logging is paused. Control Center: New > Synora Licence to activate. (Free plan: import NinjaTrader's CSV exports into Synora by hand.)");
		}

		void OnLicenceChanged()
		{
			WriteStatus("licence " + (SynoraLicensing.IsLicensed ? "active" : "not active"));
			// Losing the licence unhooks nothing. Write checks the licence on every fill, so
			// logging pauses without any teardown.
			if (!SynoraLicensing.IsLicensed) return;
			// A licence arrived while NinjaTrader was already running. Pull in whatever the
			// accounts already hold; Write skips fills that are already in the file.
			List<Account> snapshot = new List<Account>();
			// Copied first so BackFill, which writes files, runs without holding the hooked lock.
			lock (hooked) snapshot.AddRange(hooked);
			foreach (Account a in snapshot) BackFill(a);
		}

		// ------------------------------------------------------------------
		// Diagnostics. Two output paths:
		//
		// 1. NinjaTrader's own Output window, via Say.
		// 2. A status file at Documents\NinjaTrader 8\Synora\logger-status.txt.
		// ------------------------------------------------------------------

		static void WriteStatus(string what)
		{
			try
			{
				List<string> accounts = new List<string>();
				lock (hooked) foreach (Account a in hooked) accounts.Add(a.Name);

				File.WriteAllText(statusPath,
					"GallaVik v1.3.7 is running.\r\n" +
					"Licence    : " + SynoraLicensing.StatusText + "\r\n" +
					"Last event : " + what + " at " + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "\r\n" +
					"Saving to  : " + filePath + "\r\n" +
					"Accounts   : " + string.Join(", ", accounts) + "\r\n" +
					"Fills saved since NinjaTrader started: " + fillsThisSession + "\r\n",
					Encoding.UTF8);
			}
			catch
			{
			}
		}

		void OnAccountStatusUpdate(object sender, AccountStatusEventArgs e)
		{
			Hook(sender as Account ?? e.Account);
		}

		void Hook(Account a)
		{
			if (a == null) return;
			lock (hooked)
			{
				// Add returns false for an account already hooked, which keeps a second
				// subscription and double events away.
				if (!hooked.Add(a)) return;
			}
			Say("watching account " + a.Name);
			a.ExecutionUpdate += OnExecutionUpdate;
			// Back-fill runs after subscribing, so a fill that lands between the two steps is
			// still caught. Anything seen both ways is dropped by the written check.
			BackFill(a);
		}

		// ExecutionUpdate only fires for fills that happen while the logger is running.
		// Earlier fills are read from the account's executions.
		void BackFill(Account a)
		{
			List<Execution> list = new List<Execution>();
			try
			{
				// A failure while copying is swallowed, so the list may be partial or empty and
				// only those fills are written.
				lock (a.Executions)
					foreach (Execution e in a.Executions) list.Add(e);
			}
			catch
			{
			}
			foreach (Execution e in list) Write(e);
		}

		void OnExecutionUpdate(object sender, ExecutionEventArgs e)
		{
			if (e == null || e.Execution == null) return;
			Write(e.Execution);
		}

		// Every number is fixed to the invariant culture so a European Windows locale cannot write
		// a comma inside a number.
		void Write(Execution ex)
		{
			try
			{
				if (ex == null || ex.Instrument == null || ex.Account == null) return;

				// Free plan: note the fill and skip it.
				if (!SynoraLicensing.IsLicensed)
				{
					// The id is not recorded on the free plan, so the same fill can still be
					// written once a licence arrives and back-fill runs.
					SynoraLicensing.NoteSkippedFill();
					return;
				}

				string id = ex.ExecutionId;
				if (string.IsNullOrEmpty(id)) return;

				CultureInfo inv     = CultureInfo.InvariantCulture;
				// Any position other than Long, including Flat, is written as Sell.
				string      action  = ex.MarketPosition == MarketPosition.Long ? "Buy" : "Sell";
				string      line    = string.Join(",",
					Csv(id),
					Csv(ex.Account.Name),
					Csv(ex.Instrument.FullName),
					Csv(ex.Instrument.MasterInstrument.Name),
					action,
					ex.Quantity.ToString(inv),
					ex.Price.ToString("R", inv),
					ex.Time.ToString("yyyy-MM-dd HH:mm:ss.fff", inv),
					ex.Instrument.MasterInstrument.PointValue.ToString("R", inv),
					ex.Instrument.MasterInstrument.TickSize.ToString("R", inv),
					ex.Commission.ToString("R", inv),
					Csv(ex.Name ?? ""),
					ex.IsEntry ? "1" : "0",
					ex.IsExit ? "1" : "0");

				lock (fileLock)
				{
					// The line is built outside the lock to keep it short. The id is added only
					// after the append succeeds, so a failed write can be retried when the fill
					// arrives again.
					if (written.Contains(id)) return;       // the same fill can arrive twice
					File.AppendAllText(filePath, line + "\r\n", Encoding.UTF8);
					written.Add(id);
					++fillsThisSession;
				}

				WriteStatus("saved fill " + action + " " + ex.Quantity + " " + ex.Instrument.FullName + " @ " + ex.Price.ToString(inv) + " (" + ex.Account.Name + ")");
				Say("saved " + action + " " + ex.Quantity + " " + ex.Instrument.FullName + " @ " + ex.Price.ToString(inv) + " on " + ex.Account.Name);
			}
			catch (Exception err)
			{
				Say("write failed: " + err.Message);
			}
		}

		// ------------------------------------------------------------------
		// CSV helpers.
		// ------------------------------------------------------------------

		// Quote any field that carries a comma, a quote or a line break, and double the quotes inside it.
		static string Csv(string s)
		{
			if (s == null) return "";
			// Only special characters force quoting. For example, Acct,1 becomes "Acct,1", and He
			// said "hi" becomes "He said ""hi""".
			if (s.IndexOfAny(new char[] { ',', '"', '\r', '\n' }) < 0) return s;
			return "\"" + s.Replace("\"", "\"\"") + "\"";
		}

		static string Unquote(string s)
		{
			s = s.Trim();
			// This reverses Csv for one field: "a""b" becomes a"b. Text shorter than two
			// characters or not wrapped in quotes comes back trimmed but otherwise unchanged.
			if (s.Length < 2 || s[0] != '"' || s[s.Length - 1] != '"') return s;
			return s.Substring(1, s.Length - 2).Replace("\"\"", "\"");
		}

		internal static void Say(string msg)
		{
			// Output failures are swallowed so a diagnostic message can never break a write or a
			// state change.
			try { NinjaTrader.Code.Output.Process("GallaVik: " + msg, PrintTo.OutputTab1); } catch { }
		}

	}
}
