/*
 * Wraps a VXSystem connection from the VxSdkNet SDK. Login, or the retrying LoginForever, creates
 * the system and Logout disposes it; the other calls query devices, data sources, situations,
 * users and stored data objects, or inject events. Every SDK call goes through Run, which
 * serializes calls on one semaphore and turns exceptions into a logged default result. Shared
 * state is _system and Info, which together define IsLoggedIn, plus _isOnline, which login success
 * and SDK connection events update. Public queries need a login first, most also pass
 * TestConnection, and GetDataSourceId caches its answers in MemoryCache.Default.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Caching;
using System.Threading;
using System.Threading.Tasks;
using AdvanceGuardCommon.Extensions;
using AdvanceGuardCommon.Services.VxApi.Types;
using NLog;
using VxSdkNet;

namespace AdvanceGuardCommon.Services.VxApi
{
    internal class VxApiSvc : IVxApiSvc
    {
        private const string VxSdkKey = "VXSDK_KEY_PLACEHOLDER";

        private static readonly Logger Log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Created and assigned only by Login and cleared by Logout; non-null together with Info
        /// means logged in.
        /// </summary>
        private VXSystem _system;
        /// <summary>
        /// Serializes every SDK call made through Run, so at most one VXSystem call runs at a time.
        /// </summary>
        private SemaphoreSlim _vxSdkSem;
        /// <summary>
        /// Makes GetDataSourceId lookups run one at a time, so a second request for the same device
        /// finds the value cached by the first.
        /// </summary>
        private SemaphoreSlim _dataSourceSem;

        /// <summary>
        /// Set true on a successful login or a Connection event, and false on logout or an end or
        /// disconnection event; TestConnection and GetDataSourceId refuse to work while it is
        /// false.
        /// </summary>
        private bool _isOnline;
        
        private Task _loginForeverTask;
        /// <summary>
        /// Non-null while a LoginForever loop is running. It doubles as the flag that blocks a
        /// second loop, and the loop clears it when it exits.
        /// </summary>
        private CancellationTokenSource _loginForeverCts;

        public VxApiSvc()
        {
            _dataSourceSem = new SemaphoreSlim(1, 1);
            _vxSdkSem = new SemaphoreSlim(1, 1);
        }

        public event EventHandler<bool> ConnectionChanged;
        public event EventHandler<VxEvent> VxEventSent;

        public VxInfo Info { get; private set; }
        public string LoginResult { get; private set; }
        /// <summary>
        /// Both fields are assigned together at the end of Login, so a login still in progress, or
        /// a failed one, reads as not logged in.
        /// </summary>
        public bool IsLoggedIn => _system != null && Info != null;

        /// <summary>
        /// Builds a new policy on each use; each cached data source id expires after one day
        /// without being read.
        /// </summary>
        private CacheItemPolicy DataSourcePolicy => new CacheItemPolicy
        {
            SlidingExpiration = TimeSpan.FromDays(1)
        };

        /// <summary>
        /// Attempts a single login. On failure it leaves the service logged out, puts the reason in
        /// LoginResult, and does not throw.
        /// </summary>
        public async Task Login(VxInfo info)
        {
            if (IsLoggedIn)
            {
                Log.Debug("Unable to Login, already logged in");
                return;
            }

            if (info == null || !info.IsValid)
            {
                Log.Warn("Unable to Login, info is not valid");
                return;
            }
            
            VXSystem system = null;

            try
            {
                // The SDK calls below pass force: true because IsLoggedIn is still false here and
                // Run would otherwise skip them.
                system = new VXSystem(info.Host, (int)info.Port, true, VxSdkKey);

                var result = default(VxSdkNet.Results.Value);
                // A valid auth token takes precedence over username and password.
                if (info.AuthToken.IsValid())
                {
                    result = await Run(() => system.Login(info.AuthToken), true);
                }
                else
                {
                    result = await Run(() => system.Login(info.Username, info.Password), true);
                }

                // Only Success and Authenticated count as logged in; any other result disposes the
                // new system and clears info, so IsLoggedIn stays false.
                switch (result)
                {
                    case VxSdkNet.Results.Value.Success:
                    case VxSdkNet.Results.Value.Authenticated:
                        Log.Debug($"{result}: Successfully logged in to VX");
                        LoginResult = string.Empty;
                        _isOnline = true;

                        // From here on, connection events from the SDK drive _isOnline and
                        // ConnectionChanged; Logout removes this handler.
                        system.InternalEvent += SystemInternalEvent;
                        break;
                    default:
                        Log.Error($"{result}: Unable to Login to VideoXpert");
                        LoginResult = result.ToString();
                        system.Dispose();
                        system = default;
                        info = default;
                        break;
                }
            }
            catch (Exception x)
            {
                Log.Error(x, "Threw while Login");
                LoginResult = x.Message;
                system?.Dispose();
                system = default;
                info = default;
            }

            // Assigned after the attempt, so both are set on success and both are null on failure.
            Info = info;
            _system = system;

            if (IsLoggedIn)
            {
                // Looks up the types in Const.GalvazaSituationTypes and creates any missing ones
                // on the server; the returned list is not used here.
                await GetGalvazaSituations();
            }
        }

        /// <summary>
        /// Starts a background loop that calls Login every 10 seconds until it succeeds or Logout
        /// cancels it, and returns at once without waiting for the first attempt.
        /// </summary>
        public Task LoginForever(VxInfo info)
        {
            if (IsLoggedIn)
            {
                Log.Debug("Unable to LoginForever, already logged in");
                return Task.CompletedTask;
            }

            if (info == null || !info.IsValid)
            {
                Log.Warn("Unable to LoginForever, info is not valid");
                return Task.CompletedTask;
            }
            
            if(_loginForeverCts != null)
            {
                Log.Warn("Unable to LoginForever, already trying");
                return Task.CompletedTask;
            }
            
            _loginForeverCts = new CancellationTokenSource();
            _loginForeverTask = Task.Run(async() =>
            {
                // Checked before each attempt and before each wait, so a successful Login ends the
                // loop without a further delay.
                Func<bool> keepTrying = () => !IsLoggedIn && !_loginForeverCts.IsCancellationRequested;
                while (keepTrying())
                {
                    try
                    {
                        await Login(info);
                    }
                    catch (Exception x)
                    {
                        Log.Error(x, "Threw while LoginForever");
                    }
                    if (keepTrying())
                    {
                        // The token lets Logout cut the 10-second wait short.
                        await Task.Delay(TimeSpan.FromSeconds(10), _loginForeverCts.Token).RunAsyncTest();
                    }
                }
                // Clearing the source allows a later LoginForever call to start a new loop.
                _loginForeverCts = null;
            });
            return Task.CompletedTask;
        }

        /// <summary>
        /// Cancels any LoginForever loop and waits for it to finish first, so the loop cannot log
        /// back in after the logout.
        /// </summary>
        public async Task Logout()
        {
            if (_loginForeverCts != null)
            {
                _loginForeverCts.Cancel();
                await _loginForeverTask;
            }
            
            if (!IsLoggedIn)
            {
                Log.Debug("Unable to Logout, not logged in");
                return;
            }

            // Goes through Run so the teardown waits for any SDK call in progress and no new call
            // starts on the disposed system; IsLoggedIn is still true here, so the action is not
            // skipped.
            await Run(() =>
            {
                _isOnline = false;
                _system.InternalEvent -= SystemInternalEvent;
                _system.Dispose();
                _system = default;
                Info = default;
            });
        }

        /// <summary>
        /// Returns the id of the first video data source on the device with the given id. Returns
        /// null when offline, when no such device or video source exists, or when the lookup
        /// throws.
        /// </summary>
        public async Task<string> GetDataSourceId(string deviceId)
        {
            string dataSourceId = default;

            if (!IsLoggedIn || !_isOnline)
            {
                Log.Warn("Attempt to GetDataSourceId failed, not logged in or offline");
                return dataSourceId;
            }

            if (!deviceId.IsValid())
            {
                Log.Warn("Attempt to GetDataSourceId failed, deviceId isn't valid");
                return dataSourceId;
            }

            try
            {
                // Taken inside try so that the finally releases it on the cache-hit return as well
                // as after a lookup.
                await _dataSourceSem.WaitAsync();

                // For example, device "12" is cached under "GetDataSourceId-12" in the
                // process-wide MemoryCache.Default.
                var memKey = "GetDataSourceId-" + deviceId;
                
                dataSourceId = MemoryCache.Default.Get<string>(memKey);
                if (dataSourceId.IsValid())
                {
                    return dataSourceId;
                }

                var filters = new Dictionary<Filters.Value, string>
                {
                    [Filters.Value.Id] = deviceId
                };

                var devices = await Run(() => _system.GetDevices(filters));
                var device = devices.FirstOrDefault();
                if (device != null)
                {
                    var dataSource = device.DataSources.FirstOrDefault(ds =>
                        ds.Type == DataSource.Types.Video);
                    if (dataSource != null)
                    {
                        dataSourceId = dataSource.Id;
                        // Only ids that were found are cached, so a device with no video source is
                        // queried again on every call.
                        MemoryCache.Default.Set(memKey, dataSourceId, DataSourcePolicy);
                    }
                }
            }
            catch (Exception x)
            {
                Log.Error(x, "Threw while GetDataSourceId");
            }
            finally
            {
                _dataSourceSem.Release();
            }

            return dataSourceId;
        }

        /// <summary>
        /// Collects the Galvaza situations, creating any that are missing, and subscribes OnEvent
        /// to events of those types; a non-Success result is only logged.
        /// </summary>
        public async Task SubscribeToGalvazaVxEvents()
        {
            if (!await TestConnection())
            {
                Log.Warn("Attempt to SubscribeToGalvazaVxEvents failed, unable to TestConnection");
                return;
            }
            
            var situations = await GetGalvazaSituations();
            var result = await Run(() => _system.SubscribeToEventsByType(OnEvent, situations, false));
            if (result != VxSdkNet.Results.Value.Success)
            {
                Log.Warn($"{result}: Unable to subscribe to the Situations required by Galvaza.");
            }
        }

        public async Task UnsubscribeFromGalvazaVxEvents()
        {
            if (!await TestConnection())
            {
                Log.Warn("Attempt to UnsubscribeFromGalvazaVxEvents failed, unable to TestConnection");
                return;
            }
            
            _system.SystemEvent -= OnEvent;
        }

        /// <summary>
        /// Called by the SDK for each event; processing is handed to TaskExtensions.RunAsync and is
        /// not awaited here.
        /// </summary>
        private void OnEvent(Event evt)
        {
            Extensions.TaskExtensions.RunAsync<Event>(ProcessSerEvent, evt);
        }

        /// <summary>
        /// The event's data source is fetched for every received event before the type check;
        /// VxEventSent is raised only for types listed in Const.GalvazaSituationTypes.
        /// </summary>
        private async Task ProcessSerEvent(Event evt)
        {
            var vxEvent = new VxEvent(this, evt);
            await vxEvent.GetDataSource();
            if (Const.GalvazaSituationTypes.Any(sit => sit == vxEvent.EventType))
            {
                VxEventSent?.Invoke(this, vxEvent);
            }
        }

        /// <summary>
        /// For each type name in Const.GalvazaSituationTypes, fetches the server situation of that
        /// type. When none exists, it creates one with the settings below and fetches again. Types
        /// still not found are logged and left out, so the result can be shorter than the constant
        /// list.
        /// </summary>
        private async Task<List<Situation>> GetGalvazaSituations()
        {
            var situations = new List<Situation>();
            foreach (var situationType in Const.GalvazaSituationTypes)
            {
                var filters = new Dictionary<Filters.Value, string>
                {
                    [Filters.Value.TypeName] = situationType
                };

                // Run returns null when the call is skipped or throws, hence the null-conditional
                // access.
                var list = await Run(() => _system.GetSituations(filters));
                var serSituation = list?.FirstOrDefault();
                if (serSituation == null)
                {
                    var newSituation = new NewSituation
                    {
                        Type = situationType,
                        IsAckNeeded = false,
                        AudibleLoopDelay = 0,
                        ShouldAudiblyNotify = false,
                        AudiblePlayCount = 1,
                        AutoAcknowledge = -1,
                        ShouldExpandBanner = true,
                        ShouldLog = true,
                        Name = situationType,
                        ShouldNotify = false,
                        ShouldPopupBanner = true,
                        Severity = 5,
                        SnoozeIntervals = new List<int> {60, 300, 600},
                        SourceDeviceId = default
                    };

                    var result = await Run(() => _system.AddSituation(newSituation));
                    if (result == VxSdkNet.Results.Value.Success)
                    {
                        list = await Run(() => _system.GetSituations(filters));
                        serSituation = list?.FirstOrDefault();
                    }
                    else
                    {
                        Log.Error(
                            $"{result}: Failed to AddSituation ({situationType}) that could not be found in the Vx system.");
                    }
                }

                if (serSituation != null)
                {
                    situations.Add(serSituation);
                }
                else
                {
                    Log.Error($"Unable to get '{situationType}' from VX, even after attempting to add it as a new Situation");
                }
            }

            return situations;
        }

        /// <summary>
        /// Returns a wrapper around the first data source whose id matches, or null when the
        /// connection test fails, the id is invalid or nothing matches.
        /// </summary>
        public async Task<VxDataSource> GetDataSource(string dataSourceId)
        {
            VxDataSource dataSource = default;

            if (!await TestConnection())
            {
                Log.Warn("Attempt to GetDataSource failed, unable to TestConnection");
                return dataSource;
            }
            
            if (!dataSourceId.IsValid())
            {
                Log.Warn("Attempt to GetDataSource failed, dataSourceId is invalid");
                return dataSource;
            }

            var filters = new Dictionary<Filters.Value, string>
            {
                [Filters.Value.Id] = dataSourceId
            };
            
            var dataSources = await Run(() => _system.GetDataSources(filters));
            if (dataSources != null && dataSources.Any())
            {
                dataSource = new VxDataSource(dataSources.First());
            }

            return dataSource;
        }


        /// <summary>
        /// Copies the validated event fields into an SDK NewEvent and injects it; failures are
        /// logged, not thrown.
        /// </summary>
        public async Task InjectEvent(VxNewEvent newEvent)
        {
            if (!await TestConnection())
            {
                Log.Warn("Attempt to InjectEvent failed, unable to TestConnection");
                return;
            }
            
            if (newEvent == null || !newEvent.IsValid)
            {
                Log.Warn("Attempt to InjectEvent failed, newEvent is invalid");
                return;
            }

            var serNewEvent = new NewEvent
            {
                SituationType = newEvent.SituationType,
                GeneratorDeviceId = newEvent.GeneratorDeviceId,
                SourceDeviceId = newEvent.SourceDeviceId,
                Properties = newEvent.Properties,
                Time = newEvent.Time
            };

            var result = await Run(() => _system.InjectEvent(serNewEvent));
            if (result == VxSdkNet.Results.Value.Success)
            {
                Log.Debug($"{result}: Successfully injected a new event into VideoXpert");
            }
            else
            {
                Log.Error($"{result}: Failed to inject a new event into VideoXpert");
            }
        }

        /// <summary>
        /// Stores data as JSON in a private data object whose ClientType is the id, and creates
        /// that object when the current user has none with that id.
        /// </summary>
        public async Task SaveData<T>(string id, T data)
        {
            if (!await TestConnection())
            {
                Log.Warn("Attempt to SaveData failed, unable to TestConnection");
                return;
            }
            
            if (!id.IsValid() || data == null)
            {
                Log.Warn("Attempt to SaveData failed, data is invalid");
                return;
            }

            var json = Utils.SerializeJson(data);
            if (!json.IsValid())
            {
                Log.Warn("Attempt to SaveData failed, unable to serialize");
                return;
            }

            // Matching is by ClientType and owner name, so each user keeps a separate object per
            // id.
            var dataObject = await GetDataObject(id);
            if (dataObject == null)
            {
                var newDataObject = new NewDataObject
                {
                    IsPrivate = true,
                    ClientType = id,
                    Data = json
                };
                await Run(() => _system.AddDataObject(newDataObject));
            }
            else
            {
                dataObject.Data = json;
            }

        }

        /// <summary>
        /// Returns default(T) when the connection test fails, the id is invalid, or the current
        /// user owns no data object with that ClientType; otherwise it deserializes the stored JSON
        /// as T.
        /// </summary>
        public async Task<T> GetData<T>(string id)
        {
            T data = default;
            if (!await TestConnection())
            {
                Log.Warn("Attempt to GetData failed, unable to TestConnection");
                return data;
            }
            
            if (!id.IsValid())
            {
                Log.Warn("Attempt to GetData failed, id is invalid");
                return data;
            }

            var dataObject = await GetDataObject(id);
            if (dataObject != null)
            {
                data = Utils.DeserializeJson<T>(dataObject.Data);
            }

            return data;
        }

        /// <summary>
        /// Returns null when TestConnection fails. On success the current user is read again, so
        /// two SDK round trips are made.
        /// </summary>
        public async Task<User> GetUser()
        {
            User user = default;
            
            if (!await TestConnection())
            {
                Log.Warn("Attempt to GetUser failed, unable to TestConnection");
                return user;
            }
            
            return await Run(() => _system.Currentuser);
        }

        /// <summary>
        /// Fetches all data objects with a null filter and picks the first with the given
        /// ClientType whose owner name passes IsValid and equals the current user's name.
        /// </summary>
        private async Task<DataObject> GetDataObject(string id)
        {
            var user = await GetUser();
            return (await Run(() => _system.GetDataObjects(null)))?.FirstOrDefault(obj =>
                obj.ClientType == id && 
                obj.OwnerName.IsValid() &&
                obj.OwnerName == user?.Name);
        }

        /// <summary>
        /// True only when logged in, _isOnline is set and the SDK returns a current user; the last
        /// check is a real SDK call made through Run.
        /// </summary>
        private async Task<bool> TestConnection()
        {
            var result = false;
            
            if (!IsLoggedIn)
            {
                Log.Info("Attempted to TestConnection before logging in");
                return result;
            }

            if (!_isOnline)
            {
                Log.Warn("Attempted to TestConnection although the connection to VX appears down or your license expired");
                return result;
            }

            result = await Run(() => _system.Currentuser) != null;
            return result;
        }

        /// <summary>
        /// Adapts an action to the Func overload; the placeholder true return is discarded.
        /// </summary>
        private async Task Run(Action action, bool force = false)
        {
            await Run(() =>
            {
                action();
                return true;
            }, force);
        }

        /// <summary>
        /// Executes an SDK call on a thread-pool thread while holding _vxSdkSem. Unless force is
        /// set, the call is skipped when not logged in. A skipped call, or one that throws, yields
        /// default(T), and the exception is logged rather than propagated, so callers must treat
        /// null or default results as failure.
        /// </summary>
        private async Task<T> Run<T>(Func<T> func, bool force = false)
        {
            T value = default;
            await Task.Run(async () =>
            {
                try
                {
                    await _vxSdkSem.WaitAsync();

                    // IsLoggedIn is checked only once the semaphore is held, so a call queued
                    // behind Logout's teardown sees the cleared state and is skipped.
                    if (force || IsLoggedIn)
                    {
                        value = func();
                    }
                }
                catch (Exception x)
                {
                    Log.Error(x, "Threw while executing a VXSDK call");
                }
                finally
                {
                    _vxSdkSem.Release();
                }
            });

            return value;
        }

        /// <summary>
        /// Maps SDK connection events onto _isOnline: Connection sets it, Connectionend,
        /// Disconnection and Disconnectionend clear it, and other types leave it unchanged.
        /// </summary>
        private void SystemInternalEvent(InternalEvent sdkEvent)
        {
            Log.Debug($"Received {sdkEvent.Type} sdk event");

            switch (sdkEvent.Type)
            {
                case InternalEvent.EventType.Connection:
                    _isOnline = true;
                    break;
                case InternalEvent.EventType.Connectionend:
                case InternalEvent.EventType.Disconnection:
                case InternalEvent.EventType.Disconnectionend:
                    _isOnline = false;
                    break;
                default:
                    Log.Info($"{sdkEvent.Type}: Received unknown sdk event");
                    break;
            }

            // Raised for every internal event, including unrecognised types, with the current
            // value of _isOnline.
            ConnectionChanged?.Invoke(this, _isOnline);
        }
    }
}
