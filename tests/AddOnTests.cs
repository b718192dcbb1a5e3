using System.IO;
using NinjaTrader.NinjaScript;
using Xunit;

public class AddOnTests
{
	[Fact]
	public void StartCreatesTheFileWithItsHeaderAndTheStatusFile()
	{
		var addOn = Platform.Start(out string synora);
		try
		{
			Assert.Equal("GallaVik", addOn.Name);
			Assert.Equal(new[] { "ExecutionId,Account,Instrument,Root,Action,Quantity,Price,Time,PointValue,TickSize,Commission,OrderName,IsEntry,IsExit" },
				File.ReadAllLines(Path.Combine(synora, "executions.csv")));
			Assert.StartsWith("GallaVik v1.3.7 is running.", File.ReadAllText(Path.Combine(synora, "logger-status.txt")));
		}
		finally { addOn.SetState(State.Terminated); }
	}
}
