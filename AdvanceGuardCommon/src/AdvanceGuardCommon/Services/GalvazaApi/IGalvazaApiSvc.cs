using AdvanceGuardCommon.Services.GalvazaApi.Types;
using System;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;

namespace AdvanceGuardCommon.Services.GalvazaApi
{
    /// <summary>
    /// A wrapper/facade service that deals with using TCP to connect to the LT300
    /// and get/send camera control reports.
    /// </summary>
    public interface IGalvazaApiSvc : INotifyPropertyChanged
    {
        /// <summary>
        /// Fires when the connection is lost or regained.
        /// </summary>
        event EventHandler<bool> ConnectionChanged;

        /// <summary>
        /// Fires when a heartbeat report is sent from the IO/LT.
        /// </summary>
        event EventHandler ReceivedHeartbeatReport;

        /// <summary>
        /// Fires when an alarm report is sent for an alarm that's enabled/registered.
        /// </summary>
        event EventHandler<NavAlarmReport> ReceivedAlarmReport;

        /// <summary>
        /// Fires when a camera report is sent.
        /// </summary>
        event EventHandler<NavCameraReport> ReceivedCameraReport;

        /// <summary>
        /// If the service is running/started.
        /// </summary>
        bool IsStarted { get; }

        /// <summary>
        /// True if we're connected. If we're started but not connected, it means something's
        /// wrong, we're trying to reconnect etc. It may not receive reports if this is false.
        /// </summary>
        bool IsConnected { get; }

        /// <summary>
        /// Set this to GalvazaInfo and then call Start to connect.
        /// </summary>
        GalvazaInfo Info { get; }

        /// <summary>
        /// Call this to connect to the LT, this will auto control IsStarted.
        /// Once this is connected, IsConnected will be true.
        /// </summary>
        Task Start(GalvazaInfo info);

        /// <summary>
        /// Call this to disconnect to the LT and clean up the connection.
        /// </summary>
        Task Stop();

        /// <summary>
        /// Call this to start overriding the specified detector/camera.
        /// </summary>
        Task StartOverrideCamera(string deviceId);

        /// <summary>
        /// Call this to stop overriding the specified detector/camera.
        /// </summary>
        Task StopOverrideCamera(string deviceId);

        /// <summary>
        /// This sends an "Acknowledge" to the Galvaza LT200 with the specified id (alarmKey).
        /// </summary>
        Task AcknowledgeAlarm(string id);
    }
}
