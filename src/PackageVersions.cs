using System;

namespace SetupLanbero
{
	/// <summary>
	/// Holds information about Setup package and installed Kit version
	/// </summary>
	public static class PackageVersions
	{
		// this version will be changed on each new Kit release
		public static Version KitVersion = new Version("1.0.0.1030");

		// this version will be changed on each new Setup release
		public static Version InstallerVersion = new Version("1.0.0.49");
	}
}
