/*
 * Exchanges framed messages with a tag's mailbox through an INfcVService, and wraps a caller's NFC
 * task in retries. A frame is the payload followed by its CRC32, sent in chunks of at most 100
 * bytes. Each chunk is preceded by a header byte whose bit 0 marks the first chunk and bit 1 the
 * last. Receiving polls the REG_DYN_MB_CTRL register until a message waits, reads its length and
 * then its bytes, joins the chunks and checks the CRC. Every loop checks IsCancelling, which
 * Cancel sets and only ExecuteNfcTaskAsync clears, so a cancel makes reads return empty arrays and
 * makes sends stop.
 */
using Force.Crc32;
using DraraRen.Base;
using DraraRen.Interfaces;

namespace DraraRen.Services;

public class St25dvProcessorService : ISt25dvProcessorService
{
    /// <summary>
    /// Payload for commands that take no parameters.
    /// </summary>
    private static readonly byte[] NO_PARAMS = [];

    /// <summary>
    /// Frame bytes per chunk; each written message is one header byte plus up to this many bytes.
    /// </summary>
    private static readonly int CHUNK_SIZE = 100;
    private static readonly string TAG = "St25dvProcessor";
    /// <summary>
    /// Fixed value that the CRC32 of a whole received frame, trailing CRC bytes included, must
    /// equal.
    /// </summary>
    private const long CRC32_CORRECT = 558161692;

    private readonly INfcVService _nfcService;
    private IProcessorReportInterface? _processorInterface;

    public bool IsCancelling { get; private set; }

    public int UsedTries { get; private set; }

    /// <summary>
    /// Milliseconds to sleep between register polls and between received chunks; 150 by default.
    /// </summary>
    public int ChunkDelay { get; set; }

    /// <summary>
    /// Register polls per chunk before reading or sending goes ahead anyway; 3 by default.
    /// </summary>
    public int MaxChunkTries { get; set; }

    public St25dvProcessorService(INfcVService nfcVService)
    {
        this._nfcService = nfcVService;
        ChunkDelay = 150;
        MaxChunkTries = 3;
    }

    public void BreakAllAndCancel()
    {
        Cancel();
        _nfcService.BreakAll();
    }

    public void Cancel()
    {
        IsCancelling = true;
        _nfcService.Cancel();
    }

    /// <summary>
    /// Returns true on success, null when cancelled even if the task finished, and false when
    /// maxRetries is below 1 so that no try runs. Each try connects and runs the task. A failure
    /// disconnects and is rethrown on the last try or when it is a SkipRetryException; otherwise
    /// the next try follows. Example: with maxRetries 3, failures on tries 1 and 2 and success on
    /// try 3 return true with UsedTries 3. The service is closed in every case.
    /// </summary>
    public async Task<bool?> ExecuteNfcTaskAsync(Func<Task> nfcTaskToExecute, IProcessorReportInterface processorInterface, int maxRetries)
    {
        Log.NFC.i([nameof(ExecuteNfcTaskAsync) + ".Start"]);

        bool? success = false;
        IsCancelling = false;
        _processorInterface = processorInterface;
        _processorInterface?.SendMsg(ProcessState.Started);
        _nfcService.Step1Text = _processorInterface.OsUIStep1Text;
        _nfcService.Step2Text = _processorInterface.OsUIStep2Text;
        _nfcService.StepSuccessText = _processorInterface.OsUIStepSuccessText;
        try
        {
            await _nfcService.OpenAsync();

            if (!IsCancelling)
            {
                _processorInterface?.SendMsg(ProcessState.TagFound);
            }

            int retry = 1;
            while (retry <= maxRetries && success != true)
            {
                if (IsCancelling)
                {
                    break;
                }
                try
                {
                    UsedTries = retry;
                    Log.NFC.i([$"Start {retry} try..."]);
                    await _nfcService.ConnectAsync();

                    await nfcTaskToExecute();

                    success = true;
                }
                catch (Exception exception)
                {
                    await _nfcService.DisconnectAsync();
                    Log.NFC.w([TAG, "Retry", exception]);
                    Log.NFC.w([TAG, exception.StackTrace]);
                    if (retry == maxRetries || exception is SkipRetryException)
                    {
                        throw;
                    }
                }

                // The one-second pause also follows a successful try, before the loop ends.
                Thread.Sleep(1000);
                retry++;
            }
            if (IsCancelling)
            {
                success = null;
                _processorInterface?.SendMsg(ProcessState.Canceled);
                Log.NFC.i(["CANCELED!"]);
            }
            else
            {
                if (success == true)
                {
                    _processorInterface?.SendMsg(ProcessState.Finished);
                    Log.Communication.i(["SUCCESS!"]);
                }
            }
        }
        catch (Exception exception)
        {
            Log.Communication.i([TAG, "FAILED", exception]);
            // Any escaping exception, including those rethrown from the loop, is reported to the
            // OS before it reaches the caller.
            await _nfcService.ReportFailureToOS(exception.Message);
            throw;
        }
        finally
        {
            await _nfcService.CloseAsync();
            Log.NFC.i([nameof(ExecuteNfcTaskAsync) + ".End"]);
        }
        return success;
    }

    public async Task EnableMailboxAsync()
    {
        // Only IOException is caught and logged; other exceptions reach the caller.
        try
        {
            await SetDynRegisterAsync(St25dvHelper.REG_DYN_MB_CTRL, St25dvHelper.DYN_REG_MB_CTRL_EN);
        }
        catch (IOException exception)
        {
            Log.NFC.i([TAG, "Cannot enable mailbox, ignore", exception]);
        }
    }

    public async Task ClearMailboxAsync()
    {
        byte regValue = await GetDynRegisterAsync(St25dvHelper.REG_DYN_MB_CTRL);
        St25dvHelper.DumpDynMbCtrl(regValue);
        // With no waiting host message there is nothing to drain; otherwise the whole message is
        // read and discarded to empty the mailbox.
        if (!St25dvHelper.AreBitsSet(regValue, St25dvHelper.DYN_REG_MB_CTRL_HOST_PUT_MSG))
        {
            Log.NFC.d(["    DYN_REG_MB_CTRL_HOST_PUT_MSG => set"]);
            return;
        }
        int len = await GetMessageLengthAsync();
        if (len != 0)
        {
            await GetMessageAsync(0, len);
        }
    }

    public async Task<byte[]> FetchAck(DateTime deadlineMs)
    {
        var res = await FetchFrameAsync(deadlineMs);
        return res;
    }

    /// <summary>
    /// Returns an empty array on cancel and null when no chunk arrived.
    /// </summary>
    private async Task<byte[]?> FetchFrameAsync(DateTime deadlineMs)
    {
        for (; ; )
        {
            if (IsCancelling)
            {
                return new byte[0];
            }

            var res = await FetchRawFrameAsync(deadlineMs);
            // A frame made of a single '@' byte is dropped, and the next frame is read.
            if (res != null && res.Length == 1 && res[0] == (byte)'@')
            {
                continue;
            }
            return res;
        }
    }

    private async Task<byte[]?> FetchRawFrameAsync(DateTime deadlineMs)
    {
        // Receive buffer of 24 KiB for the joined chunk payloads, without their header bytes.
        ByteArray frame = ByteArray.allocate(24 * 1024);
        for (; ; )
        {
            if (IsCancelling)
            {
                return new byte[0];
            }
            byte[]? chunk = await FetchMessageAsync(deadlineMs);
            if (chunk == null || chunk.Length < 1)
            {
                return null;
            }

            byte header = chunk[0];
            // A new frame must start with a chunk whose header has bit 0 set.
            if (frame.position() == 0 && (header & 0x01) == 0)
            {
                throw new NfcException("Not first chunk");
            }
            frame.add(chunk, 1, chunk.Length - 1);
            if ((header & 0x2) != 0)
            {
                break;
            }
            Thread.Sleep(ChunkDelay);
        }
        // At least the four CRC bytes must have arrived.
        if (frame.position() < 4) throw new NfcException("Wrong frame Length");

        // CRC32 check
        var crc = Crc32Algorithm.Compute(frame.array(), 0, frame.position());
        // The CRC covers the joined payload including its last four bytes, which are then cut off
        // the returned data.
        if (crc != CRC32_CORRECT) throw new NfcException("Wrong frame CRC");
        return Utils.ArrayCopyOf(frame.array(), frame.position() - 4);
    }

    private async Task<byte[]?> FetchMessageAsync(DateTime deadlineTime)
    {

        // Polls at most MaxChunkTries times for the HOST_PUT_MSG or HOST_MISS_MSG bit, then reads
        // the length and message either way; the deadline is compared with DateTime.UtcNow, so it
        // must be a UTC time.
        int tries = 0;
        while (tries < MaxChunkTries)
        {
            if (IsCancelling)
            {
                return new byte[0];
            }
            if (DateTime.UtcNow > deadlineTime)
            {
                throw new NfcException("Timeout");
            }
            byte regValue = await GetDynRegisterAsync(St25dvHelper.REG_DYN_MB_CTRL);
            St25dvHelper.DumpDynMbCtrl(regValue);
            if (St25dvHelper.AreBitsSet(regValue, St25dvHelper.DYN_REG_MB_CTRL_HOST_PUT_MSG) ||
                St25dvHelper.AreBitsSet(regValue, St25dvHelper.DYN_REG_MB_CTRL_HOST_MISS_MSG))
            {
                break;
            }
            Thread.Sleep(ChunkDelay);
            tries++;
        }
        int len = await GetMessageLengthAsync();
        if (len == 0)
        {
            return null;
        }
        byte[] chunk = await GetMessageAsync(0, len);
        return chunk;
    }

    public async Task SendFrameAsync(byte[] data, DateTime deadlineTime)
    {
        // Example: a 196-byte payload makes a 200-byte frame, sent as two 101-byte messages with
        // headers 0x01 and 0x02; a frame of 100 bytes or fewer goes as one message with header
        // 0x03.
        ByteArray frame = ByteArray.allocate(data.Length + 4);
        frame.add(data);
        //CRC32 calc
        var crc = Crc32Algorithm.Compute(data);
        frame.addUint32(crc);

        // write out chunks
        byte[] bufFrame = frame.array();
        int offset = 0;
        while (offset < bufFrame.Length)
        {
            if (IsCancelling)
            {
                return;
            }
            if (offset > 0)
            {
                // Every chunk after the first waits for the RF_PUT_MSG bit to clear, or for the
                // tries to run out, before it is written.
                await WaitChunkSent(deadlineTime);
            }
            int chunkLen = Math.Min(CHUNK_SIZE, bufFrame.Length - offset);
            byte[] chunk = new byte[1 + chunkLen];
            byte header = 0;
            if (offset == 0) header |= 0x1;
            if (offset + CHUNK_SIZE >= bufFrame.Length) header |= 0x2;
            chunk[0] = header;
            Buffer.BlockCopy(bufFrame, offset, chunk, 1, chunkLen);
            await WriteMessageAsync(chunk);
            offset += CHUNK_SIZE;
        }
    }

    /// <summary>
    /// Sleeps ChunkDelay before each read of the register and stops once RF_PUT_MSG is clear. When
    /// MaxChunkTries runs out it returns without error; only the deadline throws.
    /// </summary>
    private async Task WaitChunkSent(DateTime deadlineTime)
    {
        int tries = 0;
        while (tries < MaxChunkTries)
        {
            if (IsCancelling)
            {
                return;
            }
            if (DateTime.UtcNow > deadlineTime)
            {
                throw new NfcException("Timeout");
            }
            Thread.Sleep(ChunkDelay);
            byte resp = await GetDynRegisterAsync(St25dvHelper.REG_DYN_MB_CTRL);
            St25dvHelper.DumpDynMbCtrl(resp);
            if (!St25dvHelper.AreBitsSet(resp, St25dvHelper.DYN_REG_MB_CTRL_RF_PUT_MSG))
            {
                Log.NFC.d(["    DYN_REG_MB_CTRL_RF_PUT_MSG => set"]);
                break;
            }
            tries++;
        }
        Log.NFC.d([TAG, "waitChunkSent done"]);
    }

    /// <summary>
    /// With a status byte, the reply must be status plus value, two bytes, and is checked for
    /// errors; without one, the first byte is taken as the value unchecked.
    /// </summary>
    private async Task<byte> GetDynRegisterAsync(byte reg)
    {
        Log.NFC.d(["CMD_READ_DYN_CONFIGURATION SEND: ", new byte[] { reg }.toHex()]);
        var respArray = await TransceiveAsync(St25dvHelper.flagAdd, St25dvHelper.CMD_READ_DYN_CONFIGURATION, new byte[] { reg });
        Log.NFC.d(["CMD_READ_DYN_CONFIGURATION RESP: ", respArray.toHex()]);
        if (_nfcService.SentStatusByteInResult)
        {
            St25dvHelper.CheckResp(respArray, 2);
            return respArray[1];
        }
        else
        {
            return respArray[0];
        }
    }

    private async Task SetDynRegisterAsync(byte reg, byte value)
    {
        Log.NFC.d(["CMD_WRITE_DYN_CONFIGURATION SEND: ", new byte[] { reg, value }.toHex()]);
        var respArray = await TransceiveAsync(St25dvHelper.flagAdd, St25dvHelper.CMD_WRITE_DYN_CONFIGURATION, [reg, value]);
        Log.NFC.d(["CMD_WRITE_DYN_CONFIGURATION RESP: ", respArray.toHex()]);
        if (_nfcService.SentStatusByteInResult)
        {
            St25dvHelper.CheckResp(respArray, 1);
        }
    }

    private async Task<int> GetMessageLengthAsync()
    {
        Log.NFC.d(["CMD_READ_MESSAGE_Length SEND"]);
        var respArray = await TransceiveAsync(St25dvHelper.flagAdd, St25dvHelper.CMD_READ_MESSAGE_Length, NO_PARAMS);
        Log.NFC.d(["CMD_READ_MESSAGE_Length RESP: ", respArray.toHex()]);
        if (_nfcService.SentStatusByteInResult)
        {
            St25dvHelper.CheckResp(respArray, 2);
            // The register holds the length minus one, so a value of 0 means 1 byte and 255 means
            // 256; the result is always 1 to 256.
            return St25dvHelper.ByteToInt(respArray[1]) + 1;
        }
        else
        {
            return St25dvHelper.ByteToInt(respArray[0]) + 1;
        }
    }

    private async Task<byte[]> GetMessageAsync(byte pos, int len)
    {
        // The length goes out as len - 1 in one byte, so at most 256 fits; with a status byte, the
        // reply is 1 + len bytes and the status is stripped.
        if (len > 256)
        {
            throw new NfcException("Wrong message Length");
        }
        Log.NFC.d(["CMD_READ_MESSAGE SEND pos=", pos, " len=", len]);
        var respArray = await TransceiveAsync(St25dvHelper.flagAdd, St25dvHelper.CMD_READ_MESSAGE, new byte[] { pos, (byte)(len - 1) });
        Log.NFC.d(["CMD_READ_MESSAGE RESP=", respArray.toHex()]);
        if (_nfcService.SentStatusByteInResult)
        {
            St25dvHelper.CheckResp(respArray, 1 + len);
            return Utils.ArrayCopyOfRange(respArray, 1, respArray.Length);
        }
        else
        {
            St25dvHelper.CheckRespLength(respArray, len);
            return Utils.ArrayCopyOfRange(respArray, 0, respArray.Length);
        }
    }

    private async Task WriteMessageAsync(byte[] message)
    {
        if (message.Length == 0 || message.Length > 256)
        {
            throw new NfcException("Wrong message Length");
        }
        var data = new byte[1 + message.Length];
        // The first byte is the message length minus one: a 101-byte chunk sends 100, followed by
        // the chunk itself.
        data[0] = (byte)(message.Length - 1);
        Buffer.BlockCopy(message, 0, data, 1, message.Length);
        Log.NFC.d(["CMD_WRITE_MESSAGE SEND: ", data.toHex()]);
        var respArray = await TransceiveAsync(St25dvHelper.flagAdd, St25dvHelper.CMD_WRITE_MESSAGE, data);
        Log.NFC.d(["CMD_WRITE_MESSAGE RESP: ", respArray.toHex()]);
        if (_nfcService.SentStatusByteInResult)
        {
            St25dvHelper.CheckResp(respArray, 1);
        }
    }

    /// <summary>
    /// Passes the flags, command and payload to the NFC service unchanged.
    /// </summary>
    private async Task<byte[]> TransceiveAsync(byte flagAdd, byte cmd, byte[] data)
    {
        var byteArray = await _nfcService.TransmitAsync(flagAdd, cmd, data);
        return byteArray;
    }

    public Task ReportSuccessToOS()
    {
        return _nfcService.ReportSuccess();
    }

    public Task ReportFailureToOS(string message)
    {
        return _nfcService.ReportFailureToOS(message);
    }
}
