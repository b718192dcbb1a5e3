/*
 * This test checks that a Resource property returns its text from the embedded resources.
 */
using Xunit;

public class ResourceTests
{
	[Fact]
	public void APropertyReadsItsTextFromTheResources()
	{
		Assert.Equal("Text position fine top left", NinjaTrader.Custom.Resource.TextPositionFine_TopLeft);
	}
}
