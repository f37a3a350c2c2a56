// Stand-in for RIL_Comms_Wrapper.Comunications_Wrapper, the maker's native wrapper around the Aesthetix kernel's
// packet protocol: KISS framing of ROI packets (header, payload, CRC-32) over the kernel's TCP sockets.
using System.Buffers.Binary;
using System.IO.Hashing;

namespace RIL_Comms_Wrapper;

/// <summary>
/// Builds and reads the kernel's packets. A packet is a header laid out as the app's <c>ROI_Packet</c> without its
/// last field (32 bytes: length, source and target address, sequence id, command, subtype, four reserved chars),
/// the payload, and a CRC-32 of both (4 bytes). On the wire each packet is KISS-framed: FEND, the escaped packet, FEND.
/// </summary>
/// <remarks>
/// <c>ROI_Packet</c> is declared by the app, which this library cannot reference, so
/// <see cref="Parse_TCP_IP_Commands"/> takes it as <c>void*</c> and fills its 36 bytes by that layout.
/// </remarks>
public static unsafe class Comunications_Wrapper
{
    #region Fields

    private const byte Fend = 0xC0;
    private const byte Fesc = 0xDB;
    private const byte Tfend = 0xDC;
    private const byte Tfesc = 0xDD;

    /// <summary>Callers give <see cref="Decode_Message"/> a buffer one byte shorter than this.</summary>
    private const int KissBufferSize = 4096;

    /// <summary>The header: <c>ROI_Packet</c> up to its <c>crc</c> field.</summary>
    private const int HeaderSize = 32;

    private const int CrcSize = 4;

    /// <summary>The bytes a caller of <see cref="Generate_Command"/> leaves beyond the payload for the framing.</summary>
    private const int FramingReserve = 100;

    private const int LengthOffset = 0;
    private const int SourceOffset = 4;
    private const int TargetOffset = 8;
    private const int SequenceOffset = 12;
    private const int CommandOffset = 16;
    private const int SubtypeOffset = 20;

    [ThreadStatic]
    private static KissDecoder? _decoder;

    private static int _sequence;

    #endregion Fields

    #region Public methods

    /// <summary>The size of the decoding buffer; callers pass <see cref="Decode_Message"/> one of this size − 1.</summary>
    public static int Get_Kiss_Buffer_Size() => KissBufferSize;

    /// <summary>
    /// Feeds received bytes to this thread's KISS decoder. The decoded packet is handed back through
    /// <paramref name="data"/> in pieces of at most <see cref="Get_Kiss_Buffer_Size"/> − 1 bytes.
    /// </summary>
    /// <param name="data">The received bytes; overwritten with decoded bytes when the result is not 0.</param>
    /// <param name="length">How many bytes to feed; the app feeds one at a time.</param>
    /// <returns>
    /// 0 while no packet is complete; −1 when the buffer is full: <paramref name="data"/> then holds a full piece and
    /// the byte was not taken, so the caller feeds it again; otherwise the packet's total length, with its last piece
    /// in <paramref name="data"/>. Bytes after the one that gave a non-zero result are not taken.
    /// </returns>
    public static int Decode_Message(byte* data, int length) =>
        (_decoder ??= new KissDecoder()).Decode(data, length);

    /// <summary>
    /// Reads a decoded packet's header and CRC into <paramref name="packet"/>, an <c>ROI_Packet</c>. A packet that is
    /// too short or whose CRC does not match is left all zero, which the app's command tree ignores.
    /// </summary>
    /// <param name="data">The decoded packet.</param>
    /// <param name="receiverAddress">The receiver's address; the kernel link is point to point, so it filters nothing.</param>
    /// <param name="packet">The <c>ROI_Packet</c> to fill.</param>
    /// <param name="length">The packet's length as <see cref="Decode_Message"/> returned it.</param>
    public static void Parse_TCP_IP_Commands(byte* data, int receiverAddress, void* packet, int length)
    {
        var target = new Span<byte>(packet, HeaderSize + CrcSize);
        target.Clear();
        if (length < HeaderSize + CrcSize)
        {
            return;
        }

        var frame = new ReadOnlySpan<byte>(data, length);
        if (BinaryPrimitives.ReadUInt32LittleEndian(frame[^CrcSize..]) != Crc32.HashToUInt32(frame[..^CrcSize]))
        {
            return;
        }

        frame[..HeaderSize].CopyTo(target);
        frame[^CrcSize..].CopyTo(target[HeaderSize..]);
    }

    /// <summary>
    /// Turns the payload at the start of <paramref name="buffer"/> into a KISS-framed packet in place; the rest of the
    /// buffer is cleared. The buffer must hold <paramref name="length"/> + 100 bytes.
    /// </summary>
    /// <param name="sourceAddress">The sender's address.</param>
    /// <param name="targetAddress">The receiver's address.</param>
    /// <param name="command">The <c>COMMAND</c> value.</param>
    /// <param name="subtype">The <c>SUBTYPE</c> value.</param>
    /// <param name="buffer">The payload, then room for the framing.</param>
    /// <param name="length">The payload's length.</param>
    /// <exception cref="InvalidOperationException">The escaped packet does not fit the buffer.</exception>
    public static void Generate_Command(int sourceAddress, int targetAddress, int command, int subtype, byte* buffer, int length)
    {
        var packet = new byte[HeaderSize + length + CrcSize];
        var span = packet.AsSpan();
        BinaryPrimitives.WriteUInt32LittleEndian(span[LengthOffset..], (uint)packet.Length);
        BinaryPrimitives.WriteInt32LittleEndian(span[SourceOffset..], sourceAddress);
        BinaryPrimitives.WriteInt32LittleEndian(span[TargetOffset..], targetAddress);
        BinaryPrimitives.WriteUInt16LittleEndian(span[SequenceOffset..], (ushort)Interlocked.Increment(ref _sequence));
        BinaryPrimitives.WriteInt32LittleEndian(span[CommandOffset..], command);
        BinaryPrimitives.WriteInt32LittleEndian(span[SubtypeOffset..], subtype);
        new ReadOnlySpan<byte>(buffer, length).CopyTo(span[HeaderSize..]);
        BinaryPrimitives.WriteUInt32LittleEndian(span[^CrcSize..], Crc32.HashToUInt32(span[..^CrcSize]));

        var framed = new List<byte>(packet.Length + 2) { Fend };
        foreach (var value in packet)
        {
            switch (value)
            {
                case Fend:
                    framed.Add(Fesc);
                    framed.Add(Tfend);
                    break;
                case Fesc:
                    framed.Add(Fesc);
                    framed.Add(Tfesc);
                    break;
                default:
                    framed.Add(value);
                    break;
            }
        }

        framed.Add(Fend);

        var output = new Span<byte>(buffer, length + FramingReserve);
        if (framed.Count > output.Length)
        {
            throw new InvalidOperationException(
                $"The framed packet needs {framed.Count} bytes but the buffer holds {output.Length}.");
        }

        output.Clear();
        framed.ToArray().CopyTo(output);
    }

    #endregion Public methods

    #region Nested types

    /// <summary>The state of one receiving thread's KISS decoding.</summary>
    private sealed class KissDecoder
    {
        private readonly byte[] _piece = new byte[KissBufferSize - 1];
        private int _count;
        private int _handedOn;
        private bool _inFrame;
        private bool _escaped;

        /// <summary>See <see cref="Decode_Message"/>.</summary>
        public int Decode(byte* data, int length)
        {
            var input = new ReadOnlySpan<byte>(data, length).ToArray();
            var output = new Span<byte>(data, _piece.Length);
            foreach (var received in input)
            {
                if (!_inFrame)
                {
                    _inFrame = received == Fend;
                    continue;
                }

                if (received == Fend)
                {
                    if (_handedOn + _count == 0)
                    {
                        continue;
                    }

                    _piece.AsSpan(0, _count).CopyTo(output);
                    var packetLength = _handedOn + _count;
                    (_count, _handedOn, _inFrame, _escaped) = (0, 0, false, false);
                    return packetLength;
                }

                if (_count == _piece.Length)
                {
                    _piece.CopyTo(output);
                    _handedOn += _count;
                    _count = 0;
                    return -1;
                }

                if (received == Fesc)
                {
                    _escaped = true;
                    continue;
                }

                _piece[_count++] = !_escaped ? received : received switch
                {
                    Tfend => Fend,
                    Tfesc => Fesc,
                    _ => received
                };
                _escaped = false;
            }

            return 0;
        }
    }

    #endregion Nested types
}
