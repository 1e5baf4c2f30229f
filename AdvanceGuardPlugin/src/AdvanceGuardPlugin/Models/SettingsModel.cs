namespace AdvanceGuardPlugin.Models
{
	/// <summary>
	/// How the alarm list is sorted: by priority then time, or by time alone.
	/// </summary>
	public enum SortMethodOptions
	{
		Priority,
		Time
	}

	/// <summary>
	/// The plug-in's settings, stored as JSON in VX.
	/// </summary>
	public class SettingsModel
	{
		#region Properties

		public string GalvazaHost { get; set; }

		/// <summary>
		/// ushort keeps the port within 0 to 65535.
		/// </summary>
		public ushort GalvazaPort { get; set; }

		public SortMethodOptions SortMethod { get; set; }

		/// <summary>
		/// When true, Galvaza connection messages are not shown; VideoXpert messages still are.
		/// </summary>
		public bool IgnoreGalvazaConnectionErrors { get; set; }

		#endregion Properties
	}
}
