using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using AdvanceGuardCommon.Extensions;
using VxSdkNet;

namespace AdvanceGuardCommon.Services.VxApi.Types
{
  /// <summary>
  /// Wrapper for Event
  /// </summary>
  public class VxEvent : Prism.Mvvm.BindableBase
  {
    private static readonly NLog.Logger Log = NLog.LogManager.GetCurrentClassLogger();

    private readonly IVxApiSvc _vxApi;
    private readonly Event     _evt;
    private VxDataSource _dataSource;
    private SemaphoreSlim _dataSourceSemaphore;

    #region API

    /// <summary>
    /// Type of the event, e.g. galvaza/alarm_active
    /// </summary>
    public string EventType => _evt.SituationType;

    /// <summary>
    /// Severity of the event
    /// </summary>
    public ushort Severity => _evt.Severity;

    /// <summary>
    /// Severity converted into something the UI can show
    /// </summary>
    public ushort SeverityUi => (ushort) (11 - Severity);

    /// <summary>
    /// Id of the event
    /// </summary>
    public string Id => _evt.Id;

    /// <summary>
    /// Timestamp of the event
    /// </summary>
    public DateTime DateTime => _evt.Time;

    /// <summary>
    /// Is the event an active AdvanceGuard alarm
    /// </summary>
    public bool IsActive => EventType.Contains("galvaza/alarm_active");

    /// <summary>
    /// Is the event a cleared AdvanceGuard alarm
    /// </summary>
    public bool IsCleared => EventType.Contains("galvaza/alarm_cleared");

    /// <summary>
    /// Is the event an acked AdvanceGuard alarm
    /// </summary>
    public bool IsAcked => EventType.Contains("galvaza/alarm_acked");

    /// <summary>
    /// Extended properties of the event
    /// </summary>
    public IEnumerable<KeyValuePair<string, string>> Properties => _evt.Properties?.Select(kv => new KeyValuePair<string, string>(kv.Key, kv.Value.Trim('\"'))) ?? Enumerable.Empty<KeyValuePair<string, string>>();

    #endregion

    /// <param name="vxApi">The VxApi object</param>
    /// <param name="evt">Event from VxSDK</param>
    public VxEvent(IVxApiSvc vxApi, Event evt)
    {
      _vxApi               = vxApi;
      _evt                 = evt;
      _dataSourceSemaphore = new SemaphoreSlim(1, 1);

      // Started without awaiting. DataSourceName stays null until the lookup finishes and
      // PropertyChanged fires.
      GetDataSource().RunAsync();
    }
    
    /// <summary>
    /// Get the data source name
    /// </summary>
    public string DataSourceName => _dataSource?.Name;

    /// <summary>
    /// Get the VSS data_source_id property value
    /// </summary>
    public string PropDataSourceIdValue => Properties.FirstOrDefault(kv => kv.Key == Const.PropDataSourceId).Value;
    public string PropAlarmTypeValue => Properties.FirstOrDefault(kv => kv.Key == Const.PropAlarmType).Value;
    public string PropAlarmIdValue => Properties.FirstOrDefault(kv => kv.Key == Const.PropAlarmId).Value;
    public string PropDescriptionValue => Properties.FirstOrDefault(kv => kv.Key == Const.PropDescription).Value;
    public ushort? PropPriorityValue
    {
      get
      {
        ushort? priority = null;
        var prop = Properties.FirstOrDefault(kv => kv.Key == Const.PropPriority).Value;
        if (prop.IsValid())
        {
          // ushort.Parse throws from this getter on non-numeric or out-of-range text.
          priority = ushort.Parse(prop);
        }

        return priority;
      }
    }
    public string PropCategoryValue => Properties.FirstOrDefault(kv => kv.Key == Const.PropCategory).Value;
    public string PropSeverityValue => Properties.FirstOrDefault(kv => kv.Key == Const.PropSeverity).Value;
    /// <summary>
    /// Turns escaped \" sequences back into plain quotes.
    /// </summary>
    public string PropRelatedAreasValue => Properties.FirstOrDefault(kv => kv.Key == Const.PropRelatedAreas).Value?.Replace("\\\"", "\"");
    public string PropSubTypeValue => Properties.FirstOrDefault(kv => kv.Key == Const.PropSubType).Value;
    public string PropCarriagewayNameValue => Properties.FirstOrDefault(kv => kv.Key == Const.PropCarriagewayName).Value;

    public async Task<VxDataSource> GetDataSource()
    {
      VxDataSource dataSource = null;
      try
      {
        // The semaphore makes the constructor's lookup and later calls run one at a time. Once a
        // source is found, it is returned without another lookup.
        await _dataSourceSemaphore.WaitAsync();

        if (_dataSource != null)
        {
          dataSource = _dataSource;
          return dataSource;
        }

        if (PropDataSourceIdValue.IsValid())
        {
          // A null result or an exception leaves _dataSource unset, so the next call retries the
          // lookup.
          dataSource = _dataSource = await _vxApi.GetDataSource(PropDataSourceIdValue);
        }
      }
      catch (Exception e)
      {
        Log.Error(e, "Threw while GetDataSource");
      }
      finally
      {
        _dataSourceSemaphore.Release();
        // Raised on every call, including cache hits and failures.
        RaisePropertyChanged(nameof(DataSourceName));
      }

      return dataSource;
    }
  }
}
