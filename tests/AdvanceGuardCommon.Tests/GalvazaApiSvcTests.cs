/*
 * Runs the Galvaza service against an LtSide listener on loopback. Connect resolves a fresh
 * service, starts it toward the listener and waits until the link is up; each test then sends
 * device frames and reads what the service writes back. Events are collected in blocking
 * collections, so assertions wait with a timeout instead of racing the service's receive loop. The
 * last two classes check how AwaitableConcurrentQueue reacts to cancellation and that the service
 * sends its periodic status request.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;
using AdvanceGuardCommon.Services.GalvazaApi;
using AdvanceGuardCommon.Services.GalvazaApi.Types;
using Xunit;
using static AdvanceGuardCommon.Extensions.TaskExtensions;

namespace AdvanceGuardCommon.Tests
{
    public class GalvazaApiSvcTests
    {
        private const string AlarmReportXml = "<AlarmReport xmlns=\"ICDNAV001-AlarmReport\">" +
            "<Alarm AlarmKey=\"1\" Category=\"Rule\" State=\"AlarmOn\" Acknowledged=\"false\"><HighwaysAlarmSourcePayload /></Alarm>" +
            "<Alarm AlarmKey=\"2\" Category=\"Rule\" State=\"Dismissed\" Acknowledged=\"false\" />" +
            "<Alarm AlarmKey=\"3\" Category=\"Health\" State=\"AlarmOn\" Acknowledged=\"true\" /></AlarmReport>";

        /// <summary>
        /// Upper bound for every wait on an event or on connection state, so a missing event shows
        /// as a failed assertion rather than a hung test.
        /// </summary>
        private static readonly TimeSpan Wait = TimeSpan.FromSeconds(5);

        /// <summary>
        /// A service resolved from CommonModule, started and connected to the device side.
        /// </summary>
        internal static async Task<IGalvazaApiSvc> Connect(LtSide lt, IGalvazaApiSvc galvaza = null)
        {
            // When no service is passed in, a fresh registry is built, so this instance is
            // separate from the singleton of any other test.
            galvaza = galvaza ?? (IGalvazaApiSvc)CommonModuleTests.Registry().Resolve(typeof(IGalvazaApiSvc));
            // The listener has been listening since LtSide's constructor, so the client's connect
            // can complete before Accept is awaited.
            await galvaza.Start(lt.Info);
            await lt.Accept();
            // Polls until IsConnected turns true or Wait runs out, returning false on timeout.
            Assert.True(await WaitForTruth(() => galvaza.IsConnected, Wait));
            return galvaza;
        }

        [Fact]
        public async Task ReportsArriveAsTheirEventsAndOthersAreIgnored()
        {
            using (var lt = new LtSide())
            {
                var galvaza = await Connect(lt);
                var alarms = new BlockingCollection<NavAlarmReport>();
                var cameras = new BlockingCollection<NavCameraReport>();
                var heartbeats = new BlockingCollection<bool>();
                galvaza.ReceivedAlarmReport += (sender, e) => alarms.Add(e);
                galvaza.ReceivedCameraReport += (sender, e) => cameras.Add(e);
                galvaza.ReceivedHeartbeatReport += (sender, e) => heartbeats.Add(true);
                galvaza.ReceivedAlarmReport += delegate { };                          // a second subscriber of each
                galvaza.ReceivedCameraReport += delegate { };
                galvaza.ReceivedHeartbeatReport += delegate { };

                await lt.SendReport(AlarmReportXml);
                Assert.True(alarms.TryTake(out var report, Wait));
                // NavAlarmReport picks one Alarm element of the report by zero-based index.
                var highway = new NavAlarmReport(report, 0);
                var security = new NavAlarmReport(report, 1);
                var health = new NavAlarmReport(report, 2);
                // Index 0 is a Rule alarm in state AlarmOn with a HighwaysAlarmSourcePayload, so
                // it reads active and highway. Index 1, a Rule alarm without the payload and in
                // state Dismissed, reads cleared and security. Index 2 is Health, AlarmOn but
                // acknowledged, and reads acked yet not active.
                Assert.Equal(new[] { true, false, false, true, false, false }, new[] { highway.IsActive, highway.IsCleared, highway.IsAcked, highway.IsHighwayAlarm, highway.IsSecurityAlarm, highway.IsHealthAlarm });
                Assert.Equal(new[] { false, true, false, false, true, false }, new[] { security.IsActive, security.IsCleared, security.IsAcked, security.IsHighwayAlarm, security.IsSecurityAlarm, security.IsHealthAlarm });
                Assert.Equal(new[] { false, false, true, false, false, true }, new[] { health.IsActive, health.IsCleared, health.IsAcked, health.IsHighwayAlarm, health.IsSecurityAlarm, health.IsHealthAlarm });

                // Status and mode reports raise none of the three events; the Empty check on
                // alarms further down confirms they were not delivered as alarm reports.
                await lt.SendReport("<StatusReport xmlns=\"ICDNAV001-StatusReport\" />");
                await lt.SendReport("<ModeReport xmlns=\"ICDNAV001-ModeReport\" />");
                await lt.SendReport("<CameraReport xmlns=\"ICDNAV001-CameraReport\"><Camera AlarmKey=\"1\" ExternalCameraId=\"CAM-07\" /></CameraReport>");
                Assert.True(cameras.TryTake(out var camera, Wait));
                // The single Camera element carries AlarmKey 1, and HasAlarmKey(0) is expected to
                // hold for it.
                Assert.True(camera.HasAlarmKey(0));
                Assert.Equal("CAM-07", camera.CameraByIndex.ExternalCameraId);

                await lt.SendHeartbeat();
                // A type-1 frame with an empty body counts as a heartbeat, and the link must still
                // be connected afterwards.
                Assert.True(heartbeats.TryTake(out _, Wait));
                Assert.Empty(alarms);
                Assert.True(galvaza.IsConnected);
                await galvaza.Stop();
            }
        }

        [Fact]
        public async Task AcknowledgeAlarmSendsOneFrameOnlyWhenConnected()
        {
            using (var lt = new LtSide())
            {
                var galvaza = (IGalvazaApiSvc)CommonModuleTests.Registry().Resolve(typeof(IGalvazaApiSvc));
                // Sent before any connection exists, so it must be dropped rather than queued;
                // otherwise the first acknowledgement read below would carry 5 instead of 7.
                await galvaza.AcknowledgeAlarm("5");
                await Connect(lt, galvaza);

                await galvaza.AcknowledgeAlarm("7");

                var ack = lt.Next("AcknowledgeAlarmCommand");
                Assert.Equal("ICDNAV001-AcknowledgeAlarmCommand", ack.Name.NamespaceName);
                Assert.Equal("7", ack.Attribute("AlarmId").Value);
                Assert.True(lt.Headers.TryTake(out var header));
                // The first six header bytes must equal what LtSide.Frame writes for a type-0
                // frame: the same marker, then byte 1, then type 0.
                Assert.Equal(new byte[] { 0x41, 0x41, 0x35, 0x35, 1, 0 }, new ArraySegment<byte>(header, 0, 6));
                // Waiting one more second with no further acknowledgement shows that exactly one
                // frame was written.
                Assert.Null(lt.Next("AcknowledgeAlarmCommand", 1));
                await galvaza.Stop();
            }
        }

        [Fact]
        public async Task OverrideCameraRepeatsUntilStopped()
        {
            using (var lt = new LtSide())
            {
                var galvaza = await Connect(lt);

                await galvaza.StartOverrideCamera("CAM-1");
                // Starting the same override twice must not produce frames close together; the
                // timing check below catches a second sending loop.
                await galvaza.StartOverrideCamera("CAM-1");

                var first = lt.Next("CameraCommand");
                var firstTime = DateTime.Now;
                var second = lt.Next("CameraCommand");
                // The second command comes more than 1.5 seconds after the first, so repeats are
                // spaced out rather than sent back to back.
                Assert.True(DateTime.Now - firstTime > TimeSpan.FromSeconds(1.5));
                foreach (var command in new[] { first, second })
                {
                    Assert.Equal("CAM-1", command.Attribute("ExternalCameraId").Value);
                    Assert.Equal("ManualOverride", command.Attribute("CommandType").Value);
                }

                await galvaza.StopOverrideCamera("CAM-1");
                // Three seconds with no further CameraCommand shows that stopping the override
                // ended the repeats.
                Assert.Null(lt.Next("CameraCommand", 3));
                await galvaza.Stop();
            }
        }

        [Fact]
        public async Task BadFrameReconnectsInvalidInfoIsRefusedAndStopCloses()
        {
            using (var lt = new LtSide())
            {
                var galvaza = (IGalvazaApiSvc)CommonModuleTests.Registry().Resolve(typeof(IGalvazaApiSvc));
                // Port is left at its default of zero, and Start is expected to refuse this info
                // without starting.
                await galvaza.Start(new GalvazaInfo { Host = "127.0.0.1" });
                Assert.False(galvaza.IsStarted);

                var changes = new BlockingCollection<bool>();
                galvaza.ConnectionChanged += (sender, isConnected) => changes.Add(isConnected);
                galvaza.ConnectionChanged += delegate { };
                await Connect(lt, galvaza);
                Assert.True(changes.TryTake(out var connected, Wait) && connected);

                // A report-type frame with an empty body is invalid. The service is expected to
                // report a disconnect and then connect again, which Accept picks up.
                await lt.Send(LtSide.Frame(0, new byte[0]));
                Assert.True(changes.TryTake(out connected, Wait) && !connected);
                await lt.Accept();
                Assert.True(changes.TryTake(out connected, Wait) && connected);

                await galvaza.Stop();
                // Closed completes when LtSide's reader loop sees the socket end, so this checks
                // that Stop closes the connection within Wait.
                Assert.Same(lt.Closed, await Task.WhenAny(lt.Closed, Task.Delay(Wait)));
                Assert.False(galvaza.IsConnected);
            }
        }
    }

    public class AwaitableConcurrentQueueTests
    {
        [Fact]
        public void CancellingClosesTheQueueWithAnItemPendingOrAlreadyCancelled()
        {
            var cts = new CancellationTokenSource();
            var queue = new AwaitableConcurrentQueue<byte[]>(cts.Token);
            queue.Enqueue(new byte[1]);

            cts.Cancel();

            // Cancelling the token cancels ItemAvailableTask even with an item waiting, and that
            // item can no longer be dequeued.
            Assert.True(queue.ItemAvailableTask.IsCanceled);
            Assert.False(queue.TryDequeue(out _));
            // A queue created on a token that is already cancelled starts out cancelled.
            Assert.True(new AwaitableConcurrentQueue<byte[]>(cts.Token).ItemAvailableTask.IsCanceled);
        }
    }

    public class GalvazaWatchdogTests
    {
        [Fact]
        public async Task WatchdogRequestsStatusWithinThirtySeconds()
        {
            using (var lt = new LtSide())
            {
                var galvaza = await GalvazaApiSvcTests.Connect(lt);

                // Waits up to 35 seconds, a margin over the thirty seconds in the test name; Next
                // skips any other frames the service sends in the meantime.
                var request = lt.Next("RequestStatusCommand", 35);

                Assert.Equal("1", request.Attribute("Type").Value);
                await galvaza.Stop();
            }
        }
    }
}
