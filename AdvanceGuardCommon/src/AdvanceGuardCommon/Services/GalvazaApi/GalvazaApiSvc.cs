/*
 * Keeps one TCP connection to the alarm server open. It reads heartbeats and XML reports from the
 * server and writes commands to it, each framed with a 10-byte header. Start creates the
 * cancellation source and the write queue, then launches MainEventLoop. For each connection,
 * MainEventLoop runs a read loop, a write loop, a periodic status request and a camera override
 * resend loop, and ends the connection as soon as any of them finishes. AcknowledgeAlarm,
 * WatchdogLoop and CameraOverrideLoop fill _writeQueue and WriteEventLoop alone drains it. When a
 * connection ends without Stop, the service restarts itself in the background with the same Info.
 */
using System;
using System.Collections.Concurrent;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using AdvanceGuardCommon.Extensions;
using AdvanceGuardCommon.Services.GalvazaApi.Types;
using NLog;
using Prism.Mvvm;

namespace AdvanceGuardCommon.Services.GalvazaApi
{
  internal class GalvazaApiSvc : BindableBase, IGalvazaApiSvc, INotifyPropertyChanged
  {
    private static readonly Logger Log = LogManager.GetCurrentClassLogger();

    /// <summary>
    /// Interval at which every overridden camera's command is rebuilt and queued again.
    /// </summary>
    private static readonly TimeSpan OverrideCameraDelay = TimeSpan.FromSeconds(2);
    
    private Task _mainEventLoop;
    private CancellationTokenSource _mainEventLoopCts;
    /// <summary>
    /// Built on the loop's token, so cancelling that token closes the queue and drops anything
    /// still pending.
    /// </summary>
    private AwaitableConcurrentQueue<byte[]> _writeQueue;
    /// <summary>
    /// Maps a device id to a factory that builds a new framed command on each call, so every resend
    /// gets a fresh message id and timestamp.
    /// </summary>
    private ConcurrentDictionary<string, Func<byte[]>> _overriddenCameras;
    /// <summary>
    /// Makes the ContainsKey check and the following TryAdd or TryRemove one step across concurrent
    /// start and stop override calls.
    /// </summary>
    private readonly object _overriddenCamerasLock;

    /// <summary>
    /// Counter behind GetMsgId; the first id handed out is "1" because Increment returns the new
    /// value.
    /// </summary>
    private long _msgId;
    /// <summary>
    /// Replaced on each connection attempt and set to null after it ends, so IsConnected is false
    /// between attempts.
    /// </summary>
    private TcpClient _tcpClient;

    public event EventHandler<bool> ConnectionChanged;       // arg = connected or not
    public event EventHandler ReceivedHeartbeatReport;
    public event EventHandler<NavAlarmReport> ReceivedAlarmReport;
    public event EventHandler<NavCameraReport> ReceivedCameraReport;

    public GalvazaInfo Info { get; private set; }
    public bool IsStarted => _mainEventLoop != null && _mainEventLoopCts != null;
    public bool IsConnected => _tcpClient?.Client?.Connected == true;

    public GalvazaApiSvc()
    {
      _overriddenCameras   = new ConcurrentDictionary<string, Func<byte[]>>();
      _overriddenCamerasLock = new object();
    }
    
    /// <inheritdoc />
    public Task Start(GalvazaInfo info)
    {
      if (IsStarted)
      {
        Log.Debug("Attempted to Start when already started");
        return Task.CompletedTask;
      }
      if (!info.IsValid)
      {
        Log.Warn($"Unable to Login due to invalid {nameof(GalvazaInfo)}");
        return Task.CompletedTask;
      }

      Info             = info;
      _mainEventLoopCts = new CancellationTokenSource();
      _writeQueue      = new AwaitableConcurrentQueue<byte[]>(_mainEventLoopCts.Token);
      var mainEventLoop = new Task<Task>(MainEventLoop);                                       // IsStarted before the loop runs
      // Unwrap yields a task that completes when the async MainEventLoop itself finishes, not when
      // it merely hands back its inner task; Stop awaits this.
      _mainEventLoop = mainEventLoop.Unwrap();
      mainEventLoop.Start(TaskScheduler.Default);
      return Task.CompletedTask;
    }

    /// <inheritdoc />
    public async Task Stop()
    {
      if (!IsStarted)
      {
        Log.Debug("Attempted to Stop when stopped");
        return;
      }
      
      Info = null;
      // Cancelling closes the current TcpClient and the write queue through their token
      // registrations and ends the cancellable delays, so every loop winds down.
      _mainEventLoopCts.Cancel();
      await _mainEventLoop;
      // The fields are cleared only after the loop has ended, so no loop reads a null queue or
      // token source.
      _writeQueue      = null;
      _mainEventLoopCts = null;
      _mainEventLoop   = null;
    }

    /// <summary>
    /// <see cref="Stop"/> then <see cref="Start"/>
    /// </summary>
    private async Task Restart()
    {
      // Captured before Stop sets Info to null.
      var info = Info;
      await Stop();
      await Start(info);
    }

    /// <inheritdoc />
    public Task AcknowledgeAlarm(string id)
    {
      // A command issued while disconnected is dropped, not kept for later.
      if (!IsConnected)
      {
        Log.Error("Attempted to ack an alarm, but we're not connected to AdvanceGuard");
        return Task.CompletedTask;
      }
      
      try
      {
        var cmd = new AcknowledgeAlarmCommand.AcknowledgeAlarmCommand
        {
          AlarmId      = id,
          MsgId        = GetMsgId(),
          MsgTimeStamp = DateTime.UtcNow,
          Notes        = "Acknowledged via VideoXpert Plugin"
        };

        var buffer = Utils.GetBytes(cmd);
        // Serialized bytes get the 10-byte frame; a 300-byte command becomes 310 bytes on the
        // wire.
        buffer = PrefixHeader(buffer);
        _writeQueue.Enqueue(buffer);
      }
      catch (Exception e)
      {
        Log.Error(e, "Threw while AcknowledgeAlarm");
      }
      return Task.CompletedTask;
    }

    /// <inheritdoc />
    public Task StartOverrideCamera(string deviceId)
    {
      if (!IsStarted)
      {
        Log.Debug("Attempted to StartOverrideCamera when stopped");
        return Task.CompletedTask;
      }

      lock (_overriddenCamerasLock)
      {
        var alreadyOverriding = _overriddenCameras.ContainsKey(deviceId);
        if (alreadyOverriding)
        {
          Log.Info("Attempted to StartOverrideCamera that is already overridden");
          return Task.CompletedTask;
        }

        // Runs on each CameraOverrideLoop tick rather than once, and captures deviceId.
        Func<byte[]> fn = () => {
                              var cmd = new CameraCommand.CameraCommand
                                        {
                                          ExternalCameraId = deviceId,
                                          CommandType      = CameraCommand.CameraCommandTypeList.ManualOverride,
                                          MsgId            = GetMsgId(),
                                          MsgTimeStamp     = DateTime.UtcNow
                                        };
                              var buffer = Utils.GetBytes(cmd);
                              buffer = PrefixHeader(buffer);
                              Log.Trace($"Sending camera command for {deviceId}");
                              return buffer;
                            };
        if (_overriddenCameras.TryAdd(deviceId, fn))
        {
          Log.Debug($"Overriding {deviceId}");          
        }
        else
        {
          Log.Warn("Attempted to TryAdd a camera but failed");
        }
      }

      return Task.CompletedTask;
    }

    /// <inheritdoc />
    public Task StopOverrideCamera(string deviceId)
    {
      if (!IsStarted)
      {
        Log.Debug("Attempted to StopOverrideCamera when stopped");
        return Task.CompletedTask;
      }

      lock (_overriddenCamerasLock)
      {
        var notOverriding = !_overriddenCameras.ContainsKey(deviceId);
        if (notOverriding)
        {
          Log.Info("Attempted to StopOverrideCamera that is not overridden");
          return Task.CompletedTask;
        }

        if (_overriddenCameras.TryRemove(deviceId, out _))
        {
          Log.Debug($"Stopped overriding {deviceId}");          
        }
        else
        {
          Log.Warn("Attempted to TryRemove a camera but failed");
        }
      }

      return Task.CompletedTask;
    }

    private async Task MainEventLoop()
    {
      // Start as completed tasks so the awaits in finally succeed even when ConnectAsync throws
      // before any loop starts.
      var readLoop = Task.CompletedTask;
      var writeLoop = Task.CompletedTask;
      var watchdogLoop = Task.CompletedTask;
      var cameraOverrideLoop = Task.CompletedTask;

      while (!_mainEventLoopCts.Token.IsCancellationRequested)
      {
        try
        {
          // ReSharper disable once AccessToDisposedClosure                                        // closure is desired
          using (_tcpClient = new TcpClient())
          {
            // Closing the client on cancellation interrupts a pending ConnectAsync or read; the
            // registration is disposed when this connection ends.
            using (_mainEventLoopCts.Token.Register(_tcpClient.Close))
            {
              await _tcpClient.ConnectAsync(Info.Host, Info.Port);
              
              var networkStream = _tcpClient.GetStream();
              Log.Debug("Successfully connected to the Galvaza server");
              RaiseStatusChanged();
              
              readLoop = ReadEventLoop(networkStream);
              writeLoop = WriteEventLoop(networkStream);
              watchdogLoop = WatchdogLoop();
              cameraOverrideLoop = CameraOverrideLoop();
              
              // Any loop ending, through error, end of stream or cancellation, ends this
              // connection; disposing the client then makes the remaining socket loops exit.
              await Task.WhenAny(readLoop, writeLoop, watchdogLoop, cameraOverrideLoop);
            }
          }
        }
        catch (Exception e)
        {
          Log.Error(e, "Threw while MainEventLoop");
          RaiseStatusChanged();
          // Waits 10 seconds after a failure before finally runs; this delay ignores the token.
          await Task.Delay(TimeSpan.FromSeconds(10));
        }
        finally
        {
          RaiseStatusChanged();
          _tcpClient = null;

          // Restart runs Stop synchronously up to its await, which cancels the token, so this
          // while loop exits; once it has, Stop completes and Start launches a fresh loop.
          if (!_mainEventLoopCts.Token.IsCancellationRequested)
          {
            Restart().RunAsync();
          }
          
          // Each child loop catches its own exceptions, so these awaits only wait; none of the
          // loops outlives its connection.
          await readLoop;
          await writeLoop;
          await watchdogLoop;
          await cameraOverrideLoop;
        }
        Log.Debug("TCP connection disconnected");
      }
      Log.Debug("Exiting MainEventLoop");
    }

    private async Task WatchdogLoop()
    {
      try
      {
        while (!_mainEventLoopCts.Token.IsCancellationRequested)
        {
          // The delay uses the token, so Stop ends the 30-second wait early instead of queueing
          // one more request.
          if (await Task.Delay(TimeSpan.FromSeconds(30), _mainEventLoopCts.Token).RunAsyncTest())
          {
            var cmd = new RequestStatusCommand.RequestStatusCommand
                      {
                        MsgId = GetMsgId(),
                        MsgTimeStamp = DateTime.UtcNow,
                        Type = "1",
                      };
            var buffer = Utils.GetBytes(cmd);
            buffer = PrefixHeader(buffer);
            _writeQueue.Enqueue(buffer);
          }
        }
      }
      catch (Exception e)
      {
        Log.Error(e, "Threw while WatchdogLoop");
      }
      Log.Debug("Exiting WatchdogLoop");
    }
    
    private async Task ReadEventLoop(NetworkStream networkStream)
    {
      try
      {
        // Layout matches PrefixHeader: bytes 0-3 marker, byte 4 version, byte 5 type (1 heartbeat,
        // 0 report), bytes 6-9 body length. Reused for every frame and fully overwritten by each
        // read.
        var header = new byte[10];
        while (!_mainEventLoopCts.Token.IsCancellationRequested)
        {
          await ReadExactAsync(networkStream, header, header.Length);
          
          // A heartbeat has no body. Frames of any other type are ignored and the next 10 bytes
          // are read as a header; bytes 0-4 are never checked.
          if (header[5] == 1)                           // heartbeat
          {
            Log.Trace("Heartbeat");
            Task.Run(() => ReceivedHeartbeatReport?.Invoke(this, EventArgs.Empty)).RunAsync();
          }
          else if (header[5] == 0)                      // report data
          {
            Log.Trace("Report received");

            // the report length is big endian (network byte order) regardless of machine architecture
            if (BitConverter.IsLittleEndian)
            {
              // Swapped in place, for example bytes 00 00 01 00 become 256. This is harmless
              // because the next header read overwrites them.
              Array.Reverse(header, 6, 4);
            }

            var reportLength = BitConverter.ToInt32(header, 6);
            // A zero or negative length throws, ending the read loop and with it the connection,
            // which then restarts.
            if (reportLength > 0)
            {
              byte[] reportBuffer;
              using (var reportStream = new MemoryStream())
              {
                var chunk = new byte[8192];
                
                // simulator sends in chunks so only sometimes ReadAsync(...) will give us the full buffer
                for (var byteTotal = 0; byteTotal != reportLength;)
                {
                  // Math.Min stops the read from running into the next header. For a 20000-byte
                  // report the reads ask for 8192, 8192, then 3616.
                  var byteCount = await networkStream.ReadAsync(chunk, 0, Math.Min(chunk.Length, reportLength - byteTotal));
                  if (byteCount == 0)
                  {
                    throw new EndOfStreamException("Connection closed while reading a report");
                  }
                  reportStream.Write(chunk, 0, byteCount);
                  byteTotal += byteCount;
                }
                reportBuffer = reportStream.ToArray();
              }

              // data is in XML format encoded in UTF-8
              var xmlReport = Encoding.UTF8.GetString(reportBuffer);
              FireReport(xmlReport);
              Log.Trace("Report processed");
            }
            else
            {
              Log.Debug($"Restart TCP - received an invalid report length: {reportLength}");
              throw new Exception($"Restart TCP - received an invalid report length: {reportLength}");
            }
          }
        }
      }
      catch (ObjectDisposedException e)
      {
        Log.Debug(e, "Threw ObjectDisposedException while ReadEventLoop, normal when closing");
      }
      catch (Exception e)
      {
        Log.Error(e, "Threw while ReadEventLoop");
      }
      Log.Debug("Exiting ReadEventLoop");
    }

    /// <summary>
    /// ReadAsync may return fewer bytes than requested, so reads repeat until count bytes arrive; a
    /// return of 0 means the peer closed the connection.
    /// </summary>
    private static async Task ReadExactAsync(NetworkStream networkStream, byte[] buffer, int count)
    {
      for (var offset = 0; offset < count;)
      {
        var byteCount = await networkStream.ReadAsync(buffer, offset, count - offset);
        if (byteCount == 0)
        {
          throw new EndOfStreamException("Connection closed while reading a header");
        }
        offset += byteCount;
      }
    }

    private async Task WriteEventLoop(NetworkStream networkStream)
    {
      try
      {
        while (!_mainEventLoopCts.Token.IsCancellationRequested)
        {
          // Completes while the queue holds items. Draining the queue resets it, so the next pass
          // waits again; a closed queue makes this throw TaskCanceledException.
          await _writeQueue.ItemAvailableTask;
          while (_writeQueue.TryDequeue(out var buffer))
          {
            await networkStream.WriteAsync(buffer, 0, buffer.Length);
          }
        }
      }
      catch (TaskCanceledException e)
      {
        Log.Debug(e, "Threw TaskCanceledException while WriteEventLoop, normal when closing");
      }
      catch (ObjectDisposedException e)
      {
        Log.Debug(e, "Threw ObjectDisposedException while WriteEventLoop, normal when closing");
      }
      catch (Exception e)
      {
        Log.Error(e, "Threw while WriteEventLoop");
      }
      Log.Debug("Exiting WriteEventLoop");
    }

    private async Task CameraOverrideLoop()
    {
      try
      {
        while (!_mainEventLoopCts.Token.IsCancellationRequested)
        {
          if (await Task.Delay(OverrideCameraDelay, _mainEventLoopCts.Token).RunAsyncTest())
          {
            // Enumerating a ConcurrentDictionary does not throw on concurrent adds or removes, but
            // changes made during a pass may or may not be seen.
            foreach (var fn in _overriddenCameras.Values)
            {
              var buffer = fn();
              _writeQueue.Enqueue(buffer);
            }
          }
        }
      }
      catch (Exception e)
      {
        Log.Error(e, "Threw while CameraOverrideLoop");
      }
      Log.Debug("Exiting CameraOverrideLoop");
    }

    private void RaiseStatusChanged()
    {
      RaisePropertyChanged(nameof(IsStarted));
      RaisePropertyChanged(nameof(IsConnected));
      var isConnected = IsConnected;
      // The value is read before Task.Run so handlers get the state at raise time; they run on a
      // pool thread.
      Task.Run(() => ConnectionChanged?.Invoke(this, isConnected));
    }

    /// <summary>
    /// Atomically get the next message id
    /// </summary>
    private string GetMsgId() => Interlocked.Increment(ref _msgId).ToString();

    /// <summary>
    /// Add the 10 byte header for our msg protocol
    /// </summary>
    private byte[] PrefixHeader(byte[] cmdBuffer)
    {
      var headerBuffer = new byte[10];
      headerBuffer[0] = 0x41;     // A
      headerBuffer[1] = 0x41;     // A
      headerBuffer[2] = 0x35;     // 5
      headerBuffer[3] = 0x35;     // 5
      headerBuffer[4] = 0x01;     // Version (always 1)
      // Outgoing frames are always marked as reports, never heartbeats.
      headerBuffer[5] = 0x00;     // Report vs heartbeat
      
      // convert from hardware to network byte order
      var cmdBufferLength = BitConverter.GetBytes(cmdBuffer.Length);
      // For a 300-byte body, GetBytes gives 2C 01 00 00 on little-endian; reversed, that becomes
      // 00 00 01 2C in bytes 6-9.
      if(BitConverter.IsLittleEndian)
      {
        Array.Reverse(cmdBufferLength, 0, cmdBufferLength.Length);
      }
      
      Array.Copy(cmdBufferLength, 0, headerBuffer, 6, cmdBufferLength.Length);
      
      return headerBuffer.Concat(cmdBuffer).ToArray();
    }

    private void FireReport(string xmlReport)
    {
      if (!xmlReport.IsValid())
      {
        Log.Info("Unable to FireReport for invalid xml");
        return;
      }

      // Malformed XML throws here, and the exception propagates into ReadEventLoop, ending the
      // connection.
      var xmlElements = System.Xml.Linq.XDocument.Parse(xmlReport);
      if (xmlElements != null)
      {
        switch (xmlElements.Root.Name.LocalName)
        {
          // Command and status reports, including replies to the watchdog's requests, are
          // recognised and then discarded.
          case "CommandReport":
            break;
          case "StatusReport":
            break;
          case "AlarmReport":
            var alarmReport = Utils.DeserializeXml<AlarmReport.AlarmReport>(xmlReport);
            // Handlers run on a pool thread so a slow subscriber does not stall the read loop.
            Task.Run(() => ReceivedAlarmReport?.Invoke(this, new NavAlarmReport(alarmReport)));
            break;
          case "CameraReport":
            var cameraReport = Utils.DeserializeXml<CameraReport.CameraReport>(xmlReport);
            Task.Run(() => ReceivedCameraReport?.Invoke(this, new NavCameraReport(cameraReport)));
            break;
          default:
            Log.Warn($"Attempted to FireReport for a report we currently do not support - {xmlElements.Root.Name.LocalName}");
            break;
        }
      }
      else
      {
        Log.Info($"Unable to parse the xmlReport: {xmlReport}");
      }
    }
  }
}
