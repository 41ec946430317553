using System.Globalization;

namespace Ixtarex.Authentication
{
	/// <summary>
	/// What a login tells the backend about the device: its country (the -Country argument, or
	/// the system's region) and model.
	/// </summary>
	public class DeviceInfos
	{
		public string Country { get; set; }

		public string Model { get; set; }

		public static DeviceInfos FromDevice(string country)
		{
			string region = "";
			try
			{
				region = RegionInfo.CurrentRegion.TwoLetterISORegionName;
			}
			catch (System.ArgumentException)
			{
			}
			return new DeviceInfos
			{
				Country = string.IsNullOrEmpty(country) ? region : country,
				Model = Ixtarex.Engine.PlatformInfo.DeviceModel
			};
		}
	}
}
