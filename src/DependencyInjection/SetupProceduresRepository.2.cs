/*
 * Picks the setup procedure for the configured setup mode, returning one of the two procedure
 * instances given to the constructor rather than creating new ones.
 */
namespace SetupLanbero.DependencyInjection
{
	using Interfaces;
	using Interfaces.Core;
	using Interfaces.SetupProcedures;

	using SetupProcedures;

	public class SetupProceduresRepository : IFactory<ISetupProcedure, ISetupConfig>
	{
		public SetupProceduresRepository(
			ISetupProcedure driversSetup,
			IExtractDriversSetupProcedure extractDrivers)
		{
			this._driversSetup = driversSetup;
			this._extractDrivers = extractDrivers;
		}

		/// <summary>
		/// args must be non-null, since its mode is read straight away; a mode other than the two
		/// handled throws SetupException with SetupProcedure_UnexpectedSetupMode.
		/// </summary>
		public ISetupProcedure Create(ISetupConfig args)
		{
			switch (args.ConfiguredMode)
			{
				case SetupMode.InstallDrivers:
					return this._driversSetup;
				case SetupMode.ExtractDrivers:
					// The destination is written onto the shared extract instance, so each call
					// overwrites the path seen by every holder of that object.
					var extractDrivers = this._extractDrivers;
					extractDrivers.DestinationRootDirectory = args.ExtractDriversRootPath;
					return extractDrivers;
				default:
					throw new Core.SetupException(
						InternalErrorCode.SetupProcedure_UnexpectedSetupMode,
						string.Format("There's no valid setup procedure for mode {0}", args.ConfiguredMode));
			}
		}

		private readonly ISetupProcedure _driversSetup;
		private readonly IExtractDriversSetupProcedure _extractDrivers;
	}
}
