using AdvanceGuardCommon.Services.VxApi.Types;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace AdvanceGuardCommon.Services.VxApi
{
    /// <summary>
    /// A wrapper/facade service for the VxSdkNet.
    /// </summary>
    public interface IVxApiSvc
    {
        /// <summary>
        /// Fires when the client loses connection with the Vx server, or reconnects.
        /// </summary>
        event EventHandler<bool> ConnectionChanged;

        /// <summary>
        /// This fires when a VxEvent is successfully injected into the Vx system. You must be subscribed to the
        /// event in order for this to fire.
        /// </summary>
        event EventHandler<VxEvent> VxEventSent;

        /// <summary>
        /// This is the current info, call Login/LoginForever to connect using the VxInfo.
        /// </summary>
        VxInfo Info { get; }

        /// <summary>
        /// This is the result from the last login call. It will be empty (not null) if it was successful.
        /// </summary>
        string LoginResult { get; }

        /// <summary>
        /// True if connected.
        /// </summary>
        bool IsLoggedIn { get; }

        /// <summary>
        /// This gets document data from the Vx system.
        /// </summary>
        Task<T> GetData<T>(string id);

        /// <summary>
        /// This gets the local user, used to test connection.
        /// </summary>
        Task<VxSdkNet.User> GetUser();

        /// <summary>
        /// This will place an injected event for a device to cause rule/alert on the device raising events into the Vx system.
        /// </summary>
        Task InjectEvent(VxNewEvent newEvent);

        /// <summary>
        /// This logs in using the specified VxInfo, usually from properties, once.
        /// </summary>
        Task Login(VxInfo info);

        /// <summary>
        /// This logs in using the specified VxInfo and *retries* if it fails.
        /// </summary>
        Task LoginForever(VxInfo info);

        /// <summary>
        /// This logs the user out.
        /// </summary>
        Task Logout();

        /// <summary>
        /// This saves document data to the Vx system.
        /// </summary>
        Task SaveData<T>(string id, T data);

        /// <summary>
        /// This gets a data source from the Vx system.
        /// </summary>
        Task<VxDataSource> GetDataSource(string dataSourceId);


        /// <summary>
        /// This will get the data source id from the device ID in case of a Zone
        /// </summary>

        Task<string> GetDataSourceId(string deviceId);

        /// <summary>
        /// Call this so that we receive notifications for Galvaza devices.
        /// </summary>
        Task SubscribeToGalvazaVxEvents();

        /// <summary>
        /// Call this to stop receiving notifications for Galvaza device events.
        /// </summary>
        Task UnsubscribeFromGalvazaVxEvents();

    }
}
