/*
 * Exercises the VX service against VxServer from the VxSdkNet namespace, which keeps users,
 * tokens, devices and events per host and port; that is why the port numbers differ between tests.
 * LogIn registers a user and logs a freshly resolved service in. The tests then cover login
 * outcomes, connection events, event forwarding, per-user stored data and data source lookups.
 * Licensing is a static flag on VxServer, so every test sets it before anything else.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using AdvanceGuardCommon.Services.VxApi;
using AdvanceGuardCommon.Services.VxApi.Types;
using VxSdkNet;
using Xunit;
using static AdvanceGuardCommon.Extensions.TaskExtensions;

namespace AdvanceGuardCommon.Tests
{
    /// <summary>
    /// The VideoXpert jobs on the VxSdkNet stand-in, each test on a VX system of its own port.
    /// All but the licence test begin by marking the stand-in licensed.
    /// </summary>
    public class VxApiSvcTests
    {
        private static readonly TimeSpan Wait = TimeSpan.FromSeconds(5);

        private static IVxApiSvc Resolve() => (IVxApiSvc)CommonModuleTests.Registry().Resolve(typeof(IVxApiSvc));

        /// <summary>
        /// Each password is pw- plus the user name, matching what LogIn registers.
        /// </summary>
        private static VxInfo Info(int port, string user) => new VxInfo { Host = "localhost", Port = (ushort)port, Username = user, Password = "pw-" + user };

        private static async Task<IVxApiSvc> LogIn(int port, string user)
        {
            VxServer.Get("localhost", port).AddUser(user, "pw-" + user);
            var vx = Resolve();
            await vx.Login(Info(port, user));
            // If login fails, the assertion message is LoginResult, which names the reason.
            Assert.True(vx.IsLoggedIn, vx.LoginResult);
            return vx;
        }

        [Fact]
        public async Task LoginIsRefusedWithoutTheSdkLicence()
        {
            // The flag is static and shared across tests, which is why every other test sets it
            // back to true before logging in.
            VxServer.Licensed = false;
            VxServer.Get("localhost", 7001).AddUser("operator", "pw-operator");
            var vx = Resolve();

            await vx.Login(Info(7001, "operator"));

            Assert.False(vx.IsLoggedIn);
            // Without the licence, login fails with LicenseRequired even though the user exists.
            Assert.Equal("LicenseRequired", vx.LoginResult);
        }

        [Fact]
        public async Task LoginWithPasswordOrAuthTokenAndLogout()
        {
            VxServer.Licensed = true;
            var server = VxServer.Get("localhost", 7002);
            server.AddUser("operator", "pw-operator");
            server.AddAuthToken("operator", "token-1");
            var vx = Resolve();

            await vx.Login(new VxInfo { Host = "localhost", Port = 7002, Username = "operator", Password = "wrong" });
            Assert.False(vx.IsLoggedIn);
            // A wrong password gives Unauthorized; the successful login that follows resets
            // LoginResult to empty.
            Assert.Equal("Unauthorized", vx.LoginResult);

            await vx.Login(Info(7002, "operator"));
            Assert.True(vx.IsLoggedIn);
            Assert.Equal(string.Empty, vx.LoginResult);
            Assert.Equal("operator", (await vx.GetUser()).Name);

            await vx.Logout();
            Assert.False(vx.IsLoggedIn);

            // An auth token alone, with no user name or password, logs in as the user the token
            // was added for.
            await vx.Login(new VxInfo { Host = "localhost", Port = 7002, AuthToken = "token-1" });
            Assert.Equal("operator", (await vx.GetUser()).Name);
        }

        [Fact]
        public async Task LoginForeverRetriesUntilTheUserExists()
        {
            VxServer.Licensed = true;
            var vx = Resolve();

            // LoginForever returns while it keeps retrying in the background, and each attempt
            // records Unauthorized while the user is missing.
            await vx.LoginForever(Info(7003, "late"));
            Assert.True(await WaitForTruth(() => vx.LoginResult == "Unauthorized", Wait));
            VxServer.Get("localhost", 7003).AddUser("late", "pw-late");

            // Once the user exists, a later retry succeeds; 15 seconds leaves room for the retry
            // interval.
            Assert.True(await WaitForTruth(() => vx.IsLoggedIn, TimeSpan.FromSeconds(15)));
        }

        [Fact]
        public async Task ConnectionChangesWhenTheSystemGoesDownAndUp()
        {
            VxServer.Licensed = true;
            var vx = await LogIn(7004, "operator");
            var changes = new BlockingCollection<bool>();
            vx.ConnectionChanged += (sender, isConnected) => changes.Add(isConnected);

            // Taking the system down raises ConnectionChanged with false, and GetUser then returns
            // null instead of throwing.
            VxServer.Get("localhost", 7004).TakeDown();
            Assert.True(changes.TryTake(out var connected, Wait) && !connected);
            Assert.Null(await vx.GetUser());

            VxServer.Get("localhost", 7004).BringUp();
            Assert.True(changes.TryTake(out connected, Wait) && connected);
            Assert.Equal("operator", (await vx.GetUser()).Name);
        }

        [Fact]
        public async Task GalvazaEventsReachSubscribersOnly()
        {
            VxServer.Licensed = true;
            VxServer.Get("localhost", 7005).AddDevice("radar-1",
                new DataSource { Id = "ds-1", Name = "Radar camera", Number = 1, Type = DataSource.Types.Video });
            var vx = await LogIn(7005, "operator");
            var injector = await LogIn(7005, "gateway");
            var events = new BlockingCollection<VxEvent>();
            vx.VxEventSent += (sender, e) => events.Add(e);
            await vx.SubscribeToGalvazaVxEvents();

            // A separate SDK session checks that subscribing created one situation for each type
            // in Const.GalvazaSituationTypes; sorting both sides makes the order irrelevant.
            var admin = new VXSystem("localhost", 7005, true, null);
            admin.Login("gateway", "pw-gateway");
            Assert.Equal(Const.GalvazaSituationTypes.OrderBy(t => t), admin.GetSituations(null).Select(s => s.Type).OrderBy(t => t));

            var time = new DateTime(2026, 12, 1, 8, 30, 0, DateTimeKind.Utc);
            var newEvent = NewEvent("external/galvaza/alarm_active", time);
            await injector.InjectEvent(newEvent);
            Assert.True(events.TryTake(out var evt, Wait));
            Assert.Equal("external/galvaza/alarm_active", evt.EventType);
            Assert.Equal(time, evt.DateTime);
            // The injected alarm id and description are JSON-quoted strings and the priority is a
            // bare number; the event exposes 42 without quotes and the priority as ushort 3.
            Assert.Equal("42", evt.PropAlarmIdValue);
            Assert.Equal((ushort)3, evt.PropPriorityValue);
            Assert.Contains(new KeyValuePair<string, string>(Const.PropDescription, "Person on the hard shoulder"), evt.Properties);
            // The name is looked up from the ds-1 data source id carried in the event's
            // properties.
            Assert.Equal("Radar camera", evt.DataSourceName);

            await injector.InjectEvent(NewEvent("external/other/alarm", time));
            await injector.InjectEvent(new VxNewEvent { SituationType = "external/galvaza/alarm_cleared", GeneratorDeviceId = "gateway", Time = time });
            // Neither an event of another type nor an alarm_cleared event without a source device
            // or properties reaches the subscriber within a second.
            Assert.False(events.TryTake(out _, TimeSpan.FromSeconds(1)));

            await vx.UnsubscribeFromGalvazaVxEvents();
            await injector.InjectEvent(newEvent);
            // After unsubscribing, the same event that was delivered earlier is no longer
            // forwarded.
            Assert.False(events.TryTake(out _, TimeSpan.FromSeconds(1)));
        }

        private static VxNewEvent NewEvent(string situationType, DateTime time)
        {
            var newEvent = new VxNewEvent { SituationType = situationType, GeneratorDeviceId = "gateway", SourceDeviceId = "radar-1", Time = time };
            newEvent.Properties.Add(new KeyValuePair<string, string>(Const.PropAlarmId, "\"42\""));
            newEvent.Properties.Add(new KeyValuePair<string, string>(Const.PropPriority, "3"));
            newEvent.Properties.Add(new KeyValuePair<string, string>(Const.PropDescription, "\"Person on the hard shoulder\""));
            newEvent.Properties.Add(new KeyValuePair<string, string>(Const.PropDataSourceId, "ds-1"));
            return newEvent;
        }

        [Fact]
        public async Task SaveDataCreatesThenUpdatesAPrivateDocument()
        {
            VxServer.Licensed = true;
            var vx = await LogIn(7006, "operator");
            var other = await LogIn(7006, "supervisor");

            await vx.SaveData("settings", new[] { "first" });
            Assert.Equal(new[] { "first" }, await vx.GetData<string[]>("settings"));
            // Saving under an existing name replaces the stored value instead of adding a second
            // one.
            await vx.SaveData("settings", new[] { "second" });
            Assert.Equal(new[] { "second" }, await vx.GetData<string[]>("settings"));

            // Stored data is per user: another user reading the same name gets null.
            Assert.Null(await other.GetData<string[]>("settings"));
        }

        [Fact]
        public async Task DataSourcesOfADevice()
        {
            VxServer.Licensed = true;
            VxServer.Get("localhost", 7007).AddDevice("radar-9",
                new DataSource { Id = "ds-9m", Name = "Tracks", Number = 90, Type = DataSource.Types.Metadata },
                new DataSource { Id = "ds-9v", Name = "Camera 9", Number = 9, Type = DataSource.Types.Video });
            var vx = await LogIn(7007, "operator");

            // The video source is chosen even though the metadata source is listed first.
            Assert.Equal("ds-9v", await vx.GetDataSourceId("radar-9"));
            var dataSource = await vx.GetDataSource("ds-9v");
            // Type is mapped to Primitives.DataSourceTypes, and DeviceId is filled with the device
            // that owns the source.
            Assert.Equal(new object[] { "Camera 9", 9, Primitives.DataSourceTypes.Video, "radar-9" },
                new object[] { dataSource.Name, dataSource.Number, dataSource.Type, dataSource.DeviceId });
        }
    }
}
