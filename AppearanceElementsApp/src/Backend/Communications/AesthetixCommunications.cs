/*
 * Talks to an instrument kernel over two TCP sockets: a main socket carrying framed command
 * packets, which are decoded byte by byte through the native Comunications_Wrapper, and an image
 * socket carrying binary image frames behind text headers. Start_Communications connects both
 * sockets and starts one receive thread for each socket that connected. Stop_Communications sets
 * the shared CommsStatus fields that those loops poll and waits for them to report Stopped. Main
 * packets go to Kiss_Communications_Command_Tree, which updates Device and LastAesthetixResult.
 * Image frames go to Image_Communications_Command_Tree, which fills result image slots or redraws
 * the live-view bitmaps. Send_Data frames outgoing commands on the main socket.
 */
namespace AppearanceElementsApp.Backend.Communications;

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using AppearanceElementsApp.Business.Factories;
using static AppearanceElementsApp.Backend.Data_Management.Graphing;
using AppearanceElementsApp.Models;
using AppearanceElementsApp.Models.Aesthetix;
using AppearanceElementsApp.Models.Enums;
using AppearanceElementsApp.Models.Toasts;
using AppearanceElementsApp.UI.Resources.Styling;
using AppearanceElementsApp.Backend.Image_Manipulation;
using Jalsavo.SeltaVex.Helpers;
using Jalsavo.SeltaVex.Logger;
using Jalsavo.SeltaVex.Services.Dialog;
using Jalsavo.SeltaVex.Services.Ioc;
using Newtonsoft.Json;
using RIL_Comms_Wrapper;
using Newtonsoft.Json.Bson;
using AppearanceElementsApp.Business.Services.App;
using System.Drawing;
using CommunityToolkit.Mvvm.ComponentModel;
using System.Windows.Media.Imaging;
using System.Drawing.Imaging;
using Point = System.Drawing.Point;

public partial class AesthetixCommunications(AesthetixDevice? device) : ObservableObject
{
    /// <summary>
    /// Resolved once from the IoC container when the instance is built. Every error and
    /// missing-image message box in this class goes through it, including calls made from the
    /// background receive threads.
    /// </summary>
    private readonly IDialogService _dialogService = Ioc.Resolve<IDialogService>();

    /// <summary>
    /// These values also act as the stop signal. Each receive loop sets Running on entry, loops
    /// only while it stays Running, and writes Stopped on exit. Stop_Communications sets Stopping
    /// and then spins until it sees Stopped. The first field belongs to Wait_For_Main_Data and the
    /// second to Wait_For_Image_Data.
    /// </summary>
    public CommsStatus MainCommsThreadActive = CommsStatus.Stopped;
    public CommsStatus ImageCommsThreadActive = CommsStatus.Stopped;
    /// <summary>
    /// Created fresh on each Start_Communications call. Send_Data writes to it only while it has a
    /// local endpoint, so commands issued before a start, or after a failed connect, are dropped
    /// without any error.
    /// </summary>
    private Socket? _kernelMainSocket;
    public const string KernelAddress = "127.0.0.1";
    public const int DefaultKernelMainPort = 45681;
    public const int DefaultKernelImagePort = 45680;
    /// <summary>
    /// Read at every Start_Communications call together with Device.IPAddress, so a changed port
    /// takes effect on the next start. It starts from DefaultKernelMainPort.
    /// </summary>
    public int KernelMainPort = DefaultKernelMainPort;
    /// <summary>
    /// Image-stream counterpart of _kernelMainSocket and also replaced on every start. Nothing is
    /// sent on it here; it is only received from and shut down.
    /// </summary>
    private Socket? _kernelImageSocket;
    /// <summary>
    /// Read at each start like KernelMainPort and initialised from DefaultKernelImagePort.
    /// </summary>
    public int KernelImagePort = DefaultKernelImagePort;

    /// <summary>
    /// The class assumes a device is present: reads go through the null-forgiving operator. In
    /// Start_Communications a null device ends in the outer catch and yields false.
    /// </summary>
    private AesthetixDevice? Device { get; } = device;

    /// <summary>
    /// The generated LastAesthetixResult property raises change notifications when the object is
    /// replaced. A new object is installed at each MEASUREMENT_RESPONSE/START. The FINISHED handler
    /// populates it from BSON and waits on its image properties. The image thread writes decoded
    /// bitmaps into whichever instance is current when a frame arrives.
    /// </summary>
    [ObservableProperty]
    private AesthetixCompositeResult _lastAesthetixResult = new();

    /// <summary>
    /// Cleared whenever a FINISHED measurement response is processed; this class only ever clears
    /// it.
    /// </summary>
    public bool IsRecalculation = false;
    /// <summary>
    /// Set to true at the end of each successfully parsed FINISHED response, through the generated
    /// MeasurementReceived property. The generated setter compares values, so a second true raises
    /// no notification unless the flag was reset to false in between. This class never sets it back
    /// to false.
    /// </summary>
    [ObservableProperty]
    private bool _measurementReceived;

    /// <summary>
    /// Hold the exceptions raised by EndConnect for each socket during Start_Communications. Both
    /// are cleared at the start of every attempt, so an earlier failure cannot make a later
    /// successful start return false.
    /// </summary>
    private Exception? _kernelMainSocketErrorStatus;
    private Exception? _kernelImageSocketErrorStatus;

    /// <summary>
    /// Separate locks let a spec frame and an aspec frame be processed at the same time, while
    /// frames from the same camera are handled one at a time. Each lock is held across the
    /// synchronous Dispatcher.Invoke that draws the frame.
    /// </summary>
    private readonly object _specLiveViewUpdateLock = new();
    private readonly object _aspecLiveViewUpdateLock = new();

    /// <summary>
    /// Wraps a receive buffer of fixed length and is passed to BeginReceive both as the target
    /// buffer and as the state object. The main loop sizes it to the bytes already queued. The
    /// image loop uses a one-byte instance for header parsing and one sized to the announced
    /// payload.
    /// </summary>
    internal class StateObject
    {
        internal readonly byte[] SBuffer;

        internal StateObject(int bufferLength)
        {
            SBuffer = new byte[bufferLength];
        }
    }

    /// <summary>
    /// Connects both sockets at the same time and starts a receive thread for each socket that
    /// connected, then reports success only when neither connect raised. It runs synchronously and
    /// returns an already completed Task. A null IPAddress returns false before any socket is
    /// created; any other exception is logged and also yields false. A partial success still leaves
    /// the connected socket's thread running even though false is returned.
    /// </summary>
    public Task<bool> Start_Communications()
    {
        try
        {
            if (Device!.IPAddress == null)
            {
                return Task.FromResult(false);
            }

            RLog.Info($"Starting Aesthetix kernel communication. IP: {Device.IPAddress}, main port: {KernelMainPort}, image port: {KernelImagePort}...");

            _kernelMainSocketErrorStatus = null;
            _kernelImageSocketErrorStatus = null;

            // Connect to main socket
            var kernelMainHost = new IPEndPoint(IPAddress.Parse(Device.IPAddress), KernelMainPort);
            // Both endpoints use the device address and differ only in port.
            var kernelImageHost = new IPEndPoint(IPAddress.Parse(Device.IPAddress), KernelImagePort);
            _kernelMainSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            _kernelImageSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            // Both connects are started before either wait so the two handshakes overlap. Each
            // handle is then waited on in turn for up to 1000 ms.
            var mainAsyncResult = _kernelMainSocket.BeginConnect(kernelMainHost, null, null);
            var imageAsyncResult = _kernelImageSocket.BeginConnect(kernelImageHost, null, null);
            mainAsyncResult.AsyncWaitHandle.WaitOne(1000, true);
            imageAsyncResult.AsyncWaitHandle.WaitOne(1000, true);
            try
            {
                // EndConnect surfaces the outcome of the connect. An exception is stored rather
                // than thrown, so the image socket is still tried and both failures can be logged
                // together.
                _kernelMainSocket.EndConnect(mainAsyncResult);
            }
            catch (Exception ex)
            {
                _kernelMainSocketErrorStatus = ex;
            }

            // A receive thread is started only for a connected socket. The lambda captures this
            // socket object, so a later start that replaces the field does not redirect the loop
            // that is already running.
            if (_kernelMainSocket.Connected)
            {
                AsyncHelper.RunInThread(() => Wait_For_Main_Data(_kernelMainSocket));
            }

            // Connect to image socket
            try
            {
                _kernelImageSocket.EndConnect(imageAsyncResult);
            }
            catch (Exception ex)
            {
                _kernelImageSocketErrorStatus = ex;
            }

            if (_kernelImageSocket.Connected)
            {
                // Same pattern for the image stream, whose bytes are handled by the header parser
                // in Wait_For_Image_Data.
                AsyncHelper.RunInThread(() => Wait_For_Image_Data(_kernelImageSocket));
            }

            // Any recorded connect error makes the whole start fail, even if the other socket
            // connected. Each failure is logged with its own exception.
            if (_kernelMainSocketErrorStatus != null || _kernelImageSocketErrorStatus != null)
            {
                if (_kernelMainSocketErrorStatus != null)
                {
                    RLog.Error(_kernelMainSocketErrorStatus, "Aesthetix KernelMainSocket communication start failed.");
                }
                if (_kernelImageSocketErrorStatus != null)
                {
                    RLog.Error(_kernelImageSocketErrorStatus, "Aesthetix KernelImageSocket communication start failed.");
                }
                return Task.FromResult(false);
            }

            RLog.Info("Aesthetix kernel communication started successfully");
            return Task.FromResult(true);
        }
        catch (Exception ex)
        {
            // Anything thrown outside the per-socket catches lands here and is reported as false,
            // such as IPAddress.Parse rejecting the device address or an error creating a socket.
            RLog.Error(ex, "Aesthetix kernel communication massively failed.");
            return Task.FromResult(false);
        }
    }

    /// <summary>
    /// Runs on a worker thread and completes once both receive loops report Stopped, or after up to
    /// 10 s of waiting per loop. With shutdown set, a SYSTEM_REQUEST/STOP command with an empty
    /// payload is sent first. It has to come before the socket shutdown, because Send_Data needs
    /// the main socket still in place.
    /// </summary>
    public async Task Stop_Communications(bool shutdown)
    {
        await AsyncHelper.RunInThread(() =>
        {
            RLog.Info($"Stopping Aesthetix kernel communication. Shutdown: {shutdown}, IP: {Device!.IPAddress}, main port: {KernelMainPort}, image port: {KernelImagePort}...");

            // Shutdown the microkernel
            if (shutdown)
            {
                Send_Data(COMMAND.SYSTEM_REQUEST, SUBTYPE.STOP, "");
            }

            // Only a connected socket has its status set to Stopping and is shut down. Setting
            // Stopping first means the loop's while condition fails the next time it is checked.
            if (_kernelMainSocket is { Connected: true })
            {
                MainCommsThreadActive = CommsStatus.Stopping;
                // Shutdown(Both) ends sending and receiving on the connection, and
                // Disconnect(false) closes it without allowing the socket to be reused.
                _kernelMainSocket.Shutdown(SocketShutdown.Both);
                _kernelMainSocket.Disconnect(false);
            }

            if (_kernelImageSocket is { Connected: true })
            {
                ImageCommsThreadActive = CommsStatus.Stopping;
                _kernelImageSocket.Shutdown(SocketShutdown.Both);
                _kernelImageSocket.Disconnect(false);
            }

            // SpinUntil gives up after 10000 ms per loop without raising, so the method returns
            // and logs the stop either way. A loop that never started is still at its initial
            // Stopped and passes at once.
            SpinWait.SpinUntil(() => MainCommsThreadActive == CommsStatus.Stopped, 10000);
            SpinWait.SpinUntil(() => ImageCommsThreadActive == CommsStatus.Stopped, 10000);

            RLog.Info("Aesthetix kernel communication stopped.");
        });
    }

    private static int IpStringToIntConverter(string ipAddress)
    {
        var ipStrings = ipAddress.Split('.');
        var ipValue = new byte[ipStrings.Length];
        var count = 0;
        foreach (var value in ipStrings)
        {
            ipValue[count] = byte.Parse(value);
            count++;
        }

        return BitConverter.ToInt32(ipValue, 0);
    }

    /// <summary>
    /// Receive loop for the main socket, run on its own thread by Start_Communications. Each pass
    /// reads whatever is queued and feeds it byte by byte to the native decoder. When the decoder
    /// reports a complete message, the loop parses it into an ROI_Packet and strips the header and
    /// trailer bytes. It then hands the packet and payload to Kiss_Communications_Command_Tree on
    /// another thread. Any exception ends the loop, and the status is then set to Stopped.
    /// </summary>
    private unsafe Task Wait_For_Main_Data(Socket socket)
    {
        try
        {
            // Guards the later cast of LocalEndPoint to IPEndPoint. The throw lands in the catch
            // below, so the thread logs and exits with status Stopped.
            if (socket.LocalEndPoint == null)
            {
                throw new Exception("Socket cannot be null");
            }
            RLog.Info("Aesthetix Main Communications Thread Starting");
            // Running is set here, inside the thread, so a Stopping written by Stop_Communications
            // before this line would be overwritten and the loop would still start.
            MainCommsThreadActive = CommsStatus.Running;

            // Holds the bytes of a message that spans more than one fill of commandData. It
            // survives across receive passes and is cleared after each dispatched message.
            List<byte> dataList = [];

            while (MainCommsThreadActive == CommsStatus.Running)
            {
                // A socket that is readable but yields 0 bytes on a peek has been closed by the
                // remote end. Stop_Communications is started without awaiting it and sets the
                // status to Stopping, which ends this while loop. Because it is not awaited, this
                // thread can go on to write Stopped, which that call's spin-wait is waiting for.
                if (socket.Poll(0, SelectMode.SelectRead))
                {
                    var buff = new byte[1];

                    // Peek leaves the byte queued, so the normal receive below still gets it.
                    if (socket.Receive(buff, SocketFlags.Peek) == 0)
                    {
                        Stop_Communications(false);
                    }
                }

                // Read data from the client socket
                var stateObject = new StateObject(socket.Available);
                // The buffer was sized to socket.Available, the bytes already queued, which may be
                // zero. In that case EndReceive returns 0 and this pass decodes nothing.
                var asyncResult = socket.BeginReceive(stateObject.SBuffer, 0, stateObject.SBuffer.Length, SocketFlags.None, null, stateObject);

                // WaitOne has no timeout, so this blocks until the receive completes.
                // Short-circuit evaluation means EndReceive is called only after the wait returns
                // true.
                if (asyncResult.AsyncWaitHandle.WaitOne() && socket.EndReceive(asyncResult) != 0)
                {
                    // The local IPv4 address, packed by IpStringToIntConverter, is passed to the
                    // native parser with each complete message. It is computed once per received
                    // chunk.
                    var ipInt = IpStringToIntConverter(((IPEndPoint)socket.LocalEndPoint).Address.ToString());
                    // Scratch buffer the native decoder works on. It is one byte shorter than the
                    // size the wrapper reports, and it is pinned below so its address can be
                    // passed as a byte pointer.
                    var commandData = new byte[Comunications_Wrapper.Get_Kiss_Buffer_Size() - 1];

                    fixed (byte* p_commandData = commandData)
                    {
                        // Each received byte is written to the first byte of commandData and fed
                        // to Decode_Message with length 1. The return value is used three ways. 0
                        // means keep feeding. -1 means all of commandData is moved into dataList
                        // and the same byte is fed again. Any other value is taken as the total
                        // length of a finished message.
                        foreach (var value in stateObject.SBuffer)
                        {
                            *p_commandData = value;
                            // commandData stays pinned for the whole chunk, so the pointer handed
                            // to the decoder stays valid across all calls for this chunk.
                            var kiss = Comunications_Wrapper.Decode_Message(p_commandData, 1);

                            if (kiss == -1)
                            {
                                // All of commandData is appended, so dataList grows by
                                // commandData.Length on every -1. The byte that triggered it is
                                // then fed again so it is not lost.
                                dataList.AddRange(commandData);
                                *p_commandData = value;
                                kiss = Comunications_Wrapper.Decode_Message(p_commandData, 1);
                            }

                            if (kiss != 0)
                            {
                                // Completes the message from commandData. With kiss = 300 and
                                // nothing saved, the first 300 bytes are taken. If a -1 had
                                // already saved, say, 1023 bytes and kiss = 1500, the remaining
                                // 477 are taken, so dataList reaches kiss bytes.
                                dataList.AddRange(commandData.Take(kiss - dataList.Count));
                                // ROI_Packet is used with sizeof and the address-of operator, so
                                // it is an unmanaged struct. Parse_TCP_IP_Commands fills it in
                                // place from the pinned copy of the message.
                                var newPacket = new ROI_Packet();
                                var arry = dataList.ToArray();
                                // The assembled message is copied to an array and pinned only for
                                // the native parse. ipInt and kiss, the message length, are passed
                                // with it.
                                fixed (byte* p_dataList = arry)
                                {
                                    Comunications_Wrapper.Parse_TCP_IP_Commands(p_dataList, ipInt, &newPacket, kiss);
                                }


                                // Only the payload is kept for the handler: the first
                                // sizeof(ROI_Packet) - 4 bytes and the final 4 bytes are removed.
                                // A 300-byte message therefore leaves 300 - sizeof(ROI_Packet)
                                // payload bytes. A message shorter than these two cuts makes
                                // RemoveRange throw, which ends the loop through the catch.
                                dataList.RemoveRange(0, sizeof(ROI_Packet) - 4);
                                dataList.RemoveRange(dataList.Count - 4, 4);

                                // Copies into locals because the closure runs later on another
                                // thread. inputPacket is a struct copy and inputBytes a new array,
                                // so the Clear that follows and later packets cannot change what
                                // the handler sees. Packets are handled concurrently and need not
                                // finish in arrival order.
                                var inputPacket = newPacket;
                                var inputBytes = dataList.ToArray();
                                AsyncHelper.RunInThread(() => Kiss_Communications_Command_Tree(inputPacket, inputBytes));
                                // Clearing here readies dataList for the next message, which can
                                // begin later in the same chunk.
                                dataList.Clear();
                            }
                        }
                    }
                }
            }
        }
        catch (Exception e)
        {
            // Any failure ends the loop here and is logged. Nothing in this class restarts it, so
            // receiving again needs a new Start_Communications.
            RLog.Error(e, "Aesthetix kernel communication error.");
        }

        // Reached after a normal stop or an exception; Stop_Communications spin-waits for this
        // value.
        MainCommsThreadActive = CommsStatus.Stopped;
        RLog.Info("Aesthetix main communication thread stopped.");

        return Task.CompletedTask;
    }

    /// <summary>
    /// Dispatches a decoded main-socket packet by command and then by subtype, deserialising
    /// payloads from BSON. It runs on its own worker thread per packet, so two handlers can touch
    /// Device or LastAesthetixResult at the same time. Exceptions inside the switch are caught,
    /// logged and shown as a measurement error. The returned Task is always already completed.
    /// </summary>
    private Task Kiss_Communications_Command_Tree(ROI_Packet inputPacket, byte[] inputData)
    {
        try
        {
            switch (inputPacket.command)
            {
                case COMMAND.SETTINGS_RESPONSE:
                {
                    switch (inputPacket.subtype)
                    {
                        case SUBTYPE.FULL_STATUS:
                        {
                            // The payload is a BSON document whose properties are copied onto the
                            // existing Device by Populate. Properties absent from the document
                            // keep their current values.
                            using (var ms = new MemoryStream(inputData))
                            {
                                using (var reader = new BsonDataReader(ms))
                                {
                                    var serializer = new JsonSerializer();
                                    serializer.Populate(reader, Device!);

                                    // Camera status is recomputed only while the hardware reports
                                    // Connected. A serial number containing "AID" needs only the
                                    // spec camera open. Any other serial, or a null one, needs
                                    // both the spec and aspec cameras open; otherwise the status
                                    // becomes Disconnected.
                                    if (Device!.HardwareStatus == StatusMessage.Connected)
                                    {
                                        Device.CameraStatus = Device.SerialNumber != null && Device.SerialNumber.Contains("AID")
                                            ? Device.IsSpecCamOpen ? StatusMessage.Connected : StatusMessage.Disconnected
                                            : Device.IsSpecCamOpen && Device.IsAspecCamOpen ? StatusMessage.Connected : StatusMessage.Disconnected;
                                    }

                                    // Each factory flag maps to Connected when set and Error when
                                    // clear. Without flags, the three calibration statuses keep
                                    // their previous values.
                                    if (Device.FactorySetupFlags != null)
                                    {
                                        Device.ColorCalibrationStatus = Device.FactorySetupFlags.IsColorCalibrated ? StatusMessage.Connected : StatusMessage.Error;
                                        Device.GlossCalibrationStatus = Device.FactorySetupFlags.IsGlossCalibrated ? StatusMessage.Connected : StatusMessage.Error;
                                        Device.ImageCalibrationStatus = Device.FactorySetupFlags.IsImageCorrected ? StatusMessage.Connected : StatusMessage.Error;
                                    }
                                }
                            }
                            // The summary is logged after the status recompute, whatever the
                            // hardware status was.
                            RLog.Info($"Aesthetix device data, Name: {Device!.Name}, SN: {Device.SerialNumber}, Kernel: {Device.KernelVersion}, Firmware: {Device.FirmwareVersion}, Status: {Device.Status}");
                            // Set on every FULL_STATUS, even when the hardware is not Connected.
                            Device.Initialised = true;
                            break;
                        }

                        case SUBTYPE.TIME:
                        {
                            using (var ms = new MemoryStream(inputData))
                            {
                                using (var reader = new BsonDataReader(ms))
                                {
                                    var serializer = new JsonSerializer();
                                    // The payload is a flat BSON map of integers. A null result
                                    // breaks out of the subtype switch without changing anything.
                                    var inputDict = serializer.Deserialize<Dictionary<string, int>>(reader);
                                    if (inputDict == null)
                                    {
                                        break;
                                    }
                                    // Integration times are taken only while auto exposure is
                                    // running, and taking them ends it. A missing key falls back
                                    // to 1000. Outside auto exposure a TIME response has no
                                    // effect.
                                    if (Device!.IsAutoExposureRunning)
                                    {
                                        Device.IsAutoExposureRunning = false;
                                        Device.SpecIntegrationTime = inputDict.GetValueOrDefault("spec_int", 1000);
                                        Device.AspecIntegrationTime = inputDict.GetValueOrDefault("aspec_int", 1000);
                                    }
                                }
                            }
                            break;
                        }
                    }

                    break;
                }
                case COMMAND.MEASUREMENT_RESPONSE:
                {
                    switch (inputPacket.subtype)
                    {
                        // Starting a measurement marks the device busy and retires the previous
                        // result. The old result's recalculation flag is cleared before the field
                        // is replaced, so anything still holding it sees it as not recalculable.
                        // The new result gets the current module's GUID, or null without a module.
                        // Its SourceId is a new GUID with the hyphens removed, 32 hex digits.
                        // Images that arrive after this are stored on the new object.
                        case SUBTYPE.START:
                        {
                            Device!.DeviceBusy = true;
                            LastAesthetixResult.IsRecalculationAvailable = false;
                            LastAesthetixResult = new AesthetixCompositeResult
                            {
                                ModuleId = Device.CurrentModule?.Guid.ToString(),
                                SourceId = Guid.NewGuid().ToString().Replace("-", ""),
                            };
                            break;
                        }
                        case SUBTYPE.FINISHED:
                        {
                            try
                            {
                                using (var ms = new MemoryStream(inputData))
                                {
                                    using (var reader = new BsonDataReader(ms))
                                    {
                                        // Replace makes Populate create new objects and
                                        // collections instead of merging into the ones already on
                                        // the result. Collections present in the payload therefore
                                        // replace, rather than extend, those already on the
                                        // result.
                                        var serializer = new JsonSerializer
                                        {
                                            ObjectCreationHandling = ObjectCreationHandling.Replace
                                        };
                                        // Fills whatever LastAesthetixResult currently is: the one
                                        // created at START, or the initial one when no START was
                                        // processed.
                                        serializer.Populate(reader, LastAesthetixResult);
                                        // Set after population, so Device's serial overrides any
                                        // serial the payload carried.
                                        LastAesthetixResult.InstrumentSn = Device!.SerialNumber;
                                        // Recalculation is offered only for these four module
                                        // names, matched exactly and case-sensitively. For any
                                        // other module the flag is left unchanged.
                                        if (LastAesthetixResult.Module?.Name is "Texture" or "LinearScratch" or "PolishingQuality" or "BoringThickness")
                                        {
                                            LastAesthetixResult.IsRecalculationAvailable = true;
                                        }
                                        // The result is complete only once the image thread has
                                        // filled every image named in ImageNames. The loop rescans
                                        // that list every 10 ms. count grows by 10 per pass, so
                                        // fail is set after 1000 passes, about 10 s of sleeping.
                                        // On that pass the names still missing are collected and
                                        // shown in one message box, and the loop is left.
                                        var count = 0;
                                        var finished = false;
                                        var fail = false;
                                        var missingImages = new List<string>();
                                        // With no ImageNames the wait is skipped entirely.
                                        if (LastAesthetixResult?.ImageNames != null)
                                        {
                                            while (!finished)
                                            {
                                                // fail is set at the top of a pass, so the pass that
                                                // reaches the limit still scans once more and only
                                                // then reports what is missing.
                                                if (count >= 10000)
                                                {
                                                    fail = true;
                                                }
                                                // finished starts each pass as true, and any missing
                                                // slot below sets it back to false.
                                                finished = true;
                                                // Names are compared lower-cased. A name with no
                                                // case below never clears finished, so unknown
                                                // images are not waited for. Each case checks the
                                                // slot that Image_Communications_Command_Tree fills
                                                // for the frame of the same name in angle brackets.
                                                foreach (var imageName in LastAesthetixResult.ImageNames)
                                                {
                                                    switch (imageName.ToLowerInvariant())
                                                    {
                                                        case "bloom_image":
                                                        {
                                                            if (LastAesthetixResult.BloomImage == null)
                                                            {
                                                                finished = false;
                                                                if (fail)
                                                                {
                                                                    missingImages.Add(imageName);
                                                                }
                                                            }
                                                            break;
                                                        }

                                                        case "bloom_overlay_r":
                                                        {
                                                            if (LastAesthetixResult.BloomOverlayRImage == null)
                                                            {
                                                                finished = false;
                                                                if (fail)
                                                                {
                                                                    missingImages.Add(imageName);
                                                                }
                                                            }
                                                            break;
                                                        }

                                                        case "bloom_overlay_g":
                                                        {
                                                            if (LastAesthetixResult.BloomOverlayGImage == null)
                                                            {
                                                                finished = false;
                                                                if (fail)
                                                                {
                                                                    missingImages.Add(imageName);
                                                                }
                                                            }
                                                            break;
                                                        }

                                                        case "bloom_overlay_b":
                                                        {
                                                            if (LastAesthetixResult.BloomOverlayBImage == null)
                                                            {
                                                                finished = false;
                                                                if (fail)
                                                                {
                                                                    missingImages.Add(imageName);
                                                                }
                                                            }
                                                            break;
                                                        }

                                                        case "drill_image":
                                                        {
                                                            if (LastAesthetixResult.DrillImage == null)
                                                            {
                                                                finished = false;
                                                                if (fail)
                                                                {
                                                                    missingImages.Add(imageName);
                                                                }
                                                            }
                                                            break;
                                                        }

                                                        case "drill_overlay_0":
                                                        {
                                                            if (LastAesthetixResult.DrillOverlayImage == null)
                                                            {
                                                                finished = false;
                                                                if (fail)
                                                                {
                                                                    missingImages.Add(imageName);
                                                                }
                                                            }
                                                            break;
                                                        }
                                                        case "scratch_image":
                                                        {
                                                            if (LastAesthetixResult.ScratchImage == null)
                                                            {
                                                                finished = false;
                                                                if (fail)
                                                                {
                                                                    missingImages.Add(imageName);
                                                                }
                                                            }
                                                            break;
                                                        }

                                                        case "scratch_overlay":
                                                        {
                                                            if (LastAesthetixResult.ScratchOverlay == null)
                                                            {
                                                                finished = false;
                                                                if (fail)
                                                                {
                                                                    missingImages.Add(imageName);
                                                                }
                                                            }
                                                            break;
                                                        }
                        
                                                        case "sur_image":
                                                        {
                                                            if (LastAesthetixResult.SurfaceImage == null)
                                                            {
                                                                finished = false;
                                                                if (fail)
                                                                {
                                                                    missingImages.Add(imageName);
                                                                }
                                                            }
                                                            break;
                                                        }
                                                        case "sparkle_albedo":
                                                        {
                                                            if (LastAesthetixResult.SparkleAlbedoImage == null)
                                                            {
                                                                finished = false;
                                                                if (fail)
                                                                {
                                                                    missingImages.Add(imageName);
                                                                }
                                                            }
                                                            break;
                                                        }

                                                        // The indexed checks assume at least seven entries
                                                        // in LedSparkleImages and LedSparkleOverlays and six
                                                        // in LedShadeImages. A shorter list throws, and the
                                                        // catch below reports a measurement error.
                                                        case "sparkle_reduced_0":
                                                        {
                                                            if (LastAesthetixResult.LedSparkleImages[0] == null)
                                                            {
                                                                finished = false;
                                                                if (fail)
                                                                {
                                                                    missingImages.Add(imageName);
                                                                }
                                                            }
                                                            break;
                                                        }

                                                        case "sparkle_reduced_1":
                                                        {
                                                            if (LastAesthetixResult.LedSparkleImages[1] == null)
                                                            {
                                                                finished = false;
                                                                if (fail)
                                                                {
                                                                    missingImages.Add(imageName);
                                                                }
                                                            }
                                                            break;
                                                        }

                                                        case "sparkle_reduced_2":
                                                        {
                                                            if (LastAesthetixResult.LedSparkleImages[2] == null)
                                                            {
                                                                finished = false;
                                                                if (fail)
                                                                {
                                                                    missingImages.Add(imageName);
                                                                }
                                                            }
                                                            break;
                                                        }

                                                        case "sparkle_reduced_3":
                                                        {
                                                            if (LastAesthetixResult.LedSparkleImages[3] == null)
                                                            {
                                                                finished = false;
                                                                if (fail)
                                                                {
                                                                    missingImages.Add(imageName);
                                                                }
                                                            }
                                                            break;
                                                        }

                                                        case "sparkle_reduced_4":
                                                        {
                                                            if (LastAesthetixResult.LedSparkleImages[4] == null)
                                                            {
                                                                finished = false;
                                                                if (fail)
                                                                {
                                                                    missingImages.Add(imageName);
                                                                }
                                                            }
                                                            break;
                                                        }

                                                        case "sparkle_reduced_5":
                                                        {
                                                            if (LastAesthetixResult.LedSparkleImages[5] == null)
                                                            {
                                                                finished = false;
                                                                if (fail)
                                                                {
                                                                    missingImages.Add(imageName);
                                                                }
                                                            }
                                                            break;
                                                        }

                                                        case "sparkle_reduced_6":
                                                        {
                                                            if (LastAesthetixResult.LedSparkleImages[6] == null)
                                                            {
                                                                finished = false;
                                                                if (fail)
                                                                {
                                                                    missingImages.Add(imageName);
                                                                }
                                                            }
                                                            break;
                                                        }

                                                        // Overlay slots are checked separately from the
                                                        // reduced sparkle images; both sets use indices 0 to
                                                        // 6.
                                                        case "sparkle_overlay_0":
                                                        {
                                                            if (LastAesthetixResult.LedSparkleOverlays[0] == null)
                                                            {
                                                                finished = false;
                                                                if (fail)
                                                                {
                                                                    missingImages.Add(imageName);
                                                                }
                                                            }
                                                            break;
                                                        }

                                                        case "sparkle_overlay_1":
                                                        {
                                                            if (LastAesthetixResult.LedSparkleOverlays[1] == null)
                                                            {
                                                                finished = false;
                                                                if (fail)
                                                                {
                                                                    missingImages.Add(imageName);
                                                                }
                                                            }
                                                            break;
                                                        }

                                                        case "sparkle_overlay_2":
                                                        {
                                                            if (LastAesthetixResult.LedSparkleOverlays[2] == null)
                                                            {
                                                                finished = false;
                                                                if (fail)
                                                                {
                                                                    missingImages.Add(imageName);
                                                                }
                                                            }
                                                            break;
                                                        }

                                                        case "sparkle_overlay_3":
                                                        {
                                                            if (LastAesthetixResult.LedSparkleOverlays[3] == null)
                                                            {
                                                                finished = false;
                                                                if (fail)
                                                                {
                                                                    missingImages.Add(imageName);
                                                                }
                                                            }
                                                            break;
                                                        }

                                                        case "sparkle_overlay_4":
                                                        {
                                                            if (LastAesthetixResult.LedSparkleOverlays[4] == null)
                                                            {
                                                                finished = false;
                                                                if (fail)
                                                                {
                                                                    missingImages.Add(imageName);
                                                                }
                                                            }
                                                            break;
                                                        }

                                                        case "sparkle_overlay_5":
                                                        {
                                                            if (LastAesthetixResult.LedSparkleOverlays[5] == null)
                                                            {
                                                                finished = false;
                                                                if (fail)
                                                                {
                                                                    missingImages.Add(imageName);
                                                                }
                                                            }
                                                            break;
                                                        }

                                                        case "sparkle_overlay_6":
                                                        {
                                                            if (LastAesthetixResult.LedSparkleOverlays[6] == null)
                                                            {
                                                                finished = false;
                                                                if (fail)
                                                                {
                                                                    missingImages.Add(imageName);
                                                                }
                                                            }
                                                            break;
                                                        }

                                                        // Shade images use indices 0 to 5, one fewer than
                                                        // the sparkle lists.
                                                        case "shade_image_0":
                                                        {
                                                            if (LastAesthetixResult.LedShadeImages[0] == null)
                                                            {
                                                                finished = false;
                                                                if (fail)
                                                                {
                                                                    missingImages.Add(imageName);
                                                                }
                                                            }
                                                            break;
                                                        }

                                                        case "shade_image_1":
                                                        {
                                                            if (LastAesthetixResult.LedShadeImages[1] == null)
                                                            {
                                                                finished = false;
                                                                if (fail)
                                                                {
                                                                    missingImages.Add(imageName);
                                                                }
                                                            }
                                                            break;
                                                        }

                                                        case "shade_image_2":
                                                        {
                                                            if (LastAesthetixResult.LedShadeImages[2] == null)
                                                            {
                                                                finished = false;
                                                                if (fail)
                                                                {
                                                                    missingImages.Add(imageName);
                                                                }
                                                            }
                                                            break;
                                                        }

                                                        case "shade_image_3":
                                                        {
                                                            if (LastAesthetixResult.LedShadeImages[3] == null)
                                                            {
                                                                finished = false;
                                                                if (fail)
                                                                {
                                                                    missingImages.Add(imageName);
                                                                }
                                                            }
                                                            break;
                                                        }

                                                        case "shade_image_4":
                                                        {
                                                            if (LastAesthetixResult.LedShadeImages[4] == null)
                                                            {
                                                                finished = false;
                                                                if (fail)
                                                                {
                                                                    missingImages.Add(imageName);
                                                                }
                                                            }
                                                            break;
                                                        }

                                                        case "shade_image_5":
                                                        {
                                                            if (LastAesthetixResult.LedShadeImages[5] == null)
                                                            {
                                                                finished = false;
                                                                if (fail)
                                                                {
                                                                    missingImages.Add(imageName);
                                                                }
                                                            }
                                                            break;
                                                        }

                                                        // The shape image is stored as ShapeImageOriginal,
                                                        // which also feeds the texture plot computed after
                                                        // this wait.
                                                        case "shape_image":
                                                        {
                                                            if (LastAesthetixResult.ShapeImageOriginal == null)
                                                            {
                                                                finished = false;
                                                                if (fail)
                                                                {
                                                                    missingImages.Add(imageName);
                                                                }
                                                            }
                                                            break;
                                                        }

                                                        case "cell_overlay":
                                                        {
                                                            if (LastAesthetixResult.CellOverlay == null)
                                                            {
                                                                finished = false;
                                                                if (fail)
                                                                {
                                                                    missingImages.Add(imageName);
                                                                }
                                                            }
                                                            break;
                                                        }

                                                        // HdrImageOriginal is waited for here and later
                                                        // feeds the gloss plot when a gloss value is
                                                        // present.
                                                        case "hdr_image":
                                                        {
                                                            if (LastAesthetixResult.HdrImageOriginal == null)
                                                            {
                                                                finished = false;
                                                                if (fail)
                                                                {
                                                                    missingImages.Add(imageName);
                                                                }
                                                            }
                                                            break;
                                                        }

                                                        case "waviness_image":
                                                        {
                                                            if (LastAesthetixResult.WavinessImage == null)
                                                            {
                                                                finished = false;
                                                                if (fail)
                                                                {
                                                                    missingImages.Add(imageName);
                                                                }
                                                            }
                                                            break;
                                                        }
                                                        case "spot_image":
                                                        {
                                                            if (LastAesthetixResult.SpotImage == null)
                                                            {
                                                                finished = false;
                                                                if (fail)
                                                                {
                                                                    missingImages.Add(imageName);
                                                                }
                                                            }
                                                            break;
                                                        }

                                                        case "cross_cut_image":
                                                        {
                                                            if (LastAesthetixResult.CrossCutImage == null)
                                                            {
                                                                finished = false;
                                                                if (fail)
                                                                {
                                                                    missingImages.Add(imageName);
                                                                }
                                                            }
                                                            break;
                                                        }
                                                        
                                                        // The cross-cut overlays are checked under the same
                                                        // short names the image stream uses for them.
                                                        case "cc_full_overlay":
                                                        {
                                                            if (LastAesthetixResult.CrossCutFullOverlay == null)
                                                            {
                                                                finished = false;
                                                                if (fail)
                                                                {
                                                                    missingImages.Add(imageName);
                                                                }
                                                            }
                                                            break;
                                                        }

                                                        case "cc_found_overlay":
                                                        {
                                                            if (LastAesthetixResult.CrossCutFoundOverlay == null)
                                                            {
                                                                finished = false;
                                                                if (fail)
                                                                {
                                                                    missingImages.Add(imageName);
                                                                }
                                                            }
                                                            break;
                                                        }

                                                    }
                                                }
                        
                                                // On timeout the missing names are joined with a
                                                // comma and CRLF, and the message receives a newline
                                                // plus that list as format arguments. The break
                                                // leaves the while loop, so processing continues
                                                // with whatever images did arrive.
                                                if (fail)
                                                {
                                                    _dialogService.ShowMessageBox(
                                                        "LOC_Error",
                                                        "LOC_Error_Failed_To_Receive_Images",
                                                        new object[] { Environment.NewLine, string.Join(",\r\n", missingImages) });
                                                    break;
                                                }
                                                // count advances by the sleep length in
                                                // milliseconds, so the 10000 limit counts sleep time
                                                // only; the time spent scanning adds to the real
                                                // wait.
                                                Thread.Sleep(10);
                                                count += 10;
                                            }
                                        }
                                    }
                                    
                                    // A shape image, when present, is turned into 3D plot data.
                                    // Its pixels are read as floats, reordered by
                                    // Inverse_Data_Y_Axis using the pixel height, and laid out as
                                    // PixelHeight rows by PixelWidth columns. Min and max come
                                    // from the resulting height data. Both pixel sizes use
                                    // Device.AspecMillimetersPerPixel.
                                    if (LastAesthetixResult.ShapeImageOriginal != null)
                                    {
                                        var surfaceShapeFloatData = SharedImageManipulation.Inverse_Data_Y_Axis(SharedImageManipulation.Get_Pixel_Data_As_Float(LastAesthetixResult.ShapeImageOriginal), LastAesthetixResult.ShapeImageOriginal.PixelHeight);
                                        LastAesthetixResult.Texture3DPlotData = new _3DPlotData(surfaceShapeFloatData)
                                        {
                                            Rows = LastAesthetixResult.ShapeImageOriginal.PixelHeight, Columns = LastAesthetixResult.ShapeImageOriginal.PixelWidth
                                        };
                                        LastAesthetixResult.Texture3DPlotData.MaxValue = LastAesthetixResult.Texture3DPlotData.HeightData.Max();
                                        LastAesthetixResult.Texture3DPlotData.MinValue = LastAesthetixResult.Texture3DPlotData.HeightData.Min();
                                        LastAesthetixResult.Texture3DPlotData.PixelSizeX = Device.AspecMillimetersPerPixel;
                                        LastAesthetixResult.Texture3DPlotData.PixelSizeY = Device.AspecMillimetersPerPixel;
                                    }
                                    
                                    // Gloss plot data needs both the HDR image and a gloss value.
                                    // Each pixel is scaled by GlossValue divided by the largest
                                    // raw pixel, so the brightest pixel equals the gloss value.
                                    // With a maximum of 200 and GlossValue 85, a pixel of 100
                                    // becomes 42.5. The maximum is taken from the raw data before
                                    // Inverse_Data_Y_Axis is applied. Pixel sizes come from
                                    // SpecMillimetersPerPixel.
                                    if (LastAesthetixResult is { HdrImageOriginal: not null, GlossValue: not null })
                                    {
                                        var glossData = SharedImageManipulation.Get_Pixel_Data_As_Float(LastAesthetixResult.HdrImageOriginal);
                                        var pixelDataMax = glossData.Max();
                                        var normalisedGlossData = SharedImageManipulation.Inverse_Data_Y_Axis(glossData, LastAesthetixResult.HdrImageOriginal.PixelHeight).Select(d => d * (float)(LastAesthetixResult.GlossValue / pixelDataMax)).ToArray();
                                        LastAesthetixResult.Gloss3DPlotData = new _3DPlotData(normalisedGlossData)
                                        {
                                            Rows = LastAesthetixResult.HdrImageOriginal.PixelHeight, Columns = LastAesthetixResult.HdrImageOriginal.PixelWidth
                                        };
                                        LastAesthetixResult.Gloss3DPlotData.MaxValue = LastAesthetixResult.Gloss3DPlotData.HeightData.Max();
                                        LastAesthetixResult.Gloss3DPlotData.MinValue = LastAesthetixResult.Gloss3DPlotData.HeightData.Min();
                                        LastAesthetixResult.Gloss3DPlotData.PixelSizeX = Device.SpecMillimetersPerPixel;
                                        LastAesthetixResult.Gloss3DPlotData.PixelSizeY = Device.SpecMillimetersPerPixel;
                                    }

                                    // The recalculation flag is cleared whenever a FINISHED
                                    // response gets this far, whether or not it was a
                                    // recalculation.
                                    if (IsRecalculation)
                                    {
                                        IsRecalculation = false;
                                    }

                                    // Reached only when population and plotting succeeded; a
                                    // failure goes to the catch instead and skips this.
                                    MeasurementReceived = true;
                                }
                            }
                            catch (Exception ex)
                            {
                                // Errors while parsing or plotting are logged and shown with the
                                // exception message. The result object keeps whatever was
                                // populated before the failure.
                                RLog.Error(ex, "Communications Measurement Error");
                                _dialogService.ShowMessageBox("LOC_Error", "LOC_Measurement_Error", ex.Message, MessageIcons.Error);
                            }
                            // Cleared after the try/catch, so the device is released even when the
                            // measurement failed or images timed out.
                            Device!.DeviceBusy = false;
                            break;
                        }
                    }

                    break;
                }

                case COMMAND.CALIBRATION_RESPONSE:
                {
                    // Any calibration response, whatever its subtype, releases the busy flag; no
                    // payload is read.
                    Device!.DeviceBusy = false;
                    break;
                }

                case COMMAND.HARDWARE_RESPONSE:
                {
                    switch (inputPacket.subtype)
                    {
                        case SUBTYPE.PERIOD:
                        {
                            // A PERIOD hardware response is treated as a press of the device's top
                            // button.
                            Device!.DeviceTopButtonPressed();
                            break;
                        }
                        case SUBTYPE.STATUS:
                        {
                            // Merges the payload onto Device like FULL_STATUS does, but without
                            // recomputing camera or calibration statuses or setting Initialised.
                            using (var ms = new MemoryStream(inputData))
                            {
                                using (var reader = new BsonDataReader(ms))
                                {
                                    var serializer = new JsonSerializer();
                                    serializer.Populate(reader, Device!);
                                }
                            }

                            break;
                        }
                        case SUBTYPE.RESET:
                        {
                            // Shows a toast for 3000 ms; the payload is ignored.
                            ToasterService.Instance.AddToast(new ToastTimed(3000, "LOC_User_Information", "LOC_Camera_Reset_Complete"));
                            break;
                        }
                    }

                    break;
                }

                case COMMAND.ERROR_RESPONSE:
                {
                    // The payload is ignored; the dialog receives the packet's command and subtype
                    // as format arguments.
                    _dialogService.ShowErrorMessage(25, "LOC_Error", "LOC_Error_Aesthetix_Error_Response", new object[] { inputPacket.command, inputPacket.subtype }, icon: MessageIcons.Warning);
                    break;
                }
                // MEASUREMENT_REQUEST and any command not listed above have no effect.
                case COMMAND.MEASUREMENT_REQUEST:
                    break;
                default:
                    break;
            }
        }
        catch (Exception ex)
        {
            // Anything escaping a case, such as a malformed BSON payload, is logged and shown as a
            // measurement error, and the worker thread then ends normally.
            RLog.Error(ex, "Communications error in communications command tree.");
            _dialogService.ShowMessageBox("LOC_Error", "LOC_Measurement_Error", ex.Message, MessageIcons.Error);
        }
        return Task.CompletedTask;
    }

    /// <summary>
    /// Matches every character that is not a digit, space or hyphen. Wait_For_Image_Data uses it to
    /// strip the collected length text, so "[1234" becomes "1234".
    /// </summary>
    [GeneratedRegex("[^0-9 -]")]
    private static partial Regex MyRegex();

    /// <summary>
    /// Image-socket loop. It reads one byte at a time and runs a flag state machine over headers of
    /// the form !&lt;name&gt;[length]. It then reads exactly length payload bytes in one go and
    /// dispatches them when the next carriage return arrives. For example,
    /// !&lt;hdr_image&gt;[1234], then 1234 bytes, then \r, calls Image_Communications_Command_Tree
    /// with "&lt;hdr_image&gt;" and the 1234-byte buffer. Payload bytes never pass through the
    /// single-byte parser, so they may contain any marker character.
    /// </summary>
    private Task Wait_For_Image_Data(Socket socket)
    {
        // Parser state: headFlag after '!', lTwoFlag after '<', lOneFlag after '>', additionalR
        // after '[' and additionalL after ']'. lenFlag is set once the payload has been read, and
        // picFlag after the dispatching '\r'. packFlag collects the name including both angle
        // brackets, and lengthFlag the text from '[' up to ']'.
        var headFlag = false;
        var lenFlag = false;
        var picFlag = false;
        var lOneFlag = false;
        var lTwoFlag = false;
        var packFlag = "";
        var lengthFlag = "";
        var additionalR = false;
        var additionalL = false;
        try
        {
            ImageCommsThreadActive = CommsStatus.Running;

            // stateObject is reused for every single-byte read. pictureData starts empty, so a
            // '\r' before any payload dispatches the current name with an empty array. It is
            // replaced by a buffer of the announced length for each frame.
            var stateObject = new StateObject(1);
            var pictureData = new StateObject(0);
            while (ImageCommsThreadActive == CommsStatus.Running)
            {
                // Same closed-connection check as in Wait_For_Main_Data.
                if (socket.Poll(0, SelectMode.SelectRead))
                {
                    var buff = new byte[1];

                    if (socket.Receive(buff, SocketFlags.Peek) == 0)
                    {
                        Stop_Communications(false);
                    }
                }

                // Read data from the client socket
                var asyncResult = socket.BeginReceive(stateObject.SBuffer, 0, stateObject.SBuffer.Length, SocketFlags.None, null, stateObject);

                // Waits without a timeout for exactly one byte, which the switch below reads as a
                // character.
                if (asyncResult.AsyncWaitHandle.WaitOne())
                {
                    socket.EndReceive(asyncResult);

                    switch ((char)stateObject.SBuffer[0])
                    {
                        // '!' starts a new header and resets every flag and both strings. A frame
                        // left incomplete by an error or timeout is therefore abandoned at the
                        // next '!'.
                        case '!':
                            headFlag = true;
                            picFlag = false;
                            lOneFlag = false;
                            lTwoFlag = false;
                            lenFlag = false;
                            additionalR = false;
                            additionalL = false;
                            lengthFlag = "";
                            packFlag = "";
                            break;
                        // '\r' ends a frame: the collected name and the last payload buffer are
                        // dispatched synchronously on this thread, so the next byte is read only
                        // after the handler returns. picFlag also blocks another payload read
                        // until the next '!'.
                        case '\r':
                            picFlag = true;
                            headFlag = false;
                            Image_Communications_Command_Tree(packFlag, pictureData.SBuffer);
                            break;
                        // '<' only sets a flag here. The character itself is appended by the
                        // build-command step below, which is how the opening bracket gets into
                        // packFlag.
                        case '<':
                            lTwoFlag = true;
                            break;
                        // '>' is appended here because lOneFlag, set on the same byte, stops the
                        // build-command step. packFlag then reads like "<hdr_image>".
                        case '>':
                            packFlag += Encoding.UTF8.GetString(stateObject.SBuffer, 0, 1);
                            lOneFlag = true;
                            break;
                        // '[' and ']' bracket the length. ']' is never appended, because
                        // additionalL is already set when the length step checks it.
                        case '[':
                            additionalR = true;
                            break;
                        case ']':
                            additionalL = true;
                            break;
                        default:
                            break;
                    }

                    // Every byte from '<' up to, but not including, '>' is appended to packFlag.
                    if (lTwoFlag && !lOneFlag) // build command
                    {
                        packFlag += Encoding.UTF8.GetString(stateObject.SBuffer, 0, 1);
                    }

                    // Bytes from '[' up to, but not including, ']' go into lengthFlag, with '['
                    // itself included, which is why the regex strip is needed before parsing.
                    if (lTwoFlag && lOneFlag && additionalR && !additionalL) // build length, needed for custom header
                    {
                        lengthFlag += Encoding.UTF8.GetString(stateObject.SBuffer, 0, 1);
                    }

                    // Reached on the ']' byte itself, once the name and the length are complete.
                    // lenFlag and picFlag stop a second payload read for the same header.
                    if (headFlag && lTwoFlag && lOneFlag && additionalR && additionalL && !lenFlag && !picFlag) // do stuff with image bytes
                    {
                        // int.Parse accepts the surrounding whitespace and a leading minus that
                        // the regex keeps, so "[ 12 " gives 12. Empty or malformed text throws,
                        // and a negative length throws when the buffer is allocated. Both go to
                        // the catch, which resets the parser.
                        var lengthFlagString = MyRegex().Replace(lengthFlag, "");
                        try
                        {
                            var length = int.Parse(lengthFlagString);
                            var count = 0;
                            // A fresh buffer for each frame, so the array handed to the previous
                            // frame's handler, which may still be in use on another thread, is
                            // never overwritten.
                            pictureData = new StateObject(length);
                            // Fills the new buffer until length bytes have arrived. If a chunk
                            // takes longer than 3000 ms, the read is abandoned, but lenFlag is
                            // still set. The buffer then keeps zero bytes after count, and that
                            // partly filled buffer is what the next '\r' dispatches.
                            while (count < length)
                            {
                                // Each receive writes at offset count and asks for length - count
                                // bytes. For a 1234-byte frame arriving as 1000 and then 234
                                // bytes, the second call starts at offset 1000 and asks for 234.
                                var read = socket.BeginReceive(pictureData.SBuffer, count, length - count, SocketFlags.None, null, pictureData);
                                if (!read.AsyncWaitHandle.WaitOne(3000, true))
                                {
                                    break;
                                }
                                count += socket.EndReceive(read);
                            }
                            lenFlag = true;
                        }
                        catch (Exception ex)
                        {
                            // A failed length parse or allocation is logged as a warning, and the
                            // parser returns to its idle state to wait for the next '!'.
                            RLog.Warning(ex, "Aesthetix kernel message parsing failed; parser state reset.");
                            headFlag = false;
                            picFlag = false;
                            lOneFlag = false;
                            lTwoFlag = false;
                            lenFlag = false;
                            additionalR = false;
                            additionalL = false;
                            lengthFlag = "";
                            packFlag = "";
                        }
                    }
                }
            }
        }
        catch (Exception ex)
        {
            // Socket errors end the loop. The status is set to Stopped after the catch, so
            // Stop_Communications's spin-wait sees it either way.
            RLog.Warning(ex, "Error has caused Image Comms Thread to EXIT");
        }

        RLog.Info("Image Comms Thread EXIT");
        ImageCommsThreadActive = CommsStatus.Stopped;
        return Task.CompletedTask;
    }

    /// <summary>
    /// Handles one image frame by its bracketed name, compared lower-cased. Result images are
    /// decoded with Create_Image_From_Aesthetix_Byte_Array, overlays with a palette from
    /// CustomBitmapPalettes. They are then frozen and stored on the current LastAesthetixResult,
    /// where the FINISHED handler polls for them. The live-view names &lt;spec_image&gt; and
    /// &lt;aspec_image&gt; instead redraw the device's writable bitmaps on background threads.
    /// Names matching no case are ignored.
    /// </summary>
    private void Image_Communications_Command_Tree(string identifier, byte[] input)
    {
        // Store Image
        if (LastAesthetixResult is { LedSparkleImages.Count: 7, LedSparkleOverlays.Count: 7, LedShadeImages.Count: 6 })
        {
            // Result frames are stored only while the LED lists hold exactly seven sparkle images,
            // seven sparkle overlays and six shade images. That keeps the fixed indices below in
            // range. Otherwise result images are dropped, but live-view frames are still handled
            // by the second switch.
            switch (identifier.ToLowerInvariant())
            {
                case "<bloom_image>":
                    // A null from the decoder means the bytes did not yield an image. The case
                    // then leaves the slot untouched, and the FINISHED handler keeps waiting for
                    // it.
                    var bImage = input.Create_Image_From_Aesthetix_Byte_Array();
                    if (bImage == null)
                    {
                        break;
                    }
                    // Frozen before it is published because it is created on this receive thread
                    // and later read by other threads, including the UI. A WPF Freezable can be
                    // used across threads only once frozen.
                    bImage.Freeze();
                    LastAesthetixResult.BloomImage = bImage;
                    LastAesthetixResult.BloomImage.Freeze();
                    break;

                case "<bloom_overlay_r>":
                    // Overlay frames differ from plain images only in the palette passed to the
                    // decoder; each overlay kind has its own palette.
                    var brImage = input.Create_Image_From_Aesthetix_Byte_Array(CustomBitmapPalettes.BloomOverlayRPalette);
                    if (brImage == null)
                    {
                        break;
                    }
                    brImage.Freeze();
                    LastAesthetixResult.BloomOverlayRImage = brImage;
                    LastAesthetixResult.BloomOverlayRImage.Freeze();
                    break;

                case "<bloom_overlay_g>":
                    var bgImage = input.Create_Image_From_Aesthetix_Byte_Array(CustomBitmapPalettes.BloomOverlayGPalette);
                    if (bgImage == null)
                    {
                        break;
                    }
                    bgImage.Freeze();
                    LastAesthetixResult.BloomOverlayGImage = bgImage;
                    LastAesthetixResult.BloomOverlayGImage.Freeze();
                    break;

                case "<bloom_overlay_b>":
                    var bbImage = input.Create_Image_From_Aesthetix_Byte_Array(CustomBitmapPalettes.BloomOverlayBPalette);
                    if (bbImage == null)
                    {
                        break;
                    }
                    bbImage.Freeze();
                    LastAesthetixResult.BloomOverlayBImage = bbImage;
                    LastAesthetixResult.BloomOverlayBImage.Freeze();
                    break;

                case "<drill_image>":
                    var dImage = input.Create_Image_From_Aesthetix_Byte_Array();
                    if (dImage == null)
                    {
                        break;
                    }
                    dImage.Freeze();
                    LastAesthetixResult.DrillImage = dImage;
                    LastAesthetixResult.DrillImage.Freeze();
                    break;

                case "<drill_overlay_0>":
                    var dlImage = input.Create_Image_From_Aesthetix_Byte_Array(CustomBitmapPalettes.DrillOverlayPalette);
                    if (dlImage == null)
                    {
                        break;
                    }
                    dlImage.Freeze();
                    LastAesthetixResult.DrillOverlayImage = dlImage;
                    LastAesthetixResult.DrillOverlayImage.Freeze();
                    break;
                case "<scratch_image>":
                    var siImage = input.Create_Image_From_Aesthetix_Byte_Array();
                    if (siImage == null)
                    {
                        break;
                    }
                    siImage.Freeze();
                    LastAesthetixResult.ScratchImage = siImage;
                    LastAesthetixResult.ScratchImage.Freeze();
                    break;

                case "<scratch_overlay>":
                    var solImage = input.Create_Image_From_Aesthetix_Byte_Array(CustomBitmapPalettes.ScratchOverlayPalette);
                    if (solImage == null)
                    {
                        break;
                    }
                    solImage.Freeze();
                    LastAesthetixResult.ScratchOverlay = solImage;
                    LastAesthetixResult.ScratchOverlay.Freeze();
                    break;
                
                // The horizontal and vertical scratch overlays are stored, but they are not among
                // the names the FINISHED handler waits for.
                case "<scratch_horizontal>":
                    var shlImage = input.Create_Image_From_Aesthetix_Byte_Array(CustomBitmapPalettes.ScratchHorizontalOverlayPalette);
                    if (shlImage == null)
                    {
                        break;
                    }
                    shlImage.Freeze();
                    LastAesthetixResult.ScratchHorizontalOverlay = shlImage;
                    LastAesthetixResult.ScratchHorizontalOverlay.Freeze();
                    break;
                
                case "<scratch_vertical>":
                    var svlImage = input.Create_Image_From_Aesthetix_Byte_Array(CustomBitmapPalettes.ScratchVerticalOverlayPalette);
                    if (svlImage == null)
                    {
                        break;
                    }
                    svlImage.Freeze();
                    LastAesthetixResult.ScratchVerticalOverlay = svlImage;
                    LastAesthetixResult.ScratchVerticalOverlay.Freeze();
                    break;

                case "<sur_image>":
                    var surImage = input.Create_Image_From_Aesthetix_Byte_Array();
                    if (surImage == null)
                    {
                        break;
                    }
                    surImage.Freeze();
                    LastAesthetixResult.SurfaceImage = surImage;
                    LastAesthetixResult.SurfaceImage.Freeze();
                    break;

                case "<sparkle_albedo>":
                    var aImage = input.Create_Image_From_Aesthetix_Byte_Array();
                    if (aImage == null)
                    {
                        break;
                    }
                    aImage.Freeze();
                    LastAesthetixResult.SparkleAlbedoImage = aImage;
                    LastAesthetixResult.SparkleAlbedoImage.Freeze();
                    break;

                case "<sparkle_reduced_0>":
                    var srsImage = input.Create_Image_From_Aesthetix_Byte_Array();
                    if (srsImage == null)
                    {
                        break;
                    }
                    srsImage.Freeze();
                    // Indexed stores depend on the list-count check above; the index matches the
                    // digit in the frame name.
                    LastAesthetixResult.LedSparkleImages[0] = srsImage;
                    LastAesthetixResult.LedSparkleImages[0]?.Freeze();
                    break;

                case "<sparkle_reduced_1>":
                    var srlImage = input.Create_Image_From_Aesthetix_Byte_Array();
                    if (srlImage == null)
                    {
                        break;
                    }
                    srlImage.Freeze();
                    LastAesthetixResult.LedSparkleImages[1] = srlImage;
                    LastAesthetixResult.LedSparkleImages[1]?.Freeze();
                    break;

                case "<sparkle_reduced_2>":
                    var srtImage = input.Create_Image_From_Aesthetix_Byte_Array();
                    if (srtImage == null)
                    {
                        break;
                    }
                    srtImage.Freeze();
                    LastAesthetixResult.LedSparkleImages[2] = srtImage;
                    LastAesthetixResult.LedSparkleImages[2]?.Freeze();
                    break;

                case "<sparkle_reduced_3>":
                    var srfImage = input.Create_Image_From_Aesthetix_Byte_Array();
                    if (srfImage == null)
                    {
                        break;
                    }
                    srfImage.Freeze();
                    LastAesthetixResult.LedSparkleImages[3] = srfImage;
                    LastAesthetixResult.LedSparkleImages[3]?.Freeze();
                    break;

                case "<sparkle_reduced_4>":
                    var sfImage = input.Create_Image_From_Aesthetix_Byte_Array();
                    if (sfImage == null)
                    {
                        break;
                    }
                    sfImage.Freeze();
                    LastAesthetixResult.LedSparkleImages[4] = sfImage;
                    LastAesthetixResult.LedSparkleImages[4]?.Freeze();
                    break;

                case "<sparkle_reduced_5>":
                    var sfiImage = input.Create_Image_From_Aesthetix_Byte_Array();
                    if (sfiImage == null)
                    {
                        break;
                    }
                    sfiImage.Freeze();
                    LastAesthetixResult.LedSparkleImages[5] = sfiImage;
                    LastAesthetixResult.LedSparkleImages[5]?.Freeze();
                    break;

                case "<sparkle_reduced_6>":
                    var sfsImage = input.Create_Image_From_Aesthetix_Byte_Array();
                    if (sfsImage == null)
                    {
                        break;
                    }
                    sfsImage.Freeze();
                    LastAesthetixResult.LedSparkleImages[6] = sfsImage;
                    LastAesthetixResult.LedSparkleImages[6]?.Freeze();
                    break;

                case "<sparkle_overlay_0>":
                    var loImage = input.Create_Image_From_Aesthetix_Byte_Array(CustomBitmapPalettes.SparkleOverlayPalette);
                    if (loImage == null)
                    {
                        break;
                    }
                    loImage.Freeze();
                    LastAesthetixResult.LedSparkleOverlays[0] = loImage;
                    LastAesthetixResult.LedSparkleOverlays[0]?.Freeze();
                    break;

                case "<sparkle_overlay_1>":
                    var lsImage = input.Create_Image_From_Aesthetix_Byte_Array(CustomBitmapPalettes.SparkleOverlayPalette);
                    if (lsImage == null)
                    {
                        break;
                    }
                    lsImage.Freeze();
                    LastAesthetixResult.LedSparkleOverlays[1] = lsImage;
                    LastAesthetixResult.LedSparkleOverlays[1]?.Freeze();
                    break;

                case "<sparkle_overlay_2>":
                    var lAImage = input.Create_Image_From_Aesthetix_Byte_Array(CustomBitmapPalettes.SparkleOverlayPalette);
                    if (lAImage == null)
                    {
                        break;
                    }
                    lAImage.Freeze();
                    LastAesthetixResult.LedSparkleOverlays[2] = lAImage;
                    LastAesthetixResult.LedSparkleOverlays[2]?.Freeze();
                    break;

                case "<sparkle_overlay_3>":
                    var lhImage = input.Create_Image_From_Aesthetix_Byte_Array(CustomBitmapPalettes.SparkleOverlayPalette);
                    if (lhImage == null)
                    {
                        break;
                    }
                    lhImage.Freeze();
                    LastAesthetixResult.LedSparkleOverlays[3] = lhImage;
                    LastAesthetixResult.LedSparkleOverlays[3]?.Freeze();
                    break;

                case "<sparkle_overlay_4>":
                    var lqImage = input.Create_Image_From_Aesthetix_Byte_Array(CustomBitmapPalettes.SparkleOverlayPalette);
                    if (lqImage == null)
                    {
                        break;
                    }
                    lqImage.Freeze();
                    LastAesthetixResult.LedSparkleOverlays[4] = lqImage;
                    LastAesthetixResult.LedSparkleOverlays[4]?.Freeze();
                    break;

                case "<sparkle_overlay_5>":
                    var lqsImage = input.Create_Image_From_Aesthetix_Byte_Array(CustomBitmapPalettes.SparkleOverlayPalette);
                    if (lqsImage == null)
                    {
                        break;
                    }
                    lqsImage.Freeze();
                    LastAesthetixResult.LedSparkleOverlays[5] = lqsImage;
                    LastAesthetixResult.LedSparkleOverlays[5]?.Freeze();
                    break;

                case "<sparkle_overlay_6>":
                    var lqsrImage = input.Create_Image_From_Aesthetix_Byte_Array(CustomBitmapPalettes.SparkleOverlayPalette);
                    if (lqsrImage == null)
                    {
                        break;
                    }
                    lqsrImage.Freeze();
                    LastAesthetixResult.LedSparkleOverlays[6] = lqsrImage;
                    LastAesthetixResult.LedSparkleOverlays[6]?.Freeze();
                    break;

                case "<shape_image>":
                    var hImage = input.Create_Image_From_Aesthetix_Byte_Array();
                    if (hImage == null)
                    {
                        break;
                    }
                    hImage.Freeze();
                    LastAesthetixResult.ShapeImageOriginal = hImage;
                    LastAesthetixResult.ShapeImageOriginal.Freeze();
                    break;

                case "<cell_overlay>":
                    var hhImage = input.Create_Image_From_Aesthetix_Byte_Array(CustomBitmapPalettes.FeatureOverlayPalette);
                    if (hhImage == null)
                    {
                        break;
                    }
                    hhImage.Freeze();
                    LastAesthetixResult.CellOverlay = hhImage;
                    LastAesthetixResult.CellOverlay.Freeze();
                    break;

                case "<shade_image_0>":
                    var hoImage = input.Create_Image_From_Aesthetix_Byte_Array();
                    if (hoImage == null)
                    {
                        break;
                    }
                    hoImage.Freeze();
                    LastAesthetixResult.LedShadeImages[0] = hoImage;
                    LastAesthetixResult.LedShadeImages[0]?.Freeze();
                    break;

                case "<shade_image_1>":
                    var hlImage = input.Create_Image_From_Aesthetix_Byte_Array();
                    if (hlImage == null)
                    {
                        break;
                    }
                    hlImage.Freeze();
                    LastAesthetixResult.LedShadeImages[1] = hlImage;
                    LastAesthetixResult.LedShadeImages[1]?.Freeze();
                    break;

                case "<shade_image_2>":
                    var htImage = input.Create_Image_From_Aesthetix_Byte_Array();
                    if (htImage == null)
                    {
                        break;
                    }
                    htImage.Freeze();
                    LastAesthetixResult.LedShadeImages[2] = htImage;
                    LastAesthetixResult.LedShadeImages[2]?.Freeze();
                    break;

                case "<shade_image_3>":
                    var hfImage = input.Create_Image_From_Aesthetix_Byte_Array();
                    if (hfImage == null)
                    {
                        break;
                    }
                    hfImage.Freeze();
                    LastAesthetixResult.LedShadeImages[3] = hfImage;
                    LastAesthetixResult.LedShadeImages[3]?.Freeze();
                    break;

                case "<shade_image_4>":
                    var hfhImage = input.Create_Image_From_Aesthetix_Byte_Array();
                    if (hfhImage == null)
                    {
                        break;
                    }
                    hfhImage.Freeze();
                    LastAesthetixResult.LedShadeImages[4] = hfhImage;
                    LastAesthetixResult.LedShadeImages[4]?.Freeze();
                    break;

                case "<shade_image_5>":
                    var hfsImage = input.Create_Image_From_Aesthetix_Byte_Array();
                    if (hfsImage == null)
                    {
                        break;
                    }
                    hfsImage.Freeze();
                    LastAesthetixResult.LedShadeImages[5] = hfsImage;
                    LastAesthetixResult.LedShadeImages[5]?.Freeze();
                    break;
                
                case "<hdr_image>":
                    var hdrImage = input.Create_Image_From_Aesthetix_Byte_Array();
                    if (hdrImage == null)
                    {
                        break;
                    }
                    hdrImage.Freeze();
                    LastAesthetixResult.HdrImageOriginal = hdrImage;
                    LastAesthetixResult.HdrImageOriginal.Freeze();
                    break;

                case "<waviness_image>":
                    var waviImage = input.Create_Image_From_Aesthetix_Byte_Array();
                    if (waviImage == null)
                    {
                        break;
                    }
                    // Waviness frames are cropped with Crop_Image_Data(0, 0, 0, 1100) before
                    // freezing, and the cropped copy is what gets stored.
                    waviImage = waviImage.Crop_Image_Data(0, 0, 0, 1100);
                    waviImage.Freeze();
                    LastAesthetixResult.WavinessImage = waviImage;
                    LastAesthetixResult.WavinessImage.Freeze();
                    break;

                case "<spot_image>":
                    var spotImage = input.Create_Image_From_Aesthetix_Byte_Array();
                    if (spotImage == null)
                    {
                        break;
                    }
                    // Spot frames are also cropped, with the arguments 0, 0, 850, 250, before
                    // being frozen and stored.
                    spotImage = spotImage.Crop_Image_Data(0, 0, 850, 250);
                    spotImage.Freeze();
                    LastAesthetixResult.SpotImage = spotImage;
                    LastAesthetixResult.SpotImage.Freeze();
                    break;

                case "<cross_cut_image>":
                    var crossCutImage = input.Create_Image_From_Aesthetix_Byte_Array();
                    if (crossCutImage == null)
                    {
                        break;
                    }
                    crossCutImage.Freeze();
                    LastAesthetixResult.CrossCutImage = crossCutImage;
                    LastAesthetixResult.CrossCutImage.Freeze();
                    break;
                
                case "<cc_full_overlay>":
                    var crossCutFullOverlay = input.Create_Image_From_Aesthetix_Byte_Array(CustomBitmapPalettes.CrossCutFullOverlayPalette);
                    if (crossCutFullOverlay == null)
                    {
                        break;
                    }
                    crossCutFullOverlay.Freeze();
                    LastAesthetixResult.CrossCutFullOverlay = crossCutFullOverlay;
                    LastAesthetixResult.CrossCutFullOverlay.Freeze();
                    break;

                case "<cc_found_overlay>":
                    var cfiImage = input.Create_Image_From_Aesthetix_Byte_Array(CustomBitmapPalettes.CrossCutFoundOverlayPalette);
                    if (cfiImage == null)
                    {
                        break;
                    }
                    cfiImage.Freeze();
                    LastAesthetixResult.CrossCutFoundOverlay = cfiImage;
                    LastAesthetixResult.CrossCutFoundOverlay.Freeze();
                    break;
            }
        }
        switch (identifier.ToLowerInvariant())
        {
            // Update Live View image
            case "<spec_image>":
                // Spec live-view frames are drawn off this thread so the image socket keeps
                // reading. The lock makes concurrent spec frames take turns. SpecFrames is
                // incremented inside the lock after the synchronous Invoke returns.
                AsyncHelper.RunInThread(() =>
                {
                    lock (_specLiveViewUpdateLock)
                    {
                        if (input.Length < 16)
                        {
                            // Handle the case where the input array is too small to contain a valid header
                            RLog.Warning("Input array is too small to contain a valid header.");
                        }

                        // The WriteableBitmap belongs to the UI thread, so the whole update runs
                        // through the dispatcher, including the live-view check.
                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            // With live view off, the frame is dropped before any pixel work, yet
                            // SpecFrames is still incremented afterwards.
                            if (!Device!.LiveViewState)
                            {
                                return;
                            }

                            // The first 16 bytes are a header.
                            // UpdateWritableBitmapPropertiesFromAesthetixByteArray uses it,
                            // together with the current ImageSourceSpec, to return the bitmap to
                            // draw into. The remaining bytes are written as pixels over the full
                            // bitmap area using its back-buffer stride.
                            var headerSpan = input.AsSpan(0, 16);
                            var pixelData = input.AsSpan(16).ToArray();

                            // Get or create BitmapSource to draw into
                            Device.ImageSourceSpec = SharedImageManipulation.UpdateWritableBitmapPropertiesFromAesthetixByteArray(headerSpan, null, Device.ImageSourceSpec);
                            Device.ImageSourceSpec.WritePixels(new Int32Rect(0, 0, Device.ImageSourceSpec.PixelWidth, Device.ImageSourceSpec.PixelHeight), pixelData, Device.ImageSourceSpec.BackBufferStride, 0);
                            // Cleared after each successful pixel write.
                            Device.IsAwaitingSpecFrame = false;
                        
                            // With the gloss overlay on, the back buffer is locked, and GDI+ draws
                            // straight into the pixels WPF displays. SourceCopy writes pen pixels
                            // without blending. AddDirtyRect over the whole image before Unlock
                            // makes WPF redraw it.
                            if (Device.SpecGlossOverlay)
                            {
                                Device.ImageSourceSpec.Lock();
                                // The Bitmap is built on the back-buffer pointer with the same
                                // size and stride and is declared as 24 bpp RGB. It uses that
                                // memory directly, so the buffer must stay locked while the Bitmap
                                // is in use.
                                using var bitmap = new Bitmap(Device.ImageSourceSpec.PixelWidth, Device.ImageSourceSpec.PixelHeight, Device.ImageSourceSpec.BackBufferStride, PixelFormat.Format24bppRgb, Device.ImageSourceSpec.BackBuffer);
                                var centerX = Device.ImageSourceSpec.PixelWidth / 2.0f;
                                var centerY = Device.ImageSourceSpec.PixelHeight / 2.0f;

                                using var graphics = Graphics.FromImage(bitmap);
                                {
                                    var glossColour = AesthetixOverlayPalette.GetDrawingColour(AesthetixOverlay.SpecGloss);

                                    graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighSpeed;
                                    graphics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.NearestNeighbor;
                                    graphics.CompositingMode = System.Drawing.Drawing2D.CompositingMode.SourceCopy;
                                    graphics.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighSpeed;
                                    // GDI+ scales a custom dash pattern by the pen width. At width
                                    // 10 the pattern 5,3,1,3 gives a 50 px dash, a 30 px gap, a 10
                                    // px dot and a 30 px gap.
                                    using var glossStandardDashedPen = new Pen(glossColour, 10)
                                    {
                                        DashStyle = System.Drawing.Drawing2D.DashStyle.Custom,
                                        DashPattern = [5, 3, 1, 3]
                                    };
                                    // The ROI rectangle is centred on the image: its left and top
                                    // edges are the centre minus half the fixed width and height.
                                    // Those fixed sizes do not depend on the image size.
                                    var specGlossRect = new RectangleF(centerX - 2352.0027f / 2, centerY - 874.10675f / 2, 2352.0027f, 874.10675f);
                                    DrawRoi(graphics, glossStandardDashedPen, specGlossRect);
                                    Device.ImageSourceSpec.AddDirtyRect(new Int32Rect(0, 0, Device.ImageSourceSpec.PixelWidth, Device.ImageSourceSpec.PixelHeight));
                                    Device.ImageSourceSpec.Unlock();
                                }
                            }
                        });

                        // Incremented for every spec frame, drawn or not, after the dispatcher
                        // call has returned.
                        Device.SpecFrames++;
                    }
                });

                break;
            // Aspec frames take the same route, with more overlays, through ProcessAspecImage.
            case "<aspec_image>":
                ProcessAspecImage(input);
                break;
        }
        Task.FromResult(0);
    }

    /// <summary>
    /// Draws an aspec live-view frame. Like the spec path, it runs on a worker thread under its own
    /// lock and marshals the drawing to the UI dispatcher. After writing the pixels, and only when
    /// the master overlay switch is on, it locks the back buffer and draws overlays according to
    /// device flags. These are a texture ROI from AltitudeCrop, fixed sparkle and scratch squares,
    /// standard and mini gloss ellipses, and a cross-cut grid. AspecFrames grows only when live
    /// view is on and the pixels were written.
    /// </summary>
    private void ProcessAspecImage(byte[] input)
    {
        AsyncHelper.RunInThread(() =>
        {
            lock (_aspecLiveViewUpdateLock)
            {
                if (input.Length < 16)
                {
                    // Handle the case where the input array is too small to contain a valid header
                    RLog.Warning("Input array is too small to contain a valid header.");
                }

                Application.Current.Dispatcher.Invoke(() =>
                {
                    // Don't draw if off live view page
                    if (!Device!.LiveViewState)
                    {
                        // With live view off, nothing is drawn and AspecFrames is not incremented,
                        // unlike the spec path.
                        return;
                    }
                
                    // A failed pixel write is logged and ends this frame before any overlay
                    // drawing, so Lock is never taken on that path.
                    try
                    {
                        var headerSpan = input.AsSpan(0, 16);
                        var pixelData = input.AsSpan(16).ToArray();

                        // As for spec frames, the 16-byte header yields the target bitmap before
                        // the remaining bytes are written.
                        Device.ImageSourceAspec = SharedImageManipulation.UpdateWritableBitmapPropertiesFromAesthetixByteArray(headerSpan, null, Device.ImageSourceAspec);
                        Device.ImageSourceAspec.WritePixels(new Int32Rect(0, 0, Device.ImageSourceAspec.PixelWidth, Device.ImageSourceAspec.PixelHeight), pixelData, Device.ImageSourceAspec.BackBufferStride, 0);
                        Device.IsAwaitingAspecFrame = false;
                    }
                    catch (Exception ex)
                    {
                        RLog.Error(ex, "Unable to update writable bitmap (write pixels).");
                        return;
                    }

                    if (Device.AspecOverlaysShownMaster)
                    {
                        try
                        {
                            // Lock is paired with Unlock in the finally below. SourceOver here
                            // blends pen pixels with the image, unlike the SourceCopy used for the
                            // spec overlay.
                            Device.ImageSourceAspec.Lock();
                            // AltitudeCrop is read once into a local, so the null check and the
                            // measurements below use the same object.
                            var texturePlotTarget = Device.AltitudeCrop;
                            var centerX = Device.ImageSourceAspec.PixelWidth / 2.0f;
                            var centerY = Device.ImageSourceAspec.PixelHeight / 2.0f;

                            // These pens are created for each frame and disposed when the try
                            // block ends. All four draw solid lines; only the texture pen below
                            // sets a dash pattern.
                            using var scratchStandardDashedPen = new Pen(AesthetixOverlayPalette.GetDrawingColour(AesthetixOverlay.ScratchRoi), 10);
                            using var sparkleStandardDashedPen = new Pen(AesthetixOverlayPalette.GetDrawingColour(AesthetixOverlay.SparkleRoi), 10);
                            using var glossStandardDashedPen = new Pen(AesthetixOverlayPalette.GetDrawingColour(AesthetixOverlay.StandardGlossRoi), 10);
                            using var miniStandardDashedPen = new Pen(AesthetixOverlayPalette.GetDrawingColour(AesthetixOverlay.MiniGlossRoi), 10);
                            // As in the spec path, GDI+ draws straight into the locked back buffer
                            // through this Bitmap wrapper.
                            using var bitmap = new Bitmap(Device.ImageSourceAspec.PixelWidth, Device.ImageSourceAspec.PixelHeight, Device.ImageSourceAspec.BackBufferStride, PixelFormat.Format24bppRgb, Device.ImageSourceAspec.BackBuffer);
                            using var graphics = Graphics.FromImage(bitmap);
                            {
                                graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighSpeed;
                                graphics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.NearestNeighbor;
                                graphics.CompositingMode = System.Drawing.Drawing2D.CompositingMode.SourceOver;
                                graphics.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighSpeed;
    
                                // AltitudeCrop supplies the texture ROI. Its centre is used as is,
                                // while its width and height are multiplied by the constant
                                // 109.26334. For Centre.X = 1500 and Width = 10, the left edge is
                                // round(1500 - 5 × 109.263) = 954 and the width is round(1092.633)
                                // = 1093.
                                if (Device.TextureRoiShown && texturePlotTarget != null)
                                {
                                    // ROIs
                                    var rectX = (float)Math.Round(texturePlotTarget.Centre.X - (texturePlotTarget.Width / 2) * 109.26334381103516);
                                    var rectY = (float)Math.Round(texturePlotTarget.Centre.Y - (texturePlotTarget.Height / 2) * 109.26334381103516);
                                    var roiWidth = (float)Math.Round(texturePlotTarget.Width * 109.26334381103516);
                                    var roiHeight = (float)Math.Round(texturePlotTarget.Height * 109.26334381103516);
    
                                    // Same dash pattern as the spec gloss overlay: at width 10, a
                                    // 50 px dash, 30 px gap, 10 px dot and 30 px gap.
                                    using var roiTexturePen = new Pen(AesthetixOverlayPalette.GetDrawingColour(AesthetixOverlay.TextureRoi), 10)
                                    {
                                        DashStyle = System.Drawing.Drawing2D.DashStyle.Custom,
                                        DashPattern = [5, 3, 1, 3]
                                    };
    
                                    if (Device.TextureRoiShown) graphics.DrawRectangle(roiTexturePen, new RectangleF(rectX, rectY, roiWidth, roiHeight));
                                }
    
                                // The sparkle and scratch ROIs are the same centred square with
                                // fixed sides, each in its own pen colour. When both are shown,
                                // they are drawn on top of each other.
                                if (Device.SparkleRoiShown)
                                {
                                    var standardSparkle = new RectangleF(centerX - 1092.6334f / 2, centerY - 1092.6334f / 2, 1092.6334f, 1092.6334f);
                                    DrawRoi(graphics, sparkleStandardDashedPen, standardSparkle);
                                }
    
                                if (Device.ScratchRoiShown)
                                {
                                    var standardScratch = new RectangleF(centerX - 1092.6334f / 2, centerY - 1092.6334f / 2, 1092.6334f, 1092.6334f);
                                    DrawRoi(graphics, scratchStandardDashedPen, standardScratch);
                                }
    
                                // Gloss ROIs are ellipses inscribed in fixed centred rectangles
                                // whose width is twice their height.
                                if (Device.StandardGlossRoiShown)
                                {
                                    var standardGloss = new RectangleF(centerX - 1966.7402f / 2, centerY - 983.3701f / 2, 1966.7402f, 983.3701f);
                                    DrawEllipseRoi(graphics, glossStandardDashedPen, standardGloss);
                                }
                                if (Device.MiniGlossRoiShown)
                                {
                                    var miniGloss = new RectangleF(centerX - 437.05338f / 2, centerY - 218.52669f / 2, 437.05338f, 218.52669f);
                                    DrawEllipseRoi(graphics, miniStandardDashedPen, miniGloss);
                                }

                                // The cross-cut grid reads CornerLocations as eight integers
                                // forming four points, in the order cc, br, bl, tr. width and
                                // height run from cc to br and from cc to bl. The right-hand spans
                                // run from bl to tr and from br to tr. Each family of lines is
                                // thus spaced evenly along two opposite sides of a possibly skewed
                                // quadrilateral.
                                var m = Device.CrossCutParameters;
                                if (Device.CrossCutGridShown && m != null && m.CornerLocations?.Length > 0)
                                {
                                    // Points are built from consecutive pairs: indices 0-1 give
                                    // cc, 2-3 give br, 4-5 give bl and 6-7 give tr.
                                    var cc = new Point(m.CornerLocations[0], m.CornerLocations[1]);
                                    var br = new Point(m.CornerLocations[2], m.CornerLocations[3]);
                                    var bl = new Point(m.CornerLocations[4], m.CornerLocations[5]);
                                    var tr = new Point(m.CornerLocations[6], m.CornerLocations[7]);
                                    var width = br.X - cc.X;
                                    var height = bl.Y - cc.Y;
                                    var rightWidth = tr.X - bl.X;
                                    var rightHeight = tr.Y - br.Y;
                                    // Spacing divides each side into count - 1 gaps, so lines fall
                                    // on both ends. Six horizontal lines over a height of 500 are
                                    // 100 apart, at offsets 0, 100, ..., 500.
                                    var hStepSize = height / (m.CrossCutHorizontalLineCount - 1f);
                                    var vStepSize = width / (m.CrossCutVerticalLineCount - 1f);
                                    var hStepSizeRight = rightHeight / (m.CrossCutHorizontalLineCount - 1f);
                                    var vStepSizeRight = rightWidth / (m.CrossCutVerticalLineCount - 1f);
                                    // Line thickness is CrossCutLineThickness multiplied by the
                                    // same constant used for the texture ROI.
                                    var thickness = m.CrossCutLineThickness * 109.26334f;

                                    using var crossCutPen = new Pen(AesthetixOverlayPalette.GetDrawingColour(AesthetixOverlay.CrossCutGrid), thickness);

                                    // Each horizontal line runs from the cc–bl side to the br–tr
                                    // side. Its start is at y = cc.Y + i × hStepSize, with x
                                    // solved from the line through cc and bl. When that side is
                                    // vertical (equal X), x is simply cc.X, which avoids dividing
                                    // by a zero X difference.
                                    for (var i = 0; i < m.CrossCutHorizontalLineCount; i++)
                                    {
                                        // Calculate the starting point of the line
                                        int startX, startY;
                                        if (bl.X == cc.X)
                                        {
                                            startX = cc.X;
                                            startY = (int)Math.Round(cc.Y + i * hStepSize);
                                        }
                                        else
                                        {
                                            // mTop is the slope of the cc–bl side and cTop its
                                            // y-intercept. x is solved from y = mTop·x + cTop at
                                            // the line's target y.
                                            var mTop = (double)(bl.Y - cc.Y) / (bl.X - cc.X);
                                            var bTop = cc.Y + i * hStepSize;
                                            var cTop = cc.Y - (mTop * cc.X);

                                            startX = (int)Math.Round((bTop - cTop) / mTop);
                                            startY = (int)Math.Round(bTop);
                                        }

                                        // Calculate the ending point of the line
                                        int endX, endY;
                                        if (tr.X == br.X)
                                        {
                                            endX = br.X;
                                            endY = (int)Math.Round(br.Y + i * hStepSizeRight);
                                        }
                                        else
                                        {
                                            // End point on the br–tr side, solved the same way at
                                            // y = br.Y + i × hStepSizeRight.
                                            var mRight = (double)(tr.Y - br.Y) / (tr.X - br.X);
                                            var bRight = br.Y + i * hStepSizeRight;
                                            var cRight = br.Y - (mRight * br.X);

                                            endX = (int)Math.Round((bRight - cRight) / mRight);
                                            endY = (int)Math.Round(bRight);
                                        }

                                        // Define the start and end points for the line
                                        var startPoint = new Point(startX, startY);
                                        var endPoint = new Point(endX, endY);

                                        graphics.DrawLine(crossCutPen, startPoint, endPoint);
                                    }

                                    // Vertical lines run from the cc–br side to the bl–tr side.
                                    // The start x is cc.X + i × vStepSize, with y read off the
                                    // line through cc and br. The end x is bl.X + i ×
                                    // vStepSizeRight on the line through bl and tr. The equal-X
                                    // branches handle those sides being vertical.
                                    for (var i = 0; i < m.CrossCutVerticalLineCount; i++)
                                    {
                                        // Calculate the starting point of the line
                                        int startX, startY;
                                        if (br.X == cc.X)
                                        {
                                            startX = cc.X;
                                            startY = (int)Math.Round(cc.Y + i * vStepSize);
                                        }
                                        else
                                        {
                                            // x is fixed at cc.X + i × vStepSize, and y follows y
                                            // = mLeft·x + cLeft on the cc–br line.
                                            var mLeft = (double)(br.Y - cc.Y) / (br.X - cc.X);
                                            var bLeft = cc.X + i * vStepSize;
                                            var cLeft = cc.Y - (mLeft * cc.X);

                                            startX = (int)Math.Round(bLeft);
                                            startY = (int)Math.Round((mLeft * bLeft) + cLeft);
                                        }

                                        // Calculate the ending point of the line
                                        int endX, endY;
                                        if (tr.X == bl.X)
                                        {
                                            endX = bl.X;
                                            endY = (int)Math.Round(bl.Y + i * vStepSizeRight);
                                        }
                                        else
                                        {
                                            // End on the bl–tr side at x = bl.X + i ×
                                            // vStepSizeRight, with y from that side's slope and
                                            // intercept.
                                            var mBottom = (double)(tr.Y - bl.Y) / (tr.X - bl.X);
                                            var bBottom = bl.X + i * vStepSizeRight;
                                            var cBottom = bl.Y - (mBottom * bl.X);

                                            endX = (int)Math.Round(bBottom);
                                            endY = (int)Math.Round((mBottom * bBottom) + cBottom);
                                        }

                                        var startPoint = new Point(startX, startY);
                                        var endPoint = new Point(endX, endY);

                                        graphics.DrawLine(crossCutPen, startPoint, endPoint);
                                    }
                                }

                                // Marks the whole bitmap dirty, so WPF re-renders the GDI+ drawing
                                // once the finally block unlocks it.
                                Device.ImageSourceAspec.AddDirtyRect(new Int32Rect(0, 0, Device.ImageSourceAspec.PixelWidth, Device.ImageSourceAspec.PixelHeight));
                            }
                        }
                        catch (Exception ex)
                        {
                            // Drawing errors are logged. The frame's pixels stay written, and the
                            // counter below still advances.
                            RLog.Error(ex, "Error processing Aspec image.");
                        }
                        finally
                        {
                            // Unlock runs whether or not drawing succeeded, releasing the back
                            // buffer for WPF rendering.
                            Device.ImageSourceAspec.Unlock();
                        }
                    }

                    Device.AspecFrames++;
                });
            }
        });
    }
    
    /// <summary>
    /// Wrappers that draw an ROI outline with the given pen. The stroke is centred on the rectangle
    /// edge, so a 10 px pen extends 5 px to either side.
    /// </summary>
    private static void DrawRoi(Graphics bitmapGraphics, Pen pen, RectangleF rectangle)
    {
        bitmapGraphics.DrawRectangle(pen, rectangle);
    }

    private static void DrawEllipseRoi(Graphics bitmapGraphics, Pen pen, RectangleF rectangle)
    {
        bitmapGraphics.DrawEllipse(pen, rectangle);
    }

    /// <summary>
    /// Builds and sends one command on the main socket. The UTF-8 payload is copied to the front of
    /// a buffer 100 bytes larger. Generate_Command receives the local address twice, plus the
    /// command, subtype, pinned buffer and payload length, and the whole buffer is then sent. "abc"
    /// goes out as 103 bytes and an empty string as 100. Nothing is sent without a main socket that
    /// has a local endpoint, and any failure is logged, not thrown.
    /// </summary>
    public unsafe void Send_Data(COMMAND command, SUBTYPE subtype, string dataString)
    {
        if (_kernelMainSocket?.LocalEndPoint != null)
        {
            try
            {
                // The length passed on is a byte count, which exceeds the character count for
                // non-ASCII text.
                var bytes = Encoding.UTF8.GetBytes(dataString);
                // Both address arguments come from the same local endpoint.
                var ipInt = IpStringToIntConverter(((IPEndPoint)_kernelMainSocket.LocalEndPoint).Address.ToString());
                var ipInt2 = IpStringToIntConverter(((IPEndPoint)_kernelMainSocket.LocalEndPoint).Address.ToString());
                byte[] outputData;

                // An empty payload skips the copy and passes length 0.
                if (bytes.Length > 0)
                {
                    outputData = new byte[100 + bytes.Length];
                    Array.Copy(bytes, 0, outputData, 0, bytes.Length);

                    fixed (byte* p_comData = outputData)
                    {
                        Comunications_Wrapper.Generate_Command(ipInt, ipInt2, (int)command, (int)subtype, p_comData, bytes.Length);
                    }
                }
                else
                {
                    outputData = new byte[100];
                    fixed (byte* p_comData = outputData)
                    {
                        Comunications_Wrapper.Generate_Command(ipInt, ipInt2, (int)command, (int)subtype, p_comData, 0);
                    }
                }

                // A blocking send that runs on the caller's thread, including the worker thread
                // inside Stop_Communications.
                _kernelMainSocket.Send(outputData);
            }
            catch (Exception ex)
            {
                RLog.Error(ex, "Cannot send command and or data string");
            }
        }
    }

    /// <summary>
    /// Same framing for raw bytes. A null array throws when its Length is read inside the try, so
    /// it is only logged.
    /// </summary>
    public unsafe void Send_Data(COMMAND command, SUBTYPE subtype, byte[] data)
    {
        if (_kernelMainSocket?.LocalEndPoint != null)
        {
            try
            {
                var ipInt = IpStringToIntConverter(((IPEndPoint)_kernelMainSocket.LocalEndPoint).Address.ToString());
                var ipInt2 = IpStringToIntConverter(((IPEndPoint)_kernelMainSocket.LocalEndPoint).Address.ToString());
                byte[] outputData;

                if (data.Length > 0)
                {
                    // Same buffer layout as the string overload: the payload first, then 100 spare
                    // bytes.
                    outputData = new byte[100 + data.Length];
                    Array.Copy(data, 0, outputData, 0, data.Length);

                    fixed (byte* p_comData = outputData)
                    {
                        Comunications_Wrapper.Generate_Command(ipInt, ipInt2, (int)command, (int)subtype, p_comData, data.Length);
                    }
                }
                else
                {
                    outputData = new byte[100];
                    fixed (byte* p_comData = outputData)
                    {
                        Comunications_Wrapper.Generate_Command(ipInt, ipInt2, (int)command, (int)subtype, p_comData, 0);
                    }
                }

                // The 100-byte margin is sent even when the payload is empty.
                _kernelMainSocket.Send(outputData);
            }
            catch (Exception ex)
            {
                RLog.Error(ex, "Cannot send command and or data array");
            }
        }
    }
}
