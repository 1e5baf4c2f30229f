using AdvanceGuardPlugin.Controls;
using System.Collections.ObjectModel;

namespace AdvanceGuardPlugin.Collections
{
	/// <summary>
	/// The alarm list; its view sorts it. Alarms are added and removed on the UI thread.
	/// </summary>
	public class AdvanceGuardAlarmCollection : ObservableCollection<AdvanceGuardAlarm>
	{
	}
}
