using AdvanceGuardPlugin.Models;
using Prism.Mvvm;
using System;
using System.Threading.Tasks;

namespace AdvanceGuardPlugin.Controls
{
	/// <summary>
	/// An alarm of the list: its model, and whether an action on it is under way.
	/// </summary>
	public abstract class AdvanceGuardAlarm : BindableBase
	{
		#region Properties

		/// <summary>
		/// Fixed at construction; the concrete alarm class matches the model type it was built
		/// with.
		/// </summary>
		public AdvanceGuardAlarmModel AlarmModel { get; }

		public bool IsBusy
		{
			get => _isBusy;
			// Only SetBusy changes it.
			private set => SetProperty(ref _isBusy, value);
		}

		#endregion Properties

		#region Constructor

		protected AdvanceGuardAlarm(AdvanceGuardAlarmModel alarmModel)
		{
			AlarmModel = alarmModel;
		}

		#endregion Constructor

		#region Methods

		/// <summary>
		/// Marks the alarm busy for that long.
		/// </summary>
		public void SetBusy(TimeSpan time)
		{
			IsBusy = true;
			// Overlapping calls do not extend each other: SetBusy(10 s) at t=0 and again at t=5 s
			// clears IsBusy at t=10 s, not 15 s.
			Task.Delay(time).ContinueWith(t => IsBusy = false);
		}

		#endregion Methods

		#region Fields

		private bool _isBusy;

		#endregion Fields
	}

	public class HealthAlarm : AdvanceGuardAlarm
	{
		public HealthAlarm(HealthAlarmModel alarmModel) : base(alarmModel)
		{
		}
	}

	public class HighwayAlarm : AdvanceGuardAlarm
	{
		public HighwayAlarm(HighwayAlarmModel alarmModel) : base(alarmModel)
		{
		}
	}

	public class SecurityAlarm : AdvanceGuardAlarm
	{
		public SecurityAlarm(SecurityAlarmModel alarmModel) : base(alarmModel)
		{
		}
	}
}
