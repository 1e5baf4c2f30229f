/*
 * Shares the Phoenix host that Plugin sets. It stays null when the app runs standalone, and
 * Bootstrapper then reads VX settings from App.config.
 */
using Pelco.Phoenix.PluginHostInterfaces;
using System.Reflection;

namespace AdvanceGuardPlugin
{
	/// <summary>
	/// Common functions.
	/// </summary>
	internal static class Utils
	{
		#region Properties

		public static IHost PluginHost { get; set; }

		#endregion Properties

		#region Methods

		public static Assembly CurrentAssembly()
		{
			return Assembly.GetExecutingAssembly();
		}

		#endregion Methods
	}
}
