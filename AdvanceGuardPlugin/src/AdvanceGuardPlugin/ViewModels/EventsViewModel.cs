/*
 * Keeps a sorted list of alarms built from VideoXpert events, and lets the user acknowledge or
 * remove alarms or open camera video for them. The constructor sets up the commands and the
 * default collection view, then starts Init in the background. Init hooks the server events, waits
 * for the VideoXpert login, loads settings, subscribes to alarm events and starts the Galvaza
 * connection. Incoming events are passed to the UI dispatcher and applied under
 * _alarmCollectionLock, the same lock RemoveAlarms takes. Connection state is published as an
 * ErrorEvent, and a null message is published once a connection succeeds.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using AdvanceGuardCommon;
using AdvanceGuardCommon.Extensions;
using AdvanceGuardCommon.Services.GalvazaApi.Types;
using AdvanceGuardCommon.Services.VxApi.Types;
using AdvanceGuardPlugin.Collections;
using AdvanceGuardPlugin.Controls;
using AdvanceGuardPlugin.Events;
using AdvanceGuardPlugin.Models;
using Prism.Commands;
using Prism.Regions;

namespace AdvanceGuardPlugin.ViewModels
{
	using Utils = AdvanceGuardCommon.Utils;

	internal class EventsViewModel : BaseViewModel
	{
		private static readonly NLog.Logger Log = NLog.LogManager.GetCurrentClassLogger();

		private AdvanceGuardAlarm _selectedAlarm;
		/// <summary>
		/// Serialises changes to AlarmCollection between the dispatcher-run event handler and the
		/// delayed removal in RemoveAlarms.
		/// </summary>
		private readonly object _alarmCollectionLock;

		public DelegateCommand ItemLeftDoubleClickCmd { get; }
		public DelegateCommand<IList> ItemAckCmd { get; }
		public DelegateCommand<IList> ItemRemoveCmd { get; }
		public DelegateCommand ItemJumpToTimeCmd { get; }

		public AdvanceGuardAlarmCollection AlarmCollection { get; }
		public ICollectionView AlarmCollectionView { get; }

		public EventsViewModel()
		{
			_alarmCollectionLock = new object();

			ItemLeftDoubleClickCmd = new DelegateCommand(OnItemLeftDoubleClick);
			ItemAckCmd = new DelegateCommand<IList>(OnItemAck);
			ItemRemoveCmd = new DelegateCommand<IList>(OnItemRemove);
			ItemJumpToTimeCmd = new DelegateCommand(OnItemJumpToTime);
			AlarmCollection = new AdvanceGuardAlarmCollection();
			// Sorting from ReloadSortMethod is applied to this shared default view, not to the
			// order of AlarmCollection itself.
			AlarmCollectionView = System.Windows.Data.CollectionViewSource.GetDefaultView(AlarmCollection);

			// Init is not awaited, so the constructor returns before any server is connected.
			AdvanceGuardCommon.Extensions.TaskExtensions.RunAsync(Init);
		}

		public AdvanceGuardAlarm SelectedAlarm
		{
			get => _selectedAlarm;
			set => SetProperty(ref _selectedAlarm, value);
		}

		private async Task Init()
		{
			VxApi.VxEventSent += VxApiVxEventSent;
			VxApi.ConnectionChanged += VxApiConnectionChanged;
			GalvazaApi.ConnectionChanged += GalvazaApiConnectionChanged;

			DisplayErrorMessage("Connecting to VideoXpert...", false ,true);
			// Polls every 20 ms with no time limit; a valid LoginResult is shown as an error, but
			// the loop keeps waiting for the login.
			while (!VxApi.IsLoggedIn)
			{
				await Task.Delay(TimeSpan.FromMilliseconds(20));

				if (VxApi.LoginResult.IsValid())
				{
					DisplayErrorMessage("VideoXpert Error: " + VxApi.LoginResult, false, true);
				}
			}
			// Keeps settings already set by OnNavigatedTo if navigation ran first; AppSettings
			// must be set before any Galvaza message, because DisplayErrorMessage reads it.
			AppSettings = AppSettings ?? await GetSettings();
			DisplayErrorMessage(null, false, false);

			await VxApi.SubscribeToGalvazaVxEvents();
			DisplayErrorMessage("Connecting to Galvaza...", true, false);
			await ReloadGalvazaConnection();
			// The same error is republished every 20 ms until Galvaza connects.
			while (!GalvazaApi.IsConnected)
			{
				await Task.Delay(TimeSpan.FromMilliseconds(20));
				DisplayErrorMessage("Galvaza Error: Unable to connect", true, false);
			}
			DisplayErrorMessage(null, false, false);
		}

		public override async void OnNavigatedTo(NavigationContext navigationContext)
		{
			base.OnNavigatedTo(navigationContext);

			// Settings passed in the "SettingsModel" parameter replace the stored ones; only that
			// case restarts the Galvaza connection.
			bool settingsChanged = navigationContext.Parameters.ContainsKey("SettingsModel");
			if (settingsChanged)
			{
			    AppSettings = navigationContext.Parameters.GetValue<SettingsModel>("SettingsModel");
			}
			else
			{
			    AppSettings = await GetSettings();
			}

		    // Runs after AppSettings is assigned, because it reads SortMethod.
		    ReloadSortMethod();

			if (settingsChanged)
			{
				AdvanceGuardCommon.Extensions.TaskExtensions.RunAsync(ReloadGalvazaConnection());
			}
		}

	    private void ReloadSortMethod()
	    {
	        // With Priority sorting, a higher SeverityUi comes first and ties are ordered newest
	        // first by Time; otherwise the list is ordered by Time alone.
	        AlarmCollectionView.SortDescriptions.Clear();

            if (AppSettings.SortMethod == SortMethodOptions.Priority)
            {
                AlarmCollectionView.SortDescriptions.Add(new SortDescription("AlarmModel.SeverityUi", ListSortDirection.Descending));
            }

            AlarmCollectionView.SortDescriptions.Add(new SortDescription("AlarmModel.Time", ListSortDirection.Descending));
        }

		private async Task ReloadGalvazaConnection()
		{
			// Stops the old connection first, so the host and port now in AppSettings take effect.
			await GalvazaApi.Stop();
			GalvazaInfo galvazaInfo = new GalvazaInfo
			{
				Host = AppSettings.GalvazaHost,
				Port = AppSettings.GalvazaPort
			};
			await GalvazaApi.Start(galvazaInfo);
		}

		private void OnItemLeftDoubleClick()
		{
			var alarm = SelectedAlarm;

			// A double-click passes a null time, while OnItemJumpToTime passes the alarm's Time;
			// alarms without a camera do nothing.
			if (alarm.AlarmModel.HasCamera)
			{
				AdvanceGuardCommon.Extensions.TaskExtensions.RunAsync(PluginHost.LaunchCamera(alarm.AlarmModel.DataSourceId, null));
			}
		}

		private void OnItemAck(IList alarms)
		{
			// Only cleared (Off) alarms are acknowledged; for example, selecting two cleared
			// alarms and one active alarm sends two acknowledgements.
			var validAlarms = alarms.Cast<AdvanceGuardAlarm>().Where(a => a.AlarmModel.AlarmState == State.Off);
			AdvanceGuardCommon.Extensions.TaskExtensions.RunAsync(AckAlarms(validAlarms.ToArray()));
		}

		private void OnItemRemove(IList alarms)
		{
			var validAlarms = alarms.Cast<AdvanceGuardAlarm>();
			AdvanceGuardCommon.Extensions.TaskExtensions.RunAsync(RemoveAlarms(validAlarms.ToArray()));
		}

		private void OnItemJumpToTime()
		{
			var alarm = SelectedAlarm;

			if (alarm.AlarmModel.HasCamera)
			{
				AdvanceGuardCommon.Extensions.TaskExtensions.RunAsync(PluginHost.LaunchCamera(alarm.AlarmModel.DataSourceId, alarm.AlarmModel.Time));
			}
		}

		private async Task AckAlarms(AdvanceGuardAlarm[] alarms)
		{
			foreach (var alarm in alarms)
			{
				// Each alarm is marked busy for 10 s and each acknowledgement is started
				// separately after a 1 s wait; the entry leaves the list only when
				// OnVxApiVxEventSent gets an acked event for its Id.
				alarm.SetBusy(TimeSpan.FromSeconds(10));
			}
			await Task.Delay(TimeSpan.FromSeconds(1));
			foreach (var alarm in alarms)
			{
				AdvanceGuardCommon.Extensions.TaskExtensions.RunAsync(GalvazaApi.AcknowledgeAlarm(alarm.AlarmModel.Id));
			}
		}

		private async Task RemoveAlarms(AdvanceGuardAlarm[] alarms)
		{
			foreach (var alarm in alarms)
			{
			    alarm.SetBusy(TimeSpan.FromSeconds(10));
			}
			await Task.Delay(TimeSpan.FromSeconds(1));
			// Removal only changes the local list, and nothing is sent to Galvaza.
			lock (_alarmCollectionLock)
			{
				foreach (var alarm in alarms)
				{
					AlarmCollection.Remove(alarm);
				}
			}
		}

		private void VxApiVxEventSent(object sender, VxEvent e)
		{
			// Invoke blocks the raising thread until the UI thread has applied the event.
			UiDispatcher.Invoke(() =>
			{
				lock (_alarmCollectionLock)
				{
					OnVxApiVxEventSent(e);
				}
			});
		}

		private void VxApiConnectionChanged(object sender, bool isConnected)
		{
			string message = isConnected ? null : "Connection Error: Disconnected from VideoXpert server";
			DisplayErrorMessage(message, false, true);
		}

		private void GalvazaApiConnectionChanged(object sender, bool isConnected)
		{
			string message = isConnected ? null : "Connection Error: Disconnected from Galvaza server";
			DisplayErrorMessage(message, true, false);
		}

		private void DisplayErrorMessage(string message, bool isGalvaza = false, bool isVx = false)
		{
			// Galvaza messages, including the null sent on reconnect, are dropped when
			// IgnoreGalvazaConnectionErrors is set.
			if (isGalvaza && AppSettings.IgnoreGalvazaConnectionErrors)
			{
				return;
			}
			Aggregator.GetEvent<ErrorEvent>().Publish(message);
		}

		private void OnVxApiVxEventSent(VxEvent e)
		{
			// Alarms are matched by Id. For a known alarm, a cleared event sets it Off, an acked
			// event removes it, and a repeated active event is only logged. For an unknown alarm,
			// acked events are ignored and any other event creates an alarm of its type.
			var alarm = AlarmCollection.FirstOrDefault(a => a.AlarmModel.Id == e.PropAlarmIdValue);
			if (alarm != null)
			{
				if (e.IsCleared)
				{
					alarm.AlarmModel.AlarmState = State.Off;
				}
				else if (e.IsAcked)
				{
					AlarmCollection.Remove(alarm);
				}
				else if (e.IsActive)
				{
					Log.Warn("Somehow received an active alarm with an ID we already have received");
				}
			}
			else if (e.IsAcked == false)
			{
				AdvanceGuardAlarm newAlarm = null;
				// A new alarm that is not active starts in the Off state.
				State alarmState = e.IsActive ? State.On : State.Off;

				switch (e.PropAlarmTypeValue)
				{
					case Const.AlarmTypeHealth:
						newAlarm = new HealthAlarm(new HealthAlarmModel(e.PropAlarmIdValue)
						{
							AlarmState = alarmState,
							Severity = Utils.GalvazaSeverityToVx(e.PropSeverityValue, e.PropPriorityValue),
							Description = e.PropDescriptionValue,
							DataSourceId = e.PropDataSourceIdValue,
							Time = e.DateTime
						});
						break;

					case Const.AlarmTypeHighway:
						newAlarm = new HighwayAlarm(new HighwayAlarmModel(e.PropAlarmIdValue)
						{
							AlarmState = alarmState,
							Severity = Utils.GalvazaSeverityToVx(e.PropSeverityValue, e.PropPriorityValue),
							Description = e.PropDescriptionValue,
							DataSourceId = e.PropDataSourceIdValue,
							Time = e.DateTime,
							HighwayName = e.PropCarriagewayNameValue,
							TriggerName = e.PropSubTypeValue
						});
						break;

					case Const.AlarmTypeSecurity:
						var areas = Utils.DeserializeJson<string[]>(e.PropRelatedAreasValue);
						// Missing or empty related areas become the single area "None".
						if (areas == null || !areas.Any())
						{
							areas = new[] { "None" };
						}
						newAlarm = new SecurityAlarm(new SecurityAlarmModel(e.PropAlarmIdValue)
						{
							AlarmState = alarmState,
							Severity = Utils.GalvazaSeverityToVx(e.PropSeverityValue, e.PropPriorityValue),
							Description = e.PropDescriptionValue,
							DataSourceId = e.PropDataSourceIdValue,
							Time = e.DateTime,
							Areas = areas
						});
						break;

					default:
						// An unknown type leaves newAlarm null, so nothing is added.
						Log.Error("Received an unknown Galvaza alarm, " + e.PropAlarmTypeValue);
						break;
				}

				if (newAlarm != null)
				{
					AlarmCollection.Add(newAlarm);
				}
			}
		}
	}
}
