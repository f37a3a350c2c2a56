/*
 * Drives a CNC controller over HTTP and tracks its X, Y and Z position. Callers take the shared
 * instance, call StartCommunication, then queue G-code text through EnqueueCommand or the movement
 * helpers. A background sender loop takes commands off a BlockingCollection in order and sends
 * each one as a GET request. A separate reader loop polls the reply endpoint every 100 ms and
 * parses axis values into CurrentX, CurrentY and CurrentZ, each of which raises PositionUpdated.
 * StopCommunication cancels both loops through the shared CancellationTokenSource and closes the
 * queue.
 */
using AppearanceElementsApp.Models;
using CommunityToolkit.Mvvm.ComponentModel;
using Jalsavo.SeltaVex.Logger;
using System;
using System.Collections.Concurrent;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace AppearanceElementsApp.Business.Services;

public partial class CNCService : ObservableObject
{
    private static CNCService _instance;

    private readonly HttpClient _httpClient = new();

    /// <summary>
    /// Replaced on every StartCommunication, so commands queued before the first start are dropped
    /// with the old collection.
    /// </summary>
    private BlockingCollection<string> _commandQueue = new();

    public bool IsConnected;

    private readonly string _duet2IP = "http://192.168.251.2";

    private float _currentX;

    private float _currentY;

    private float _currentZ;

    private CancellationTokenSource _commCts;

    private Task _sendTask;

    private Task _readTask;

    private static readonly object _lock = new();

    public static CNCService Instance
    {
        get
        {
            lock (_lock)
            {
                // The instance is created lazily on first access, and the lock makes concurrent
                // first calls share one instance.
                return _instance ??= new CNCService();
            }
        }
    }

    public event EventHandler PositionUpdated;

    public float CurrentX
    {
        get
        {
            return _currentX;
        }
        set
        {
            // The event fires on every set, even when the value is unchanged, and it runs on the
            // reader loop's thread-pool thread.
            _currentX = value;
            PositionUpdated?.Invoke(this, EventArgs.Empty);
        }
    }

    public float CurrentY
    {
        get
        {
            return _currentY;
        }
        set
        {
            _currentY = value;
            PositionUpdated?.Invoke(this, EventArgs.Empty);
        }
    }

    public float CurrentZ
    {
        get
        {
            return _currentZ;
        }
        set
        {
            _currentZ = value;
            PositionUpdated?.Invoke(this, EventArgs.Empty);
        }
    }

    [ObservableProperty]
    private ObservableCollection<JobProfiles2D> _profiles = [];


    [ObservableProperty]
    private JobProfiles2D _selectedProfile;

    [ObservableProperty]
    private BedTypes2D _selectedBed;

    [ObservableProperty]
    private int? _offsetX;

    [ObservableProperty]
    private int? _offsetY;

    public void StartCommunication()
    {
        try
        {
            // Cancelling the previous token ends any running loops before the queue and token are
            // replaced; the new loops read the new queue field.
            _commCts?.Cancel();
            _commandQueue = new BlockingCollection<string>();

            _commCts = new CancellationTokenSource();
            var token = _commCts.Token;

            _sendTask = Task.Run(() => CommandSenderLoop(token), token);

            _readTask = Task.Run(() => ResponseReaderLoop(token), token);

            EnqueueCommand("M503");
        }
        finally
        {
            // Because this is in finally, the flag becomes true even if starting the loops throws.
            IsConnected = true;
        }
    }

    public void StopCommunication()
    {
        try
        {
            _commCts?.Cancel();
            // After this, EnqueueCommand ignores new commands until StartCommunication creates a
            // fresh queue.
            _commandQueue.CompleteAdding();
        }
        finally
        {
            _commCts = null;
            // The tasks are dropped without awaiting them, so the loops may still be winding down
            // when this returns.
            _sendTask = null;
            _readTask = null;
            IsConnected = false;
        }
    }

    private async Task CommandSenderLoop(CancellationToken token)
    {
        // This blocks until a command arrives. It throws OperationCanceledException on cancel and
        // ends normally once adding is completed and the queue is empty.
        foreach (var command in _commandQueue.GetConsumingEnumerable(token))
        {
            if (token.IsCancellationRequested)
            {
                break;
            }

            // The bool result is ignored, so a failed command is only logged and the next command
            // is still sent.
            await SendGCodeAsync(command);
        }
    }

    private async Task ResponseReaderLoop(CancellationToken token)
    {
        while (!token.IsCancellationRequested)
        {
            try
            {
                var getUrl = _duet2IP + "/rr_reply";
                var response = await _httpClient.GetAsync(getUrl, token);

                if (response.IsSuccessStatusCode)
                {
                    var replyString = await response.Content.ReadAsStringAsync(token);
                    if (!string.IsNullOrWhiteSpace(replyString))
                    {
                        if (!IsConnected)
                        {
                            IsConnected = true;
                        }

                        ParseAndUpdatePosition(replyString);
                    }
                }
            }
            catch (OperationCanceledException ex)
            {
                RLog.Info(ex, "CNC position polling cancelled.");
                // Cancellation inside the request ends the loop here, while other errors are
                // logged and polling continues.
                break;
            }
            catch (Exception ex)
            {
                RLog.Error(ex, "CNC position polling failed.");
            }

            // A cancel during this delay throws outside the try, ending the loop with a cancelled
            // task instead of through the catch.
            await Task.Delay(100, token);
        }
    }

    private void ParseAndUpdatePosition(string replyString)
    {
        // Example: a line "X:10.50 Y:3.00 Z:0.00" sets all three axes and raises PositionUpdated
        // three times. A later line overwrites earlier values, and a non-numeric value throws
        // FormatException to the reader loop, keeping the axes already set.
        var lines = replyString.Split(['\r', '\n'], StringSplitOptions.RemoveEmptyEntries);

        foreach (var line in lines)
        {
            var tokens = line.Split(' ');

            foreach (var token in tokens)
            {
                if (token.StartsWith("X:"))
                {
                    CurrentX = float.Parse(token.Substring(2), CultureInfo.InvariantCulture);
                }

                if (token.StartsWith("Y:"))
                {
                    CurrentY = float.Parse(token.Substring(2), CultureInfo.InvariantCulture);
                }

                if (token.StartsWith("Z:"))
                {
                    CurrentZ = float.Parse(token.Substring(2), CultureInfo.InvariantCulture);
                }
            }
        }
    }

    public void EnqueueCommand(string command)
    {
        // Commands are silently ignored once StopCommunication has completed the queue.
        if (!_commandQueue.IsAddingCompleted)
        {
            _commandQueue.Add(command);
        }
    }

    private async Task<bool> IsDeviceReachableAsync()
    {
        try
        {
            var getUrl = _duet2IP + "/rr_reply";
            // This request passes no cancellation token, so it waits for the HttpClient timeout.
            var response = await _httpClient.GetAsync(getUrl);
            return response.IsSuccessStatusCode;
        }
        catch (Exception ex)
        {
            RLog.Warning(ex, "CNC controller status request failed.");
            return false;
        }
    }

    private async Task<bool> SendGCodeAsync(string command)
    {
        try
        {
            using var client = new HttpClient();
            // The command is URL-escaped, so "G1 Z5.00 F600" is sent as "G1%20Z5.00%20F600".
            var postUrl = _duet2IP + "/rr_gcode?gcode=" + Uri.EscapeDataString(command);
            var request = new HttpRequestMessage(HttpMethod.Get, postUrl);
            // The request is sent synchronously, so the sender loop's thread waits for each reply
            // before taking the next command.
            var response = client.Send(request);
            // A non-success status throws HttpRequestException, which is logged as a warning and
            // returns false.
            response.EnsureSuccessStatusCode();
            return true; // Success
        }
        catch (HttpRequestException ex)
        {
            RLog.Warning(ex, "CNC connection failed.");
            return false;
        }
        catch (Exception ex)
        {
            RLog.Error(ex, "CNC connection failed unexpectedly.");
            return false; // Failure
        }
    }

    public void HomePosition()
    {
        EnqueueCommand("G28");
        // M400 waits for the homing move to finish, so M114 reports the homed position.
        EnqueueCommand("M400");
        EnqueueCommand("M114");
    }

    public void JogToPosition(float x, float y, float z, float speed = 3000f)
    {
        EnqueueCommand("G90");
        // This switches to absolute mode and moves Z first at a fixed feed of 600, then X and Y.
        // Example: x=12.5, y=40, z=5 gives "G1 Z5.00 F600" and "G1 X12.50 Y40.00 F3000.00".
        EnqueueCommand(FormattableString.Invariant($"G1 Z{z:F2} F600"));
        EnqueueCommand(FormattableString.Invariant($"G1 X{x:F2} Y{y:F2} F{speed:F2}"));
        EnqueueCommand("M114"); // Get position
    }

    public void MoveToPosition(float x, float y, float z, float speed = 3000f)
    {
        EnqueueCommand("G90");
        EnqueueCommand(FormattableString.Invariant($"G1 Z{z:F2} F600"));
        EnqueueCommand(FormattableString.Invariant($"G1 X{x:F2} Y{y:F2} F{speed:F2}"));
        // Unlike JogToPosition, M400 waits for the motion to end, so the position request reflects
        // the finished move.
        EnqueueCommand("M400");
        EnqueueCommand("M114"); // Get position
    }

    public void SetNewHome(float x, float y)
    {
        // G10 L20 P1 sets the first work coordinate system so that the current position reads as
        // the given X and Y with Z zero. For example, x=1, y=2 sends "G10 L20 P1 X1.00Y2.00Z0".
        EnqueueCommand(FormattableString.Invariant($"G10 L20 P1 X{x:F2}Y{y:F2}Z0"));
        EnqueueCommand("M114");
    }
}
