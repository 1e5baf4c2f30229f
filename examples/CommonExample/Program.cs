// The library's example. It registers the services through CommonModule into the Unity-backed
// registry, as the plug-in does, and follows the Galvaza LT for some seconds: it prints what the
// LT reports, acknowledges each active alarm and overrides each reported camera for a few seconds.
// Then it logs in to VideoXpert and prints the result.
// Usage: CommonExample <ltHost> <ltPort> <seconds> <vxHost> <vxPort> <vxUser> <vxPassword>
using System;
using System.Threading.Tasks;
using AdvanceGuardCommon;
using AdvanceGuardCommon.Services.GalvazaApi;
using AdvanceGuardCommon.Services.GalvazaApi.Types;
using AdvanceGuardCommon.Services.VxApi;
using AdvanceGuardCommon.Services.VxApi.Types;
using Prism.Unity.Ioc;
using Unity;

namespace CommonExample
{
    internal static class Program
    {
        private static readonly TimeSpan OverrideTime = TimeSpan.FromSeconds(5);

        private static async Task Main(string[] args)
        {
            var registry = new UnityContainerExtension(new UnityContainer());
            new CommonModule().RegisterTypes(registry);
            var galvaza = (IGalvazaApiSvc)registry.Resolve(typeof(IGalvazaApiSvc));
            var vx = (IVxApiSvc)registry.Resolve(typeof(IVxApiSvc));

            galvaza.ConnectionChanged += (sender, isConnected) => Console.WriteLine($"LT connected: {isConnected}");
            galvaza.ReceivedHeartbeatReport += (sender, e) => Console.WriteLine("LT heartbeat");
            galvaza.ReceivedAlarmReport += (sender, report) =>
            {
                for (ushort i = 0; i < report.RawAlarmReport.Alarm.Length; i++)
                {
                    var alarm = new NavAlarmReport(report, i);
                    var state = alarm.IsActive ? "active" : alarm.IsCleared ? "cleared" : "acked";
                    var kind = alarm.IsHealthAlarm ? "health" : alarm.IsSecurityAlarm ? "security" : "highway";
                    Console.WriteLine($"Alarm {alarm.AlarmByIndex.AlarmKey}: {state} {kind}");
                    if (alarm.IsActive)
                    {
                        galvaza.AcknowledgeAlarm(alarm.AlarmByIndex.AlarmKey);
                    }
                }
            };
            galvaza.ReceivedCameraReport += async (sender, report) =>
            {
                for (ushort i = 0; i < report.RawCameraReport.Camera.Length; i++)
                {
                    var cameraId = new NavCameraReport(report, i).CameraByIndex.ExternalCameraId;
                    Console.WriteLine($"Camera {cameraId}: overriding for {OverrideTime.TotalSeconds} s");
                    await galvaza.StartOverrideCamera(cameraId);
                    await Task.Delay(OverrideTime);
                    await galvaza.StopOverrideCamera(cameraId);
                    Console.WriteLine($"Camera {cameraId}: override stopped");
                }
            };

            await galvaza.Start(new GalvazaInfo { Host = args[0], Port = ushort.Parse(args[1]) });
            await Task.Delay(TimeSpan.FromSeconds(int.Parse(args[2])));
            await galvaza.Stop();

            await vx.Login(new VxInfo { Host = args[3], Port = ushort.Parse(args[4]), Username = args[5], Password = args[6] });
            Console.WriteLine($"VX logged in: {vx.IsLoggedIn}; LoginResult: {vx.LoginResult}");
        }
    }
}
