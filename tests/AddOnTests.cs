/*
 * These tests drive the add-on through Platform.Start and account events, then read back the
 * executions CSV and status file it writes under the data folder. Each test gets its own temporary
 * folder and ends in Terminated, so no instance stays hooked to accounts used later. Licensing
 * state is forced by Licence.Set, which writes the licensing client's private static fields by
 * reflection.
 */
using System.Globalization;
using System.IO;
using NinjaTrader.Cbi;
using NinjaTrader.NinjaScript;
using NinjaTrader.NinjaScript.AddOns;
using Xunit;

public class AddOnTests
{
	/// <summary>
	/// This is the column order every written row must follow, and the first line a new file holds.
	/// </summary>
	const string Header = "ExecutionId,Account,Instrument,Root,Action,Quantity,Price,Time,PointValue,TickSize,Commission,OrderName,IsEntry,IsExit";

	[Fact]
	public void StartCreatesTheFileWithItsHeaderAndTheStatusFile()
	{
		string dir = Platform.NewFolder();
		GallaVik addOn = null;
		string output = Platform.Output(() => addOn = Platform.Start(dir, new Account { Name = "Sim101" }));
		try
		{
			Assert.Equal("GallaVik", addOn.Name);
			// A fresh folder's file is expected to hold only the header.
			Assert.Equal(new[] { Header }, Platform.Rows(dir));
			Assert.Contains("Accounts   : Sim101", File.ReadAllText(Path.Combine(dir, "Synora", "logger-status.txt")));
			Assert.Contains("GallaVik: watching account Sim101", output);
		}
		finally { addOn.SetState(State.Terminated); }
	}

	[Fact]
	public void ALicensedFillIsWrittenOnceInTheHeadersOrder()
	{
		Licence.Set(true);
		string dir = Platform.NewFolder();
		// The comma in the account name, the quotes in the order name and a comma-decimal culture
		// test escaping and formatting. The expected row quotes "Acct,1", doubles inner quotes,
		// writes 100.5 and 2.09 with points, Sell for Short and 0,1 for the flags.
		var account = new Account { Name = "Acct,1" };
		GallaVik addOn = Platform.Start(dir, account);
		CultureInfo culture = CultureInfo.CurrentCulture;
		var commaDecimal = (CultureInfo)CultureInfo.InvariantCulture.Clone();
		commaDecimal.NumberFormat.NumberDecimalSeparator = ",";
		commaDecimal.NumberFormat.NumberGroupSeparator = ".";
		try
		{
			CultureInfo.CurrentCulture = commaDecimal;
			Execution fill = Platform.Fill(account, "written-1");
			fill.MarketPosition = MarketPosition.Short;
			fill.Quantity = 1200;
			fill.Commission = 2.09;
			fill.Name = "He said \"hi\"";
			fill.IsEntry = false;
			fill.IsExit = true;
			account.RaiseExecutionUpdate(fill);
			// The same fill raised twice must still give a single row.
			account.RaiseExecutionUpdate(fill);
			Assert.Equal(new[] { Header, "written-1,\"Acct,1\",ES 03-27,ES,Sell,1200,100.5,2026-12-11 14:30:01.250,50,0.25,2.09,\"He said \"\"hi\"\"\",0,1" },
				Platform.Rows(dir));
		}
		finally
		{
			// The culture is restored in finally so a failed assertion does not leave comma
			// decimals for later tests.
			CultureInfo.CurrentCulture = culture;
			addOn.SetState(State.Terminated);
		}
	}

	[Fact]
	public void ANewStartOverAnExistingFileWritesNoFillTwice()
	{
		Licence.Set(true);
		string dir = Platform.NewFolder();
		Directory.CreateDirectory(Path.Combine(dir, "Synora"));
		// The first saved id contains a comma and is quoted, so matching it to the account's
		// "saved,1" fill means reading the field unquoted. The file must end up byte-for-byte
		// unchanged.
		string[] saved = { Header, "\"saved,1\",Sim101,ES 03-27,ES,Buy,1,100.5,2026-12-11 14:30:01.250,50,0.25,0,Entry,1,0",
			"saved-2,Sim101,ES 03-27,ES,Buy,1,100.5,2026-12-11 14:30:01.250,50,0.25,0,Entry,1,0" };
		File.WriteAllLines(Path.Combine(dir, "Synora", "executions.csv"), saved);
		var account = new Account { Name = "Sim101" };
		account.Executions.AddRange(new[] { Platform.Fill(account, "saved,1"), Platform.Fill(account, "saved-2") });

		Platform.Start(dir, account).SetState(State.Terminated);

		Assert.Equal(saved, Platform.Rows(dir));
	}

	[Fact]
	public void EarlierFillsAreBackFilledWhenAnAccountConnectsAndWhenALicenceArrives()
	{
		Licence.Set(true);
		string dir = Platform.NewFolder();
		GallaVik addOn = Platform.Start(dir);
		try
		{
			var later = new Account { Name = "Later" };
			later.Executions.Add(Platform.Fill(later, "backfill-1"));
			// An account announced after start must have its earlier fills written as row 1.
			Account.RaiseAccountStatusUpdate(later);
			Assert.Equal("backfill-1", Platform.Rows(dir)[1].Split(',')[0]);

			Licence.Set(false);
			var unlicensed = new Account { Name = "Unlicensed" };
			unlicensed.Executions.Add(Platform.Fill(unlicensed, "backfill-2"));
			// Without a licence, the newly announced account's fill is not written and the file
			// stays at two lines.
			Account.RaiseAccountStatusUpdate(unlicensed);
			Assert.Equal(2, Platform.Rows(dir).Length);

			Licence.Set(true);
			// RaiseChanged is invoked by reflection once the licence is back, and the held-back
			// fill must then become row 2.
			Licence.Raise("RaiseChanged");
			Assert.Equal("backfill-2", Platform.Rows(dir)[2].Split(',')[0]);
		}
		finally { addOn.SetState(State.Terminated); }
	}

	[Fact]
	public void TheFreePlanSkipsFillsAndSaysSoOnce()
	{
		Licence.Set(false);
		// skippedNoted is static, so it is reset here in case an earlier test set it. Two skipped
		// fills must then produce the notice exactly once.
		Licence.Field("skippedNoted").SetValue(null, false);
		string dir = Platform.NewFolder();
		var account = new Account { Name = "Sim101" };
		GallaVik addOn = Platform.Start(dir, account);
		try
		{
			string output = Platform.Output(() =>
			{
				account.RaiseExecutionUpdate(Platform.Fill(account, "free-1"));
				account.RaiseExecutionUpdate(Platform.Fill(account, "free-2"));
			});
			Assert.Equal(new[] { Header }, Platform.Rows(dir));
			Assert.Single(output.Split('\n'), l => l.Contains("a fill was not saved because there is no active Pro licence"));
		}
		finally { addOn.SetState(State.Terminated); }
	}

	[Fact]
	public void TerminatedUnhooksAndANewInstanceStartsAgain()
	{
		Licence.Set(true);
		string dir = Platform.NewFolder();
		var account = new Account { Name = "Sim101" };
		Platform.Start(dir, account).SetState(State.Terminated);

		account.RaiseExecutionUpdate(Platform.Fill(account, "stopped-1"));
		// After Terminated, the old instance must ignore fills. A second instance on the same
		// folder and account must record the next one.
		Assert.Single(Platform.Rows(dir));

		GallaVik again = Platform.Start(dir, account);
		account.RaiseExecutionUpdate(Platform.Fill(account, "stopped-2"));
		again.SetState(State.Terminated);
		Assert.Equal("stopped-2", Platform.Rows(dir)[1].Split(',')[0]);
	}
}
