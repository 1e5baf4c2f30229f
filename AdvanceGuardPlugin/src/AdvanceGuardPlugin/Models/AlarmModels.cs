using AdvanceGuardCommon.Extensions;
using Prism.Mvvm;
using System;

namespace AdvanceGuardPlugin.Models
{
	/// <summary>
	/// On while the alarm is active, Off once it is cleared.
	/// </summary>
	public enum State
	{
		On,
		Off
	}

	/// <summary>
	/// What every Galvaza alarm shows.
	/// </summary>
	public abstract class AdvanceGuardAlarmModel : BindableBase
	{
		#region Properties

		/// <summary>
		/// The Galvaza alarm id; VX events are matched to list alarms by it, so it never changes.
		/// </summary>
		public string Id { get; }

		/// <summary>
		/// Set to Off when VX reports the alarm cleared; only Off alarms can be acknowledged from
		/// the list.
		/// </summary>
		public State AlarmState
		{
			get => _alarmState;
			set => SetProperty(ref _alarmState, value);
		}

		/// <summary>
		/// VX severity, 1 is most important, 10 least
		/// </summary>
		public int Severity { get; set; }

		/// <summary>
		/// Severity converted into something the UI can show
		/// </summary>
		public int SeverityUi => 11 - Severity;

		/// <summary>
		/// SeverityUi turns severity 1 into 10 and 10 into 1, so the priority sort shows the most
		/// important first.
		/// </summary>
		public string Description { get; set; }

		public string DataSourceId { get; set; }

		public bool HasCamera => DataSourceId.IsValid();

		/// <summary>
		/// Secondary sort key, and where recorded video starts on jump-to-time.
		/// </summary>
		public DateTime Time { get; set; }

		#endregion Properties

		#region Constructor

		protected AdvanceGuardAlarmModel(string id)
		{
			Id = id;
		}

		#endregion Constructor

		#region Fields

		private State _alarmState;

		#endregion Fields
	}

	public class HealthAlarmModel : AdvanceGuardAlarmModel
	{
		public HealthAlarmModel(string id) : base(id)
		{
		}
	}

	public class HighwayAlarmModel : AdvanceGuardAlarmModel
	{
		public HighwayAlarmModel(string id) : base(id)
		{
		}

		public string HighwayName { get; set; }

		public string TriggerName { get; set; }
	}

	public class SecurityAlarmModel : AdvanceGuardAlarmModel
	{
		public SecurityAlarmModel(string id) : base(id)
		{
		}

		/// <summary>
		/// Holds the single entry "None" when the event names no areas.
		/// </summary>
		public string[] Areas { get; set; }
	}
}
