using System;
using System.Collections.Generic;
using AdvanceGuardCommon.Extensions;

namespace AdvanceGuardCommon.Services.VxApi.Types
{
  /// <summary>
  /// Wrapper type for what is needed to generate an Event in the VxServer
  /// </summary>
  public class VxNewEvent
  {
    /// <summary>
    /// Type of the event, e.g. galvaza/alarm_active
    /// </summary>
    public string SituationType { get; set; }

    /// <summary>
    /// The device the event was generated from, e.g. the AdvanceGuard Plugin
    /// </summary>
    public string GeneratorDeviceId { get; set; }

    /// <summary>
    /// The device the event is related to, e.g. Cam 1
    /// </summary>
    public string SourceDeviceId { get; set; }

    /// <summary>
    /// Extended properties of the event, all need to be string (better VxApi is with them)
    /// </summary>
    public List<KeyValuePair<string, string>> Properties { get; }
    
    /// <summary>
    /// Timestamp of the event
    /// </summary>
    public DateTime Time { get; set; }

    /// <summary>
    /// IsValid treats the default DateTime as missing, so Time must be set. Properties may stay
    /// empty.
    /// </summary>
    public VxNewEvent()
    {
      // Properties has no setter, so the list is created once here and callers add to it.
      Properties = new List<KeyValuePair<string, string>>();
    }

    /// <summary>
    /// Is the event valid
    /// </summary>
    public bool IsValid => SituationType.IsValid()
                        && GeneratorDeviceId.IsValid()
                        && SourceDeviceId.IsValid()
                        && Time != default;
  }
}
