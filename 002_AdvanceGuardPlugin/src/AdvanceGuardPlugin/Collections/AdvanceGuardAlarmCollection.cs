using AdvanceGuardPlugin.Controls;
using System.Collections.ObjectModel;
using System.Windows.Threading;

namespace AdvanceGuardPlugin.Collections
{
	/// <summary>
	/// The alarm list. Alarms added or removed off the UI thread are passed to it, as the list's view requires.
	/// </summary>
	public class AdvanceGuardAlarmCollection : ObservableCollection<AdvanceGuardAlarm>
	{
		private readonly Dispatcher _dispatcher = Dispatcher.CurrentDispatcher;

		protected override void InsertItem(int index, AdvanceGuardAlarm item) => _dispatcher.Invoke(() => base.InsertItem(index, item));

		protected override void RemoveItem(int index) => _dispatcher.Invoke(() => base.RemoveItem(index));
	}
}
