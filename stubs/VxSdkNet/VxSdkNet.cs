// Stand-in for Pelco's VxSdkNet, the VideoXpert SDK (no registry serves it): the types and members
// that AdvanceGuardCommon calls, over one in-memory VideoXpert system per host and port, shared by
// every VXSystem of the process. Tests play the VX administrator through VxServer: they add users,
// auth tokens and devices, take the system down and up, and mark the SDK licensed; until a test
// does that, every login is refused with a licence error. Nothing in the project marks it.
using System;
using System.Collections.Generic;
using System.Linq;

namespace VxSdkNet
{
    public static class Results
    {
        public enum Value { Success, Authenticated, Unauthorized, LicenseRequired, Unavailable }
    }

    public static class Filters
    {
        public enum Value { Id, TypeName }
    }

    public class User
    {
        public string Name { get; internal set; }
    }

    public class Device
    {
        public string Id { get; internal set; }
        public List<DataSource> DataSources { get; } = new List<DataSource>();
    }

    public class DataSource
    {
        public enum Types { Unknown, Video, Audio, Metadata }

        public string Id { get; set; }
        public string Name { get; set; }
        public int Number { get; set; }
        public Types Type { get; set; }
        public Device HostDevice { get; internal set; }
    }

    public class Situation
    {
        public string Id { get; internal set; }
        public string Type { get; internal set; }
        public int Severity { get; internal set; }
    }

    public class NewSituation
    {
        public string Type { get; set; }
        public string Name { get; set; }
        public int Severity { get; set; }
        public bool IsAckNeeded { get; set; }
        public int AudibleLoopDelay { get; set; }
        public bool ShouldAudiblyNotify { get; set; }
        public int AudiblePlayCount { get; set; }
        public int AutoAcknowledge { get; set; }
        public bool ShouldExpandBanner { get; set; }
        public bool ShouldLog { get; set; }
        public bool ShouldNotify { get; set; }
        public bool ShouldPopupBanner { get; set; }
        public List<int> SnoozeIntervals { get; set; }
        public string SourceDeviceId { get; set; }
    }

    public class Event
    {
        public string Id { get; internal set; }
        public string SituationType { get; internal set; }
        public ushort Severity { get; internal set; }
        public DateTime Time { get; internal set; }
        public List<KeyValuePair<string, string>> Properties { get; internal set; }
    }

    public class NewEvent
    {
        public string SituationType { get; set; }
        public string GeneratorDeviceId { get; set; }
        public string SourceDeviceId { get; set; }
        public List<KeyValuePair<string, string>> Properties { get; set; }
        public DateTime Time { get; set; }
    }

    /// <summary>
    /// A stored data object: setting Data stores it in the VX system.
    /// </summary>
    public class DataObject
    {
        public string Id { get; internal set; }
        public string ClientType { get; internal set; }
        public string OwnerName { get; internal set; }
        public bool IsPrivate { get; internal set; }
        public string Data { get; set; }
    }

    public class NewDataObject
    {
        public bool IsPrivate { get; set; }
        public string ClientType { get; set; }
        public string Data { get; set; }
    }

    public class InternalEvent
    {
        public enum EventType { Connection, Connectionend, Disconnection, Disconnectionend }

        public EventType Type { get; internal set; }
    }

    /// <summary>
    /// The in-memory VideoXpert system at one host and port.
    /// </summary>
    public class VxServer
    {
        private static readonly Dictionary<string, VxServer> Servers = new Dictionary<string, VxServer>();

        internal readonly object Lock = new object();
        internal readonly Dictionary<string, string> Passwords = new Dictionary<string, string>();
        internal readonly Dictionary<string, string> AuthTokens = new Dictionary<string, string>();
        internal readonly List<Device> Devices = new List<Device>();
        internal readonly List<Situation> Situations = new List<Situation>();
        internal readonly List<DataObject> DataObjects = new List<DataObject>();
        internal readonly List<VXSystem> Clients = new List<VXSystem>();

        /// <summary>
        /// Set by a test only: until then every login is refused with a licence error.
        /// </summary>
        public static bool Licensed { get; set; }

        public bool IsUp { get; private set; } = true;

        public static VxServer Get(string host, int port)
        {
            lock (Servers)
            {
                var key = host + ":" + port;
                if (!Servers.TryGetValue(key, out var server))
                {
                    Servers[key] = server = new VxServer();
                }
                return server;
            }
        }

        public void AddUser(string name, string password)
        {
            lock (Lock) Passwords[name] = password;
        }

        public void AddAuthToken(string userName, string token)
        {
            lock (Lock) AuthTokens[token] = userName;
        }

        public void AddDevice(string id, params DataSource[] dataSources)
        {
            var device = new Device { Id = id };
            foreach (var dataSource in dataSources)
            {
                dataSource.HostDevice = device;
                device.DataSources.Add(dataSource);
            }
            lock (Lock) Devices.Add(device);
        }

        public void TakeDown() => SetUp(false, InternalEvent.EventType.Disconnection);

        public void BringUp() => SetUp(true, InternalEvent.EventType.Connection);

        private void SetUp(bool isUp, InternalEvent.EventType type)
        {
            VXSystem[] clients;
            lock (Lock)
            {
                IsUp = isUp;
                clients = Clients.ToArray();
            }
            foreach (var client in clients)
            {
                client.RaiseInternalEvent(new InternalEvent { Type = type });
            }
        }

        internal static List<T> Filter<T>(IEnumerable<T> items, Dictionary<Filters.Value, string> filters, Func<T, string> id, Func<T, string> typeName = null)
        {
            return items.Where(item => filters == null || filters.All(f =>
                f.Value == (f.Key == Filters.Value.Id ? id(item) : typeName?.Invoke(item)))).ToList();
        }
    }

    /// <summary>
    /// A client session with the VideoXpert system at a host and port.
    /// </summary>
    public class VXSystem : IDisposable
    {
        public delegate void EventDelegate(Event sdkEvent);

        public delegate void InternalEventDelegate(InternalEvent sdkEvent);

        private readonly VxServer _server;
        private readonly HashSet<string> _subscribedTypes = new HashSet<string>();
        private User _user;

        public event EventDelegate SystemEvent;

        public event InternalEventDelegate InternalEvent;

        public VXSystem(string host, int port, bool useSsl, string sdkKey)
        {
            _server = VxServer.Get(host, port);
        }

        public User Currentuser => _server.IsUp ? _user : null;

        public Results.Value Login(string authToken)
        {
            string userName;
            lock (_server.Lock) _server.AuthTokens.TryGetValue(authToken, out userName);
            return LoginAs(userName, userName != null);
        }

        public Results.Value Login(string username, string password)
        {
            string stored;
            lock (_server.Lock) _server.Passwords.TryGetValue(username, out stored);
            return LoginAs(username, stored != null && stored == password);
        }

        private Results.Value LoginAs(string userName, bool isAuthorized)
        {
            if (!VxServer.Licensed)
            {
                return Results.Value.LicenseRequired;
            }
            if (!_server.IsUp)
            {
                return Results.Value.Unavailable;
            }
            if (!isAuthorized)
            {
                return Results.Value.Unauthorized;
            }
            _user = new User { Name = userName };
            lock (_server.Lock) _server.Clients.Add(this);
            return Results.Value.Success;
        }

        public List<Device> GetDevices(Dictionary<Filters.Value, string> filters)
        {
            lock (Session()) return VxServer.Filter(_server.Devices, filters, d => d.Id);
        }

        public List<DataSource> GetDataSources(Dictionary<Filters.Value, string> filters)
        {
            lock (Session()) return VxServer.Filter(_server.Devices.SelectMany(d => d.DataSources), filters, ds => ds.Id);
        }

        public List<Situation> GetSituations(Dictionary<Filters.Value, string> filters)
        {
            lock (Session()) return VxServer.Filter(_server.Situations, filters, s => s.Id, s => s.Type);
        }

        public Results.Value AddSituation(NewSituation newSituation)
        {
            lock (Session())
            {
                _server.Situations.Add(new Situation
                {
                    Id = Guid.NewGuid().ToString(),
                    Type = newSituation.Type,
                    Severity = newSituation.Severity
                });
            }
            return Results.Value.Success;
        }

        /// <summary>
        /// Adds the handler to SystemEvent, which then receives the events of these situations' types.
        /// The flag has no use in the in-memory system.
        /// </summary>
        public Results.Value SubscribeToEventsByType(EventDelegate handler, List<Situation> situations, bool flag)
        {
            lock (Session())
            {
                _subscribedTypes.UnionWith(situations.Select(s => s.Type));
            }
            SystemEvent += handler;
            return Results.Value.Success;
        }

        /// <summary>
        /// Raises SystemEvent on each connected client subscribed to the event's situation type.
        /// </summary>
        public Results.Value InjectEvent(NewEvent newEvent)
        {
            VXSystem[] clients;
            var evt = new Event
            {
                Id = Guid.NewGuid().ToString(),
                SituationType = newEvent.SituationType,
                Time = newEvent.Time,
                Properties = new List<KeyValuePair<string, string>>(newEvent.Properties ?? Enumerable.Empty<KeyValuePair<string, string>>())
            };
            lock (Session())
            {
                evt.Severity = (ushort)(_server.Situations.FirstOrDefault(s => s.Type == evt.SituationType)?.Severity ?? 0);
                clients = _server.Clients.Where(c => c._subscribedTypes.Contains(evt.SituationType)).ToArray();
            }
            foreach (var client in clients)
            {
                client.SystemEvent?.Invoke(evt);
            }
            return Results.Value.Success;
        }

        public Results.Value AddDataObject(NewDataObject newDataObject)
        {
            lock (Session())
            {
                _server.DataObjects.Add(new DataObject
                {
                    Id = Guid.NewGuid().ToString(),
                    ClientType = newDataObject.ClientType,
                    IsPrivate = newDataObject.IsPrivate,
                    OwnerName = _user.Name,
                    Data = newDataObject.Data
                });
            }
            return Results.Value.Success;
        }

        /// <summary>
        /// The data objects this user may see: the public ones and their own private ones.
        /// </summary>
        public List<DataObject> GetDataObjects(Dictionary<Filters.Value, string> filters)
        {
            lock (Session())
            {
                return VxServer.Filter(_server.DataObjects.Where(o => !o.IsPrivate || o.OwnerName == _user.Name), filters, o => o.Id);
            }
        }

        public void Dispose()
        {
            lock (_server.Lock) _server.Clients.Remove(this);
            _user = null;
        }

        internal void RaiseInternalEvent(InternalEvent sdkEvent) => InternalEvent?.Invoke(sdkEvent);

        /// <summary>
        /// The server's lock, once the session is logged in and the system is up.
        /// </summary>
        private object Session()
        {
            if (_user == null || !_server.IsUp)
            {
                throw new InvalidOperationException("Not connected to the VideoXpert system");
            }
            return _server.Lock;
        }
    }
}
