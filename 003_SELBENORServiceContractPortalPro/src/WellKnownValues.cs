namespace SELBENOR.ServiceContract.PortalProcessing
{
	/// <summary>
	/// These are string values compared against incoming data, so they must match the sender's
	/// spelling exactly.
	/// </summary>
	public class WellKnownLoginTypes
	{
		public const string ClientPostmaster = "client_postmaster";
		public const string ClientEmployee = "client_employee";
		public const string StbEmployee = "stb_employee";
	}

	/// <summary>
	/// The values differ in letter case, so any comparison against them depends on how callers
	/// compare.
	/// </summary>
	public class WellKnownClientTypes
	{
		/// <summary>
		/// Standardkanzlei
		/// </summary>
		public const string Dorrinex = "DORRINEX";
		/// <summary>
		/// Erweiterung für Mandantenpostfächer
		/// </summary>
		public const string Tsenit = "Tsenit";
	}

	/// <summary>
	/// These are the lowercase strings expected in the string-typed Operation fields.
	/// </summary>
	public class WellKnownPortalOperation
	{
		/// <summary>
		/// Entspricht import_create
		/// </summary>
		public const string Create = "create";
		/// <summary>
		/// Entspricht import_delete
		/// </summary>
		public const string Delete = "delete";
		/// <summary>
		/// Entspricht import_refresh
		/// </summary>
		public const string Update = "update";
	}
}
