/*
 * Drives a lock over the ST25 mailbox. Each public operation runs inside one semaphore-guarded
 * slot, opens a transport session and polls the status packet until the charge is high enough. It
 * then switches to a config or admin session to send one request and parse its reply. Every
 * exchange follows the same pattern: build a packet from the session context, send it with a
 * shared deadline, pause, fetch the acknowledgement, reject an echo of the request, and parse the
 * reply into the context. Cancel raises a flag that the steps check between awaits, so an
 * operation returns early with whatever the context holds.
 */
using System.Diagnostics;
using DraraRen.Base;
using DraraRen.Interfaces;
using DraraRen.Model;
using DraraRen.Services.Protocol;

namespace DraraRen.Services;

public class NfcVertoLockService : INfcVertoLockService
{
    /// <summary>
    /// Fixed once at the start of each operation and passed to every send and fetch of that
    /// operation, including all status polls.
    /// </summary>
    public const long COMMUNICATION_TIMEOUT_MS = 10000;    
    /// <summary>
    /// Wait before any NFC traffic at the start of each operation's delegate.
    /// </summary>
    public const int INIT_DELAY = 700;
    /// <summary>
    /// Pause after the mailbox is cleared and after each frame is sent, before the acknowledgement
    /// is fetched.
    /// </summary>
    public const int MAILBOX_BREATHER = 250;
    /// <summary>
    /// Pause between status polls in StartSession; with at most 10 extra polls, the loop spends at
    /// least 3500 ms in pauses when the charge never reaches 98.
    /// </summary>
    public const int STATUS_LOOP_PAUSE = 350;
    public const int CHUNK_DELAY = 100;
   
    /// <summary>
    /// Default retry count handed through to the ST25 layer's ExecuteNfcTaskAsync.
    /// </summary>
    public const int MaximumRetries = 3;

    private ISt25dvProcessorService _st25Service;
    /// <summary>
    /// Admits one operation at a time; it is acquired and released only in
    /// ExecuteTaskSynchronizedAsync.
    /// </summary>
    private readonly SemaphoreSlim _sync = new SemaphoreSlim(1, 1);    
    private Stopwatch _stopwatch;
    /// <summary>
    /// Set by Cancel and reset to false once the next operation holds the semaphore; the operations
    /// check it between steps and return early rather than throwing.
    /// </summary>
    public bool IsCancelling { get; private set; }

    public void Cancel()
    {
        // Forwards the cancellation to the ST25 layer, then raises the flag that the session steps
        // poll.
        _st25Service.Cancel();
        IsCancelling = true;
    }

    public NfcVertoLockService(ISt25dvProcessorService st25Service)
    {
        _st25Service = st25Service;
        // Chunk pacing and per-chunk tries are set once on the shared ST25 service and apply to
        // every later frame.
        _st25Service.ChunkDelay = CHUNK_DELAY;
        _st25Service.MaxChunkTries = 10;
        _stopwatch = new Stopwatch();
    }

    public async Task<NfcVertoLockResultInfo> SendCommandAsync(CommandType commandType, ProfileData profileData, IProcessorReportInterface processorInterface)
    {
        // Assigned inside the delegate so it can be read after the synchronized run; it stays null
        // if the delegate never ran, which CreateResultInfo turns into error code -1.
        VertoSessionContext context = null;
        await ExecuteTaskSynchronizedAsync(async () =>
        {
            context = new VertoSessionContext(profileData)
            {
                CommandType = commandType,
            };

            // Toggle runs as an installation test: it uses the default transport key, parses
            // status as an initial configuration, opens a config session instead of an admin
            // session and skips the project check.
            bool installationTest = commandType == CommandType.Toggle;
            // With None only the status is read: StartSession returns after the first poll and no
            // 0x02 request is sent.
            bool ignoreUnknown = context.CommandType == CommandType.None;
            await Task.Delay(NfcVertoLockService.INIT_DELAY);
            try
            {
                var deadlineTime = DateTime.UtcNow.AddMilliseconds(NfcVertoLockService.COMMUNICATION_TIMEOUT_MS);

                if (installationTest)
                {
                    context.TransportKey = VertoSessionContext.DEFAULT_TRANSPORT_KEY;
                }

                await StartSession(processorInterface, context, deadlineTime, installationTest, ignoreUnknown);

                // Status parsing stores the device error code in the context; a code of 0x10 or
                // above ends the operation here after the result is reported to the OS.
                if (context.ErrorCode >= 0x10)
                {
                    await ReportResultToOS(context);
                    return;
                }

                // The transport session used for status polling is replaced before the command
                // packet is built.
                if (installationTest)
                {
                    context.StartConfigSession();
                }
                else
                {
                    context.StartAdminSession();
                }

                if (!ignoreUnknown)
                {
                    // Outside the installation test the lock must belong to the profile's project;
                    // a mismatch throws, is logged in the catch and rethrown.
                    if (!installationTest
                        && context.ProjectId != profileData.UserCode)
                    {
                        throw new TaException("Wrong Project: '" + context.ProjectId + "'");
                    }

                    if (IsCancelling)
                    {
                        return;
                    }

                    // Revision sent with the command is the lock's config counter, one higher for
                    // normal commands: counter 7 sends 8, while the installation test sends 7
                    // unchanged.
                    uint revision = context.ConfigCounter;
                    if (!installationTest)
                    {
                        ++revision;
                    }
                    byte[] requestBytes = Packet0x02Command.Create(context,
                        revision, context.CommandType);
                    Log.Communication.i("Send Request 0x02: Length=", requestBytes.Length, " Data=", requestBytes.toHex());

                    await _st25Service.SendFrameAsync(requestBytes, deadlineTime);
                    await Task.Delay(MAILBOX_BREATHER);
                    if (IsCancelling)
                    {
                        return;
                    }

                    Log.Communication.i("Receive Response...");
                    byte[] fetchedAck = await _st25Service.FetchAck(deadlineTime);
                    // A reply equal to the request bytes is rejected as a communication error
                    // instead of being parsed.
                    if (fetchedAck.SequenceEqual(requestBytes))
                    {
                        throw new CommunicationException("response is same as request");
                    }

                    Log.Communication.i("Complete Response 0x02: Length=", fetchedAck.Length, " Data=", fetchedAck.toHex());
                    // The last argument matches the request type, 2 here and 1 after a 0x01
                    // request.
                    Packet0x8XDefaultResponse.ReadResponse(context, fetchedAck, 2);
                    Log.Communication.i("chargeStatus:", context.ChargeStatus, "%, supplyVoltage:", context.SupplyVoltage, "mV");
                }

                // Reached both by the status-only read and by a completed command, so the OS is
                // told success or failure in either case.
                await ReportResultToOS(context);
            }
            catch (Exception exception)
            {
                Log.Communication.e(exception);
                // Rethrown after logging so the ST25 layer's task runner sees the failure.
                throw;
            }
            finally
            {
                if (IsCancelling) { Log.Communication.d("Cancelling"); }
            }
        }, processorInterface);
        // Built after the semaphore is released, from whatever state the context reached,
        // including an early return on cancel.
        return CreateResultInfo(context);
    }

    public async Task<NfcVertoLockResultInfo> SendProfileDataAsync(ProfileData profileData, IProcessorReportInterface processorInterface)
    {
        VertoSessionContext context = null;
        await ExecuteTaskSynchronizedAsync(async () =>
        {
            context = new VertoSessionContext(profileData);
            await Task.Delay(NfcVertoLockService.INIT_DELAY);
            try
            {
                var deadlineTime = DateTime.UtcNow.AddMilliseconds(NfcVertoLockService.COMMUNICATION_TIMEOUT_MS);

                // Initial provisioning always starts from the default transport key and parses
                // status as an initial configuration.
                context.TransportKey = VertoSessionContext.DEFAULT_TRANSPORT_KEY;
                await StartSession(processorInterface, context, deadlineTime, true, false);

                if (context.ErrorCode >= 0x10)
                {
                    await ReportResultToOS(context);
                    return;
                }

                context.StartConfigSession();
                // Applied after the config session starts and before the 0x01 packet is built from
                // the context.
                context.SetNewTransportKey();

                if (IsCancelling)
                {
                    return;
                }

                // Counter and revision are both 1 for the first configuration;
                // SendManualProfileDataAsync instead derives them from the lock's status.
                byte[] requestBytes = Packet0x01Config.Create(context, 1, 1);
                Log.Communication.i("Send Request 0x01: Length=", requestBytes.Length, " Data=", requestBytes.toHex());
                await _st25Service.SendFrameAsync(requestBytes, deadlineTime);

                await Task.Delay(MAILBOX_BREATHER);
                if (IsCancelling)
                {
                    return;
                }

                Log.Communication.i("Receive Response...");
                byte[] fetchedAck = await _st25Service.FetchAck(deadlineTime);
                if (fetchedAck.SequenceEqual(requestBytes))
                {
                    throw new CommunicationException("response is same as request");
                }

                // now change to new admin key
                context.SetNewAdminKey();
                // Restarted after the key change and before the response is parsed, so the parse
                // runs in the new admin session.
                context.StartAdminSession();

                Log.Communication.i("Complete Response 0x01: Length=", fetchedAck.Length, " Data=", fetchedAck.toHex());
                Packet0x8XDefaultResponse.ReadResponse(context, fetchedAck, 1);
                
                await ReportResultToOS(context);
            }
            catch (Exception exception)
            {
                Log.Communication.e(exception);
                throw;
            }
            finally
            {
                if (IsCancelling) { Log.Communication.d("Cancelling"); }
            }
        }, processorInterface);
        return CreateResultInfo(context);
    }

    public async Task<NfcVertoLockResultInfo> SendManualProfileDataAsync(ProfileData userProfileData, IProcessorReportInterface processorInterface)
    {
        VertoSessionContext context = null;
        await ExecuteTaskSynchronizedAsync(async () =>
        {
            context = new VertoSessionContext(userProfileData);
            await Task.Delay(NfcVertoLockService.INIT_DELAY);
            try
            {
                Log.Communication.i("Start SendManuellProfileDataAsync...");
                var deadlineTime = DateTime.UtcNow.AddMilliseconds(NfcVertoLockService.COMMUNICATION_TIMEOUT_MS);

                // Unlike initial provisioning, the transport key is not set to the default and
                // status is parsed as for a configured lock.
                await StartSession(processorInterface, context, deadlineTime, false, false);

                if (context.ErrorCode >= 0x10)
                {
                    await ReportResultToOS(context);
                    return;
                }

                // The project check here applies to every call, with no installation-test
                // exception.
                if (context.ProjectId != userProfileData.UserCode)
                {
                    throw new TaException("Wrong Project: '" + context.ProjectId + "'");
                }

                context.StartAdminSession();
                if (IsCancelling)
                {
                    return;
                }

                // The credential revision rises by one only when the context's new mode differs
                // from the lock's current operating mode: revision 4 stays 4 for the same mode and
                // becomes 5 when it changes. The config counter always rises by one.
                uint revision = context.CredentialRevision;
                if (context.OperatingMode != context.GetNewMode())
                {
                    ++revision;
                }
                byte[] requestBytes = Packet0x01Config.CreateChanged(context, context.ConfigCounter + 1, revision);
                Log.Communication.i("Send Request 0x01: Length=", requestBytes.Length, " Data=", requestBytes.toHex());
                await _st25Service.SendFrameAsync(requestBytes, deadlineTime);

                await Task.Delay(MAILBOX_BREATHER);
                if (IsCancelling)
                {
                    return;
                }

                Log.Communication.i("Receive Response...");
                byte[] fetchedAck = await _st25Service.FetchAck(deadlineTime);
                if (fetchedAck.SequenceEqual(requestBytes))
                {
                    throw new CommunicationException("response is same as request");
                }

                // now change to new admin key
                context.SetNewAdminKey();
                // Same order as in SendProfileDataAsync: key change, new admin session, then
                // parsing of the reply.
                context.StartAdminSession();

                Log.Communication.i("Complete Response 0x01: Length=", fetchedAck.Length, " Data=", fetchedAck.toHex());
                Packet0x8XDefaultResponse.ReadResponse(context, fetchedAck, 1);

                await ReportResultToOS(context);
            }
            catch (Exception exception)
            {
                Log.Communication.e(exception);
                throw;
            }
            finally
            {
                if (IsCancelling) { Log.Communication.d("Cancelling"); }
            }
        }, processorInterface);

        return CreateResultInfo(context);
    }

    /// <summary>
    /// Waits up to 1 s for the previous exchange; if that fails it forces the ST25 layer to abort
    /// and waits again, and reports that NFC is in use when the lock was still not freed.
    /// </summary>
    private async Task ExecuteTaskSynchronizedAsync(Func<Task> nfcTaskToExecute, IProcessorReportInterface processorInterface, int retries = MaximumRetries)
    {
        bool gotLock;
        // In the worst case this waits 1000 + 3000 + 3000 = 7000 ms in total, forcing the ST25
        // layer to abort twice in between.
        gotLock = await _sync.WaitAsync(1000);
        if (!gotLock)
        {
            _st25Service.BreakAllAndCancel();
            gotLock = await _sync.WaitAsync(3000);
            if (!gotLock)
            {
                _st25Service.BreakAllAndCancel();
                gotLock = await _sync.WaitAsync(3000);
            }
        }

        if (gotLock)
        {
            Log.Base.d("ExecuteTaskSynchronizedAsync: Get: ", gotLock);
            try
            {
                // Cleared only once the lock is held, so a Cancel aimed at the previous operation
                // does not carry over to this one.
                IsCancelling = false;
                var executeNfcTaskAsync = await _st25Service.ExecuteNfcTaskAsync(nfcTaskToExecute, processorInterface, retries);
                if (executeNfcTaskAsync == null || IsCancelling) return;
            }
            finally
            {
                // Released on every way out of the task run, including exceptions, so later
                // operations can acquire it.
                _sync.Release();
                Log.Base.d("ExecuteTaskSynchronizedAsync: Release: ", _sync.CurrentCount);
            }
        }
        else
        {
            // The delegate never runs here, so the calling operation has no context.
            throw new NfcException(PrisaRiaResUi.Get("NFC_Error_CurrentlyInUse"));
        }
    }

    private async Task StartSession(IProcessorReportInterface processorInterface, VertoSessionContext context, DateTime deadlineTime, bool initialConfig, bool ignoreUnknown)
    {
        // Progress goes 30 then 40 here, 50 and 75 inside each status fetch, then the charge
        // status itself as a percentage.
        processorInterface.SendProgress(30);

        Log.Communication.i("EnableMailbox...");
        // The mailbox is enabled and cleared before the first status frame is sent.
        await _st25Service.EnableMailboxAsync();
        Log.Communication.i("ClearMailbox...");
        await _st25Service.ClearMailboxAsync();
        await Task.Delay(MAILBOX_BREATHER);
        processorInterface.SendProgress(40);

        // Status polling always runs in a transport session, whichever session the caller opens
        // afterwards.
        context.StartTransportSession();
        await FetchStatusAsync(processorInterface, context, deadlineTime, initialConfig, ignoreUnknown);

        // A status-only read stops after a single poll, without waiting for charge.
        if (IsCancelling | ignoreUnknown) return;

        processorInterface.SendProgress(context.ChargeStatus);

        // Polls again while the charge is below 98, at most 10 more times: readings of 90, 95 and
        // 99 stop after two repeats. The loop ends with the last reading even if it is still below
        // 98, and an error code of 0x10 or above breaks out early.
        for (int tries = 0; context.ChargeStatus < 98 && tries < 10; ++tries)
        {
            await Task.Delay(STATUS_LOOP_PAUSE);
            if (IsCancelling)
            {
                return;
            }

            await FetchStatusAsync(processorInterface, context, deadlineTime, initialConfig, ignoreUnknown);
            if (IsCancelling)
            {
                return;
            }

            processorInterface.SendProgress(context.ChargeStatus);

            if (context.ErrorCode >= 0x10)
            {
                break;
            }
        }
    }

    private async Task FetchStatusAsync(IProcessorReportInterface processorInterface, VertoSessionContext context, DateTime deadlineTime, bool initialConfig, bool ignoreHmac)
    {
        // Built from the current session in the context; StartSession opens the transport session
        // before the first call.
        byte[] requestBytes = Packet0x05StatusInformation.Create(context);
        Log.Communication.i("Send Request 0x05: Length=", requestBytes.Length, " Data=", requestBytes.toHex());

        await _st25Service.SendFrameAsync(requestBytes, deadlineTime);
        processorInterface.SendProgress(50);

        await Task.Delay(MAILBOX_BREATHER);
        processorInterface.SendProgress(75);

        if (IsCancelling)
        {
            return;
        }

        byte[] fetchedAck = await _st25Service.FetchAck(deadlineTime);
        if (fetchedAck.SequenceEqual(requestBytes))
        {
            throw new CommunicationException("response is same as request");
        }
        Log.Communication.i("Complete Response 0x85: Length=", fetchedAck.Length, " Data=", fetchedAck.toHex());
        // Writes the status into the context, from which the charge and voltage are logged below
        // and the error code is checked by the callers.
        Packet0x85StatusInformationResponse.ReadStatus(context, fetchedAck, initialConfig, ignoreHmac);

        Log.Communication.i("chargeStatus:", context.ChargeStatus, "%, supplyVoltage:", context.SupplyVoltage, "mV");
    }

    private async Task ReportResultToOS(VertoSessionContext context)
    {
        // Uses the same mapping as the returned result, so the OS message and the caller's message
        // come from one place.
        NfcVertoLockResultInfo info = CreateResultInfo(context);
        if (info.HasError)
        {
            await _st25Service.ReportFailureToOS(info.ErrorMessage);
        }
        else
        {
            await _st25Service.ReportSuccessToOS();
        }
    }

    private NfcVertoLockResultInfo CreateResultInfo(VertoSessionContext context)
    {
        // No context when the task never ran, e.g. cancelled before the first try.
        if (context == null)
        {
            return new NfcVertoLockResultInfo { ErrorCode = -1, RequiredTries = _st25Service.UsedTries, ErrorMessage = string.Empty };
        }
        // Copies the status fields gathered during the session; RequiredTries comes from the ST25
        // layer, not from the context.
        NfcVertoLockResultInfo lockResultInfo = new NfcVertoLockResultInfo
        {
            ErrorCode = context?.ErrorCode ?? -1,

            RequiredTries = _st25Service.UsedTries,
            LearnMode = context.LearnMode,

            ProductName = context.ProductName,
            FirmwareVersion = context.FirmwareVersion,

            BoltState = context.BoltState,
            FactoryState = context.FactoryState,
            EndPosition = context.EndPosition,

            ProjectId = context.ProjectId,
            LockId = context.LockId,
            LockName = context.LockName,
            OperatingMode = context.OperatingMode,
            AcousticSignal = context.AcousticSignal,
            ChargeStatus = context.ChargeStatus,
            SupplyVoltage = context.SupplyVoltage,
            CredentialRevision = context.CredentialRevision,
            ConfigCounter = context.ConfigCounter,
        };
        string lErrorString = string.Empty;
        // Known codes map to resource texts and 0x20 to fixed text. Other codes of 0x10 or above
        // are passed into the common template, e.g. 0x15 as the value 21. Codes below 0x10 keep an
        // empty message.
        switch (context.ErrorCode)
        {
            case 0x10:
                lErrorString = PrisaRiaResUi.Get("Error_WrongProjectPassword");
                break;
            case 0x11:
                lErrorString = PrisaRiaResUi.Get("Error_ReplyIssue");
                break;
            case 0x12:
                lErrorString = PrisaRiaResUi.Get("Error_IncorrectState");
                break;
            case 0x13:
                lErrorString = PrisaRiaResUi.Get("Error_InsufficientCharge");
                break;
            case 0x14:
                lErrorString = PrisaRiaResUi.Get("Error_NotInEndPosition");
                break;
            case 0x20:
                lErrorString = "No Credentials";
                break;
            case 0xff:
                lErrorString = PrisaRiaResUi.Get("Error_GeneralError");
                break;
            default:
                if(context.ErrorCode >= 0x10)
                {
                    lErrorString= String.Format(PrisaRiaResUi.Get("Error_CommonError"), context.ErrorCode);
                }
                break;
        }

        lockResultInfo.ErrorMessage = lErrorString;

        return lockResultInfo;
    }
}
