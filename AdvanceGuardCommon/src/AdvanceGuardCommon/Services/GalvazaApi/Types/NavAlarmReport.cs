using AdvanceGuardCommon.Extensions;

namespace AdvanceGuardCommon.Services.GalvazaApi.Types
{
  /// <summary>
  /// Views one alarm, chosen by Index, inside a raw report. Every Is* property is false when Index
  /// points past the end of the alarm list.
  /// </summary>
  public class NavAlarmReport
  {
    /// <summary>
    /// Unwrapped AlarmReport
    /// </summary>
    public AlarmReport.AlarmReport RawAlarmReport { get; }

    /// <summary>
    /// A specific index for alarms in this alarm report, starting at 0
    /// </summary>
    public ushort Index { get; }

    /// <summary>
    /// The specific alarm we're interested in
    /// </summary>
    public AlarmReport.AlarmType AlarmByIndex
    {
      get
      {
        // An out-of-range Index gives null instead of throwing, and the Is* properties rely on
        // that null to return false.
        if (Index >= RawAlarmReport.Alarm.Length)
        {
          return null;
        }

        return RawAlarmReport.Alarm[Index];
      }
    }
    
    /// <summary>
    /// A <see href="Galvaza">NavAlarmReport</see> from a raw <see href="Galvaza">AlarmReport</see>
    /// </summary>
    /// <param name="alarmReport">raw alarm report</param>
    public NavAlarmReport(AlarmReport.AlarmReport alarmReport)
    {
      // Index stays 0 here, so this view addresses the first alarm.
      RawAlarmReport = alarmReport;
    }

    /// <summary>
    /// A <see href="Galvaza">NavAlarmReport</see> from another NavAlarmReport with an index
    /// </summary>
    public NavAlarmReport(NavAlarmReport alarmReport, ushort index)
    {
      // Only the raw report is taken from the source view; its Index is replaced by the given one.
      RawAlarmReport = alarmReport.RawAlarmReport;
      Index = index;
    }

    /// <summary>
    /// Is the AlarmKey valid
    /// </summary>
    public bool HasAlarmKey(ushort index)
    {
      var hasAlarmKey = false;
      // Uses the index argument, not Index, and an argument past the end gives false.
      if (index < RawAlarmReport.Alarm.Length)
      {
        hasAlarmKey = RawAlarmReport.Alarm[index].AlarmKey.IsValid();
      }

      return hasAlarmKey;
    }

    /// <summary>
    /// Is the alarm a health alarm
    /// </summary>
    public bool IsHealthAlarm
    {
      get
      {
        var isHealth = false;
        if (AlarmByIndex != null)
        {
          isHealth = AlarmByIndex.Category == AlarmReport.AlarmCategoryList.Health;
        }
        return isHealth;
      }
    }

    /// <summary>
    /// Is the alarm a security alarm
    /// </summary>
    public bool IsSecurityAlarm
    {
      get
      {
        var isSecurity = false;
        if (AlarmByIndex != null)
        {
          isSecurity = AlarmByIndex.Category == AlarmReport.AlarmCategoryList.Rule;
          // A rule alarm with a highway payload counts as highway, so IsSecurityAlarm and
          // IsHighwayAlarm are never both true.
          isSecurity &= !IsHighwayAlarm;
        }
        return isSecurity;
      }
    }

    /// <summary>
    /// Is the alarm a highway alarm
    /// </summary>
    public bool IsHighwayAlarm
    {
      get
      {
        var isHighway = false;
        if (AlarmByIndex != null)
        {
          isHighway = AlarmByIndex.Category == AlarmReport.AlarmCategoryList.Rule;
          isHighway &= AlarmByIndex.Payload != null;
          // The && skips GetType when Payload is null. This is an exact type match, so a subclass
          // of the highway payload does not count.
          isHighway = isHighway && typeof(AlarmReport.HighwaysAlarmSourcePayload).Equals(AlarmByIndex.Payload.GetType());
        }
        return isHighway;
      }
    }

    /// <summary>
    /// Is the alarm active
    /// </summary>
    public bool IsActive
    {
      get
      {
        var isActive = false;
        if (AlarmByIndex != null)
        {
          isActive = (AlarmByIndex.State == AlarmReport.AlarmStateTypeList.AlarmOn);
          // An acknowledged alarm is not active even while its state is AlarmOn.
          isActive &= !AlarmByIndex.Acknowledged;
        }
        return isActive;
      }
    }

    /// <summary>
    /// Is the alarm cleared, NOTE: Not supported
    /// </summary>
    public bool IsCleared
    {
      get
      {
        var isCleared = false;
        if (AlarmByIndex != null)
        {
          isCleared =
            AlarmByIndex.State == AlarmReport.AlarmStateTypeList.AlarmOff ||
            AlarmByIndex.State == AlarmReport.AlarmStateTypeList.Dismissed;
          // An acknowledged alarm is likewise never reported as cleared.
          isCleared &= !AlarmByIndex.Acknowledged;
        }
        return isCleared;
      }
    }

    /// <summary>
    /// Is this alarm acked
    /// </summary>
    public bool IsAcked
    {
      get
      {
        var isAcked = false;
        if (AlarmByIndex != null)
        {
          isAcked = AlarmByIndex.Acknowledged;
        }
        return isAcked;
      }
    }
  }
}
