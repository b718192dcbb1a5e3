/*
 * These tests check the licensing client's messages and saved state against servers started on the
 * two loopback ports Api chose. LicenceServer refuses every key, and Api.Serve answers with a
 * fixed status and body. Licence.Set, Licence.Field and Init put the client's private static state
 * into a known shape first.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using NinjaTrader.NinjaScript.AddOns;
using Xunit;

public class LicensingTests
{
	/// <summary>
	/// This is the expected message when no server answers at all.
	/// </summary>
	const string CouldNotReach = "Could not reach the Synora licence server. Check your internet connection and try again.";

	/// <summary>
	/// Every activation in these tests is expected to fail, so the helper asserts false and returns
	/// the message shown.
	/// </summary>
	static string Activate(string key)
	{
		string message;
		Assert.False(SynoraLicensing.Activate(key, out message));
		return message;
	}

	[Fact]
	public void ActivateShowsTheServersAnswerAndWhenThereIsNone()
	{
		Licence.Set(false);
		using (HttpListener server = LicenceServer.Start(Api.First))
		{
			// A too-short key gets the paste prompt. A valid one is trimmed and upper-cased before
			// sending, as the server's echo of TRDJ-12345678 shows.
			Assert.Equal("Please paste your licence key (it starts with TRDJ-).", Activate(" trdj-1234 "));
			Assert.Equal("The licence key TRDJ-12345678 was not found.", Activate(" trdj-12345678 "));
		}
		// First is closed here, so this answer comes from Second. A body without a message gets
		// the generic refusal text.
		using (Api.Serve(Api.Second, 403, "{\"ok\":false,\"error\":\"revoked\"}"))
			Assert.Equal("That key could not be activated.", Activate("TRDJ-12345678"));

		Assert.Equal(CouldNotReach, Activate("TRDJ-12345678"));
		using (Api.Serve(Api.First, 502, "<html>Bad gateway</html>"))
		{
			using (Api.Serve(Api.Second, 502, "<html>Bad gateway</html>"))
				Assert.Equal(CouldNotReach, Activate("TRDJ-12345678"));
			// apiIndex is set back to 0, so with First answering 502, the "Unknown key." text must
			// come from Second's 404 body.
			Licence.Field("apiIndex").SetValue(null, 0);
			using (Api.Serve(Api.Second, 404, "{\"ok\":false,\"message\":\"Unknown key.\"}"))
				Assert.Equal("Unknown key.", Activate("TRDJ-12345678"));
		}
		// No failed activation may leave a key behind.
		Assert.Equal("", SynoraLicensing.Key);
	}

	[Fact]
	public void AnOkWhoseTokenFailsVerificationIsSavedButNotLicensed()
	{
		Licence.Set(false);
		SynoraLicensing.Init(Platform.NewFolder());
		// The claims carry the key, this machine's id, a plan and an expiry 30 days ahead. The
		// signature part is arbitrary text, so the token must fail verification, yet both the
		// claimed key and the token are expected saved as the file's two lines.
		string claims = "{\"k\":\"TRDJ-CLAIMED-KEY\",\"m\":\"" + SynoraLicensing.MachineId() + "\",\"p\":\"pro-yearly\",\"exp\":"
			+ DateTimeOffset.UtcNow.AddDays(30).ToUnixTimeSeconds() + "}";
		string token = Base64Url(claims) + "." + Base64Url("not the server's signature");
		using (Api.Serve(Api.First, 200, "{\"ok\":true,\"token\":\"" + token + "\",\"computers\":1,\"max\":2}"))
			Assert.Equal("The licence server answered, but the reply could not be verified. Please email support@synora.example.", Activate("trdj-12345678"));

		Assert.False(SynoraLicensing.IsLicensed);
		Assert.Equal("TRDJ-CLAIMED-KEY", SynoraLicensing.Key);
		Assert.Equal(new[] { "TRDJ-CLAIMED-KEY", token }, File.ReadAllLines((string)Licence.Field("filePath").GetValue(null)));
		Assert.Equal("Not active. Connect to the internet and open New > Synora Licence.", SynoraLicensing.StatusText);
	}

	[Fact]
	public void DeactivateClearsTheKeyAndTokenWhetherOrNotTheServerAnswers()
	{
		SynoraLicensing.Init(Platform.NewFolder());
		string path = (string)Licence.Field("filePath").GetValue(null);
		string message;
		Licence.Set(false);
		// With no key held, Deactivate returns false.
		Assert.False(SynoraLicensing.Deactivate(out message));
		Assert.Equal("There is no licence on this computer.", message);

		Licence.Set(true, "TRDJ-12345678");
		// Whether the refusing server answers or nothing listens, Deactivate must succeed. It
		// clears the key and token, with a different message when unreached.
		using (LicenceServer.Start(Api.First))
			Assert.True(SynoraLicensing.Deactivate(out message));
		Assert.Equal("This computer has been deactivated. You can now use your key on another computer.", message);
		Assert.False(SynoraLicensing.IsLicensed);
		Assert.Equal(new[] { "", "" }, File.ReadAllLines(path));

		Licence.Set(true, "TRDJ-12345678");
		Assert.True(SynoraLicensing.Deactivate(out message));
		Assert.StartsWith("Removed from this computer. (The licence server could not be reached;", message);
		Assert.False(SynoraLicensing.IsLicensed);
		Assert.Equal("", SynoraLicensing.Key);
		Assert.Equal("No licence key entered. Automatic logging is paused.", SynoraLicensing.StatusText);
	}

	[Fact]
	public void RefreshRevokesOnlyOnTheThreeErrorsAndRaisesChangedOnARealChange()
	{
		int changed = 0;
		Action count = () => changed++;
		SynoraLicensing.Changed += count;
		try
		{
			// Each of these three errors must revoke the licence, keep the key, store the server's
			// message and raise Changed once, giving 3 in all.
			foreach (string error in new[] { "inactive", "not_found", "not_activated" })
			{
				Licence.Set(true, "TRDJ-12345678");
				using (Api.Serve(Api.First, 200, "{\"ok\":false,\"error\":\"" + error + "\",\"message\":\"Your subscription has ended.\"}"))
					SynoraLicensing.Refresh();
				Assert.False(SynoraLicensing.IsLicensed);
				Assert.Equal("TRDJ-12345678", SynoraLicensing.Key);
				Assert.Equal("Your subscription has ended.", SynoraLicensing.LastMessage);
				Assert.Equal("Not active: Your subscription has ended.", SynoraLicensing.StatusText);
			}
			Assert.Equal(3, changed);

			Licence.Set(true, "TRDJ-12345678");
			// A 503 and then an unreachable server must both leave the licence active and raise no
			// Changed.
			using (Api.Serve(Api.First, 503, "{\"ok\":false,\"error\":\"busy\"}"))
				SynoraLicensing.Refresh();
			SynoraLicensing.Refresh();
			Assert.True(SynoraLicensing.IsLicensed);
			Assert.Equal(3, changed);
		}
		finally { SynoraLicensing.Changed -= count; }
	}

	static string Base64Url(string text)
	{
		// The result is Base64url: standard Base64 with padding dropped, + as - and / as _.
		return Convert.ToBase64String(Encoding.UTF8.GetBytes(text)).TrimEnd('=').Replace('+', '-').Replace('/', '_');
	}
}
