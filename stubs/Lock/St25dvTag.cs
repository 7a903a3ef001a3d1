// Stand-in for a lock's NFC-V tag, an ST25DV: an 8-byte id, the dynamic mailbox control register
// and a one-message mailbox, answering the ISO 15693 commands the phone sends. Behind it a lock
// processor (TaLock, VertoLock) takes each complete frame from the mailbox and puts its answer
// back, chunk by chunk, in the frame layout of the app's St25dvProcessorService.
using System.Security.Cryptography;
using Android.Nfc;
using Force.Crc32;

namespace Lock;

public interface ILockProcessor
{
    /// <summary>The answer to one request frame (CRC removed), or null for none.</summary>
    byte[] Process(byte[] request);
}

public class St25dvTag
{
    private const byte MB_EN = 0x01;
    private const byte HOST_PUT_MSG = 0x02;
    private const byte RF_PUT_MSG = 0x04;
    private const int ChunkSize = 100;
    private static readonly byte[] Ok = [0x00];
    private static readonly byte[] Unavailable = [0x01, 0x10];

    private readonly ILockProcessor _processor;
    private readonly Queue<byte[]> _answerChunks = new();
    private readonly List<byte> _request = new();
    private byte _mbCtrl;
    private byte[] _mailbox;

    public St25dvTag(ILockProcessor processor)
    {
        _processor = processor;
    }

    public byte[] Id { get; } = RandomNumberGenerator.GetBytes(8);

    /// <summary>Every command frame the phone sent, oldest first.</summary>
    public List<byte[]> ReceivedCommands { get; } = new();

    /// <summary>The tag as the phone sees it when the lock is held to it.</summary>
    public Tag CreateTag() => new Tag(Id, Transceive);

    public byte[] Transceive(byte[] frame)
    {
        lock (this)
        {
            ReceivedCommands.Add(frame);
            byte command = frame[1];
            int parameters = 2 + ((command & 0x80) != 0 ? 1 : 0) + 8;
            if (frame[0] != 0x22 || !frame.AsSpan(parameters - 8, 8).SequenceEqual(Id))
                return null;
            byte[] args = frame[parameters..];
            switch (command)
            {
                case 0xAD:
                    return [0x00, _mbCtrl];
                case 0xAE:
                    _mbCtrl = (byte)(args[1] & MB_EN);
                    _mailbox = null;
                    _answerChunks.Clear();
                    _request.Clear();
                    return Ok;
                case 0xAB:
                    return _mailbox == null ? Unavailable : [0x00, (byte)(_mailbox.Length - 1)];
                case 0xAC:
                    return ReadMessage(args[0], args[1] + 1);
                case 0xAA:
                    if ((_mbCtrl & MB_EN) == 0 || _mailbox != null)
                        return Unavailable;
                    _mailbox = args[1..(args[0] + 2)];
                    _mbCtrl |= RF_PUT_MSG;
                    TakeRequestChunk();
                    return Ok;
                default:
                    return [0x01, 0x01];
            }
        }
    }

    private byte[] ReadMessage(int pointer, int length)
    {
        if (_mailbox == null || pointer + length > _mailbox.Length)
            return Unavailable;
        byte[] answer = [0x00, .. _mailbox.AsSpan(pointer, length)];
        if ((_mbCtrl & HOST_PUT_MSG) != 0 && pointer + length == _mailbox.Length)
        {
            _mailbox = null;
            _mbCtrl &= unchecked((byte)~HOST_PUT_MSG);
            PutAnswerChunk();
        }
        return answer;
    }

    /// <summary>The lock takes the phone's chunk; a last chunk completes a frame, which is answered.</summary>
    private void TakeRequestChunk()
    {
        byte[] chunk = _mailbox;
        _mailbox = null;
        _mbCtrl &= unchecked((byte)~RF_PUT_MSG);
        if ((chunk[0] & 0x01) != 0)
            _request.Clear();
        _request.AddRange(chunk[1..]);
        if ((chunk[0] & 0x02) == 0 || _request.Count < 4)
            return;
        byte[] frame = _request.ToArray();
        byte[] payload = frame[..^4];
        if (BitConverter.ToUInt32(frame, frame.Length - 4) != Crc32Algorithm.Compute(payload))
            return;
        byte[] answer = _processor.Process(payload);
        if (answer == null)
            return;
        byte[] answerFrame = [.. answer, .. BitConverter.GetBytes(Crc32Algorithm.Compute(answer))];
        for (int offset = 0; offset < answerFrame.Length; offset += ChunkSize)
        {
            byte header = (byte)((offset == 0 ? 0x01 : 0) | (offset + ChunkSize >= answerFrame.Length ? 0x02 : 0));
            _answerChunks.Enqueue([header, .. answerFrame.Skip(offset).Take(ChunkSize)]);
        }
        PutAnswerChunk();
    }

    private void PutAnswerChunk()
    {
        if (_answerChunks.Count == 0)
            return;
        _mailbox = _answerChunks.Dequeue();
        _mbCtrl |= HOST_PUT_MSG;
    }
}
