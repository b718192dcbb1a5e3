using System.Globalization;
using System.Resources;

namespace NinjaTrader.Custom
{
	public partial class Resource
	{
		// Null means the current UI culture.
		static CultureInfo resourceCulture = null;

		static ResourceManager resourceManager;

		/// <summary>
		/// Reads this assembly's NinjaTrader.Custom.Resource resources, built from Resource.resx.
		/// </summary>
		static ResourceManager ResourceManager
		{
			get
			{
				if (resourceManager == null)
					resourceManager = new ResourceManager("NinjaTrader.Custom.Resource", typeof(Resource).Assembly);
				return resourceManager;
			}
		}
	}
}
