// Stand-in for the trading platform that loads this add-on (NinjaTrader 8). Not the platform: only
// the members the add-on calls, plus the platform-side calls that move an add-on through its states
// and raise account events, so that a host (example/, tests/) can drive it. Compiled into the
// add-on's own assembly (see src/NinjaTrader.Custom.csproj).
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;

namespace NinjaTrader.NinjaScript
{
	public enum State { SetDefaults, Configure, Active, Terminated }

	public abstract class AddOnBase
	{
		public string Name { get; set; }
		public string Description { get; set; }
		public State State { get; private set; }

		protected virtual void OnStateChange() { }
		protected virtual void OnWindowCreated(Window window) { }
		protected virtual void OnWindowDestroyed(Window window) { }

		// Platform side: moves the add-on to a state.
		public void SetState(State state)
		{
			State = state;
			OnStateChange();
		}
	}
}

namespace NinjaTrader.Gui
{
	public enum PrintTo { OutputTab1 }
}

namespace NinjaTrader.Code
{
	// The Output window: here, standard output.
	public static class Output
	{
		public static void Process(string message, NinjaTrader.Gui.PrintTo printTo)
		{
			Console.WriteLine(message);
		}
	}
}

namespace NinjaTrader.Core
{
	public static class Globals
	{
		// The platform's user data folder; the platform sets it.
		public static string UserDataDir { get; set; } =
			Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "NinjaTrader 8");
	}
}

namespace NinjaTrader.Cbi
{
	public enum MarketPosition { Flat, Long, Short }

	public class Account
	{
		public static readonly List<Account> All = new List<Account>();
		public static event EventHandler<AccountStatusEventArgs> AccountStatusUpdate;

		public string Name { get; set; }
		public List<Execution> Executions { get; } = new List<Execution>();
		public event EventHandler<ExecutionEventArgs> ExecutionUpdate;

		// Platform side: announces an account whose status changed (e.g. it connected).
		public static void RaiseAccountStatusUpdate(Account account)
		{
			AccountStatusUpdate?.Invoke(account, new AccountStatusEventArgs { Account = account });
		}

		// Platform side: reports a fill on this account.
		public void RaiseExecutionUpdate(Execution execution)
		{
			ExecutionUpdate?.Invoke(this, new ExecutionEventArgs { Execution = execution });
		}
	}

	public class AccountStatusEventArgs : EventArgs
	{
		public Account Account { get; set; }
	}

	public class ExecutionEventArgs : EventArgs
	{
		public Execution Execution { get; set; }
	}

	public class Execution
	{
		public string ExecutionId { get; set; }
		public Account Account { get; set; }
		public Instrument Instrument { get; set; }
		public MarketPosition MarketPosition { get; set; }
		public int Quantity { get; set; }
		public double Price { get; set; }
		public DateTime Time { get; set; }
		public double Commission { get; set; }
		public string Name { get; set; }
		public bool IsEntry { get; set; }
		public bool IsExit { get; set; }
	}

	public class Instrument
	{
		public string FullName { get; set; }
		public MasterInstrument MasterInstrument { get; set; }
	}

	public class MasterInstrument
	{
		public string Name { get; set; }
		public double PointValue { get; set; }
		public double TickSize { get; set; }
	}
}
