using System;
using System.IO;
using NinjaTrader.Core;
using NinjaTrader.NinjaScript;
using NinjaTrader.NinjaScript.AddOns;
using Xunit;

// The add-on's state is static (GallaVik's start and SynoraLicensing.Init act once per process).
[assembly: CollectionBehavior(DisableTestParallelization = true)]

static class Platform
{
	// Does what the platform does at start-up: a data folder, then GallaVik out of SetDefaults.
	public static GallaVik Start(out string synora)
	{
		Globals.UserDataDir = Directory.CreateTempSubdirectory().FullName;
		synora = Path.Combine(Globals.UserDataDir, "Synora");
		var addOn = new GallaVik();
		addOn.SetState(State.SetDefaults);
		addOn.SetState(State.Active);
		return addOn;
	}
}
