namespace WDBase
{
	#region
	using System;
	#endregion
	/// <summary>
	/// Structure holding the logging settings.
	/// </summary>
	[Serializable]
	public struct CLogSettings 
	{ 
		/// <summary>
		/// Flag to control whether to delete the log once the logging node is recycled.
		/// </summary>
		public bool logRetention;
		/// <summary>
		/// Level of detail, between 0 (debug) and 6 fatal, that pertains to how much information
		/// is contained in the general verbose log.
		/// </summary>
		public WDLogLevel logLevel;		
		/// <summary>
		/// Number of days before the log entries are deleted from the database.
		/// </summary>
		public int logDaysToKeep;

		/// <summary>
		/// Constructor to set the values.
		/// </summary>
		/// <param name="logRetention">Whether to delete log entries after a log recycle.</param>
		/// <param name="logLevel">The log detail (eg Debug=0, Fatal=6).</param>
		/// <param name="logDaysToKeep">Number of days to keep the log entries once a log recycle has occurred.</param>
		public CLogSettings (bool logRetention, WDLogLevel logLevel, int logDaysToKeep)
		{
			// Every field must be assigned before a struct constructor returns, so none of these
			// three can be dropped.
			this.logRetention = logRetention;
			// The level is stored without checking that it falls in the documented 0 to 6 range.
			this.logLevel = logLevel;
			// Stored as given; no range check is made, so zero or negative values pass through
			// unchanged.
			this.logDaysToKeep = logDaysToKeep;
		}
	} // CLogSettings
} // WDBase
