using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using DraraRen.Base;
using DraraRen.Interfaces;
using DraraRen.Model;
using DraraRen.Services.Protocol;

namespace DraraRen.Services
{

    /// <summary>
    /// A Service class that is responsible for the communication with the Ta-Lock via NFC.
    /// </summary>
    public class NfcTaLockService : INfcTaLockService
    {
        #region fields
        public bool IsCancelling { get; private set; }

        public void Cancel()
        {
            _st25Service.Cancel();
            IsCancelling = true;
        }

        public const long COMMUNICATION_TIMEOUT_MS = 30000;

        public const int PACKAGE_DELAY_MS = 1500;
        private const int CHUNK_DELAY_MS = 150;

        public const int MaximumRetries = 5;

        private readonly SemaphoreSlim _sync = new SemaphoreSlim(1, 1);

        private ISt25dvProcessorService _st25Service;

        private Stopwatch _stopwatch;
        #endregion fields

        public NfcTaLockService(ISt25dvProcessorService st25Service)
        {
            _st25Service = st25Service;
            _st25Service.ChunkDelay = CHUNK_DELAY_MS;
            _st25Service.MaxChunkTries = 3;

            _stopwatch = new Stopwatch();
        }

        /// <summary>
        /// Wait for the NFC singleton, then send the command and returns the result
        /// </summary>
        /// <param name="commandType">The type of the command</param>
        /// <param name="profileData">The profile data to be sent</param>
        /// <param name="processorInterface">A interface for the processor to report the result or failure</param>
        /// <returns>A 'NfcTaLockResultInfo' object</returns>
        public async Task<NfcTaLockResultInfo> SendCommandAsync(CommandType commandType, ProfileData profileData, IProcessorReportInterface processorInterface)
        {
            TaSessionContext context = null;
            await ExecuteTaskSynchronizedAsync(
                async () =>
                {
                    context = new TaSessionContext() { CommandType = commandType, ProfileData = profileData };
                    try
                    {
                        // Each attempt gets its own 30 s deadline, shared by every frame in that
                        // attempt, including the session handshake.
                        var deadlineTime = DateTime.UtcNow.AddMilliseconds(COMMUNICATION_TIMEOUT_MS);

                        //##################################
                        Log.Communication.i("EnableMailbox...");

                        await _st25Service.EnableMailboxAsync();
                        // Short pause after enabling the mailbox before it is cleared.
                        await Task.Delay(200);
                        if (IsCancelling)
                            return;

                        Log.Communication.i("ClearMailbox..");

                        // Clears old frames so FetchAck cannot read a response left over from an
                        // earlier attempt.
                        await _st25Service.ClearMailboxAsync();

                        await StartSession(context, deadlineTime);
                        if (IsCancelling)
                            return;


                        //##################################
                        var requestBytes = Packet0x03ExecuteCommandRequest.Create(context);
                        Log.Communication.i("Send Request 0x03: Length=", requestBytes.Length, " Data=", Utils.toHex(requestBytes));
                        await _st25Service.SendFrameAsync(requestBytes, deadlineTime);

                        // Give the processor time to request this data
                        await Task.Delay(PACKAGE_DELAY_MS);
                        if (IsCancelling)
                            return;

                        //##################################
                        Log.Communication.i("Receive Response...");

                        var responseBytes = await _st25Service.FetchAck(deadlineTime);

                        Log.Communication.i("Complete Response 0x10: Length=", responseBytes.Length, " Data=", Utils.toHex(responseBytes));
                        Packet0x10AcknowledgeResponse.ReadAndUpdateContext(responseBytes, context);

                        //##################################
                        // report result to OS
                        await ReportResultToOS(context);
                    }
                    catch (Exception e)
                    {
                        Log.Communication.e(e);

                        // Rethrown so the ST25 service can count the failure and retry.
                        throw;
                    }
                    finally
                    {
                        if (IsCancelling)
                            Log.Communication.d("Cancelling");
                    }
                },
                processorInterface,
                MaximumRetries
            );
            // Called after the synchronized task returns; context stays null only if the lambda
            // never ran, and then ErrorCode becomes -1.
            return CreateResultInfo(context);
        }

        /// <summary>
        /// Wait for the NFC singleton, then send the user profile data and returns the result
        /// </summary>
        /// <param name="profileData">The user profile data</param>
        /// <param name="processorInterface">A interface for the processor to report the result or failure</param>
        /// <returns>A 'NfcTaLockResultInfo' object</returns>
        public async Task<NfcTaLockResultInfo> SendProfileDataAsync(ProfileData profileData, IProcessorReportInterface processorInterface)
        {
            TaSessionContext context = null;
            await ExecuteTaskSynchronizedAsync(
                async () =>
                {
                    context = new TaSessionContext() { ProfileData = profileData };
                    try
                    {
                        var deadlineTime = DateTime.UtcNow.AddMilliseconds(COMMUNICATION_TIMEOUT_MS);

                        //##################################
                        Log.Communication.i("EnableMailbox...");

                        await _st25Service.EnableMailboxAsync();
                        await Task.Delay(200);
                        if (IsCancelling)
                            return;

                        Log.Communication.i("ClearMailbox...");

                        await _st25Service.ClearMailboxAsync();

                        await StartSession(context, deadlineTime);
                        if (IsCancelling)
                            return;

                        //##################################
                        var requestBytes = Packet0x02LockConfigurationRequest.Create(context);
                        Log.Communication.i("Send Request 0x02: Length=", requestBytes.Length, " Data=", Utils.toHex(requestBytes));
                        await _st25Service.SendFrameAsync(requestBytes, deadlineTime);

                        // Give the processor time to request this data
                        await Task.Delay(PACKAGE_DELAY_MS);
                        if (IsCancelling)
                            return;

                        //####################################
                        Log.Communication.i("Receive Response..");

                        var responseBytes = await _st25Service.FetchAck(deadlineTime);

                        Log.Communication.i("Receive Response 0x10: Length=", responseBytes.Length, " Data=", Utils.toHex(responseBytes));

                        Packet0x10AcknowledgeResponse.ReadAndUpdateContext(responseBytes, context);

                        //##################################
                        // report result to OS
                        await ReportResultToOS(context);
                    }
                    catch (Exception e)
                    {
                        Log.Communication.e(e);

                        throw;
                    }
                    finally
                    {
                        if (IsCancelling)
                            Log.Communication.d("Cancelling");
                    }
                },
                processorInterface,
                MaximumRetries
            );
            return CreateResultInfo(context);
        }

        /// <summary>
        /// Wait for the NFC singleton, then merges the given user profile data (only the selected values)
        /// with the lock profile data, sends them and returns the result
        /// </summary>
        /// <param name="userProfileData">The user profile data</param>
        /// <param name="processorInterface">A interface for the processor to report the result or failure</param>
        /// <returns>A 'NfcTaLockResultInfo' object</returns>
        public async Task<NfcTaLockResultInfo> SendManuellProfileDataAsync(ProfileData userProfileData, IProcessorReportInterface processorInterface)
        {
            TaSessionContext context = null;
            ProfileData mergedProfileData = null;
            bool profileDataChanged = false;
            await ExecuteTaskSynchronizedAsync(
                async () =>
                {
                    try
                    {
                        context = new TaSessionContext() { ProfileData = userProfileData };
                        Log.Communication.i("Start SendManuellProfileDataAsync...");
                        var deadlineTime = DateTime.UtcNow.AddMilliseconds(COMMUNICATION_TIMEOUT_MS);

                        //##################################
                        Log.Communication.i("EnableMailbox...");

                        await _st25Service.EnableMailboxAsync();
                        await Task.Delay(200);
                        if (IsCancelling)
                            return;

                        Log.Communication.i("ClearMailbox...");

                        await _st25Service.ClearMailboxAsync();

                        // Runs on every attempt, including retries that reuse an earlier merge,
                        // because each attempt needs a fresh session.
                        await StartSession(context, deadlineTime);
                        Log.TransferData.i("User Configuration " + context.ProfileData.ToDetailString());

                        // Captured by the lambda, so the value survives retries: after one
                        // successful 0x08 read the later attempts skip the read and reuse the
                        // merged profile and change flag.
                        if (mergedProfileData == null)
                        {
                            Log.Communication.i("Lock configuration is not yet available, get configuration...");
                            if (IsCancelling)
                                return;

                            var requestBytes1 = Packet0x08GetConfigurationRequest.Create(context);
                            Log.Communication.i("Get Configuration Request0x08: Length=", requestBytes1.Length, " Data=", Utils.toHex(requestBytes1));

                            await _st25Service.SendFrameAsync(requestBytes1, deadlineTime);

                            // Give the processor time to request this data
                            await Task.Delay(PACKAGE_DELAY_MS);
                            if (IsCancelling)
                                return;

                            var responseBytes1 = await _st25Service.FetchAck(deadlineTime);

                            Log.Communication.i("Received GetConfiguration Response 0x18: Length=", responseBytes1.Length, " Data=", Utils.toHex(responseBytes1));

                            Packet0x18LockConfigurationResponse.ReadAndUpdateContext(responseBytes1, context);
                            // Reads index 288 directly, so a 0x18 response with 288 bytes or fewer
                            // throws IndexOutOfRangeException and the attempt counts as failed.
                            Log.TransferData.i("Get Configuration: Byte[288]=" + responseBytes1[288] + "/Hex=" + Utils.toHex(new byte[] { responseBytes1[288] }) + " Config: " + context?.CurrentProfileDataOnLock.ToDetailString());

                            // move the requied data from the user to the lock
                            mergedProfileData = context.CurrentProfileDataOnLock.Clone();
                            // Takes the type from the user profile so the merged profile is sent
                            // and compared under the mode the user chose.
                            mergedProfileData.ProfileType = context.ProfileData.ProfileType;
                            mergedProfileData.AddDataFromProfile(userProfileData);

                            profileDataChanged = AreDataChangedForTransmission(context.CurrentProfileDataOnLock, mergedProfileData);
                        }
                        else
                        {
                            Log.TransferData.i("Lock configuration is already available.");
                        }

                        // With no real change nothing is written, and the result reported to the
                        // OS comes from the context after the 0x08 read.
                        if (profileDataChanged)
                        {
                            // set the merged values for sending to the lock
                            context.ProfileData = mergedProfileData;

                            //################################

                            if (IsCancelling)
                                return;

                            // send merged data
                            var requestBytes2 = Packet0x02LockConfigurationRequest.Create(context);
                            await _st25Service.SendFrameAsync(requestBytes2, deadlineTime);

                            // Give the processor time to request this data
                            await Task.Delay(PACKAGE_DELAY_MS);
                            if (IsCancelling)
                                return;

                            //#########################################
                            var responseBytes2 = await _st25Service.FetchAck(deadlineTime);

                            Log.Communication.d("Received 0x10: Length=", responseBytes2.Length, " Data=", Utils.toHex(responseBytes2));

                            Packet0x10AcknowledgeResponse.ReadAndUpdateContext(responseBytes2, context);
                        }
                        else
                        {
                            Log.TransferData.i("Configuration has not changed!");
                        }

                        //##################################
                        // report result to OS
                        await ReportResultToOS(context);
                    }
                    catch (Exception e)
                    {
                        Log.Communication.e(e);

                        throw;
                    }
                    finally
                    {
                        if (IsCancelling)
                            Log.Communication.d("Cancelling");
                    }
                },
                processorInterface,
                MaximumRetries
            );

            return CreateResultInfo(context);
        }

        /// <summary>
        /// Waits for the NFC singleton to become available and starts the NFC task.
        /// In the event of an error, the process is repeated up to the specified number of times.
        /// </summary>
        /// <param name="nfcTaskToExecute">NFC task to execute.</param>
        /// <param name="processorInterface">A interface for the processor to report the result or failure</param>
        /// <param name="retries">Maximum number of retries in case of an error</param>
        /// <returns></returns>
        /// <exception cref="NfcException">The NFC-Singleton <see cref="NfcTaLockService"/> was not captured in the specified time.</exception>
        private async Task ExecuteTaskSynchronizedAsync(Func<Task> nfcTaskToExecute, IProcessorReportInterface processorInterface, int retries)
        {
            bool loop;
            // after 1 sec the command queue will be locked
            loop = await _sync.WaitAsync(1000);
            if (!loop)
            {
                //force break
                // Asks the ST25 service to abort whatever it is doing so the running task ends and
                // releases the semaphore; it is called up to twice with a 3000 ms wait each, so
                // this path can block for up to 6 seconds.
                _st25Service.BreakAllAndCancel();

                loop = await _sync.WaitAsync(3000);

                // The second break and wait run only while the slot is still taken; if both waits
                // fail, the else branch below reports that NFC is in use.
                if (!loop)
                {
                    _st25Service.BreakAllAndCancel();
                    loop = await _sync.WaitAsync(3000);
                }
            }

            if (loop)
            {
                Log.Base.d("ExecuteTaskSynchronizedAsync: Get: ", loop);

                try
                {
                    // Reset for each new task so a Cancel from a previous run does not stop this
                    // one; a Cancel made while waiting for the semaphore is lost here.
                    IsCancelling = false;
                    // The ST25 service owns the retry loop and runs the lambda up to "retries"
                    // times; the result is only checked to return early, and both paths end in the
                    // finally that releases the semaphore.
                    if (await _st25Service.ExecuteNfcTaskAsync(nfcTaskToExecute, processorInterface, retries) != null && !IsCancelling)
                        return;
                }
                finally
                {
                    // Released in finally so a thrown exception cannot leave the slot taken and
                    // block every later NFC task.
                    _sync.Release();
                    Log.Base.d("ExecuteTaskSynchronizedAsync: Release: ", _sync.CurrentCount);
                }
            }
            else
            {
                throw new NfcException(PrisaRiaResUi.Get("NFC_Error_CurrentlyInUse"));
            }
        }


        /// <summary>
        /// If the profile is in PINCODE mode, initiates a session with the lock
        /// If the profile is in FINGERPRINT mode, does nothing
        /// </summary>
        /// <param name="context">The session context</param>
        /// <param name="deadlineTime">The deadline to receive the lock's response before aborting</param>
        private async Task StartSession(TaSessionContext context, DateTime deadlineTime)
        {
            // ##########################################################

            context.UseCryptography = context.ProfileData.ProfileType == ProfileType.Pincode;
            // Only Pincode profiles use an encrypted session; every other profile type returns
            // here and its packets are built with UseCryptography false.
            if (!context.UseCryptography) //fingerprint
            {
                Log.Communication.i("Not(!) starting session. Reason: fingerprint session");
                return;
            }

            // delay to ensure the next tag is in the rf field
            await Task.Delay(200);

            #region 1. Request
            // Session handshake: 0x05 asks for the lock certificate (answered by 0x11), then 0x01
            // opens the session (answered by 0x10). The order matters because 0x01 is built from a
            // context that 0x11 has filled in.
            var requestBytes = Packet0x05SearchForLockRequest.Create(context);
            Log.Communication.i("Send Request 0x05: Length=", requestBytes.Length, " Data=", Utils.toHex(requestBytes));
            await _st25Service.SendFrameAsync(requestBytes, deadlineTime);

            // Give the processor time to process the request
            await Task.Delay(PACKAGE_DELAY_MS);
            if (IsCancelling)
                return;

            #endregion

            #region 1. Response
            Log.Communication.i("Receive Response...");
            var responseBytes = await _st25Service.FetchAck(deadlineTime);
            // Measures time from receiving the certificate until the next request is ready, so
            // DelayRemaining waits only for what is left of the package delay.
            _stopwatch.Start();

            Log.Communication.i("Complete Response 0x11: Length=", responseBytes.Length, " Data=", Utils.toHex(responseBytes));
            Packet0x11LockCertificateResponse.ReadAndUpdateContext(responseBytes, context);

            #endregion


            #region 2. Request
            // Built while the stopwatch runs, so the time spent building the session request
            // counts toward the package delay.
            requestBytes = Packet0x01SessionRequest.Create(context);

            _stopwatch.Stop();
            await DelayRemaining();
            if (IsCancelling)
                return;

            Log.Communication.i("Send Request 0x01: Length=", requestBytes.Length, " Data=", Utils.toHex(requestBytes));
            await _st25Service.SendFrameAsync(requestBytes, deadlineTime);

            // Give the processor time to request this data
            await Task.Delay(PACKAGE_DELAY_MS);
            if (IsCancelling)
                return;
            #endregion

            #region 2. Response
            Log.Communication.i("Receive Response...");

            responseBytes = await _st25Service.FetchAck(deadlineTime);

            // Starts timing again after the acknowledgement, so the caller's next request also
            // waits at least PACKAGE_DELAY_MS in total after this response.
            _stopwatch.Start();

            Log.Communication.i("Complete Response 0x10: Length=", responseBytes.Length, " Data=", Utils.toHex(responseBytes));
            Packet0x10AcknowledgeResponse.ReadAndUpdateContext(responseBytes, context);
            #endregion

            // ##########################################################

            _stopwatch.Stop();
            await DelayRemaining();
        }

        /// <summary>
        /// Waits until the delay time has expired before proceeding
        /// </summary>
        private async Task DelayRemaining()
        {
            //#########################################
            // if there is more time remaining from the stopwatch?
            var restWait = _stopwatch.ElapsedMilliseconds;

            // Pads the gap between a lock response and the next request up to PACKAGE_DELAY_MS.
            // Example: 400 ms of work since the response gives a 1100 ms wait; 2000 ms gives 0,
            // because Math.Max keeps Task.Delay from receiving a negative value.
            int restAmount = (int)Math.Max(PACKAGE_DELAY_MS - restWait, 0);
            await Task.Delay(restAmount);
            // Reset so the next Start measures only the next interval rather than adding to this
            // one.
            _stopwatch.Reset();
        }

        /// <summary>
        /// Reports the result of the task to the OS.
        /// <para>
        /// This function should be called once after each operation (even if attempts are repeated).
        /// After this, the smartphone can be removed.<br/>
        /// If there was an error, the error message is reported.
        /// </para>
        /// </summary>        
        /// <param name="context">A taSession context with the processed data</param>
        private async Task ReportResultToOS(TaSessionContext context)
        {
            // Builds the same result info the caller gets, so the OS popup and the returned result
            // show the same error text.
            var result = CreateResultInfo(context);

            if (result.HasError)
            {
                await _st25Service.ReportFailureToOS(result.ErrorMessage);
            }
            else
            {
                await _st25Service.ReportSuccessToOS();
            }
        }

        /// <summary>
        /// Reads the relevant information from the session context
        /// </summary>
        /// <param name="context">The session context</param>
        /// <returns>A 'NfcTaLockResultInfo' object</returns>
        private NfcTaLockResultInfo CreateResultInfo(TaSessionContext context)
        {
            return new NfcTaLockResultInfo
            {
                ErrorCode = context?.ErrorCode ?? -1,
                RequiredTries = _st25Service.UsedTries,
                ErrorMessage = (context?.ErrorCode ?? -1) switch
                {
                    240 => PrisaRiaResUi.Get("Error_WrongMastercode"),
                    241 => PrisaRiaResUi.Get("Error_LockNotOpen"),
                    0 => string.Empty,
                    var errorCode => string.Format(PrisaRiaResUi.Get("Error_CommonError"), errorCode),
                }
            };
        }

        /// <summary>
        /// Detects whether the changes require a transmission to the lock.
        /// </summary>
        /// <param name="currentProfile">Profile of the current configuration</param>
        /// <param name="newProfile">Profile to the new configuration</param> 
        /// <returns> True if changed</returns>
        public static bool AreDataChangedForTransmission(ProfileData currentProfile, ProfileData newProfile)
        {
            if (currentProfile.ProfileType != newProfile.ProfileType)
                Log.TransferData.w("Comparison of indifferent profile types");

            // Only the fields that matter for the current profile type are compared. A new value
            // that is Undefined, undefined, null or empty counts as "not selected" and never
            // causes a write.
            if (currentProfile.ProfileType == ProfileType.Pincode)
            {
                // A new master code or an emergency code always needs a write because the lock's
                // current codes cannot be compared.
                if (!string.IsNullOrEmpty(newProfile.MasterCodeNew))
                    return true;
                if (!string.IsNullOrEmpty(newProfile.EmergencyCode))
                    return true;

                if (currentProfile.PincodeMode != newProfile.PincodeMode && newProfile.PincodeMode != PincodeOperatingModeType.Undefined)
                    return true;

                // The branch follows the new mode, so after a switch to Basic, AutoClosing is
                // compared; other modes compare AutoOpening.
                if (newProfile.PincodeMode == PincodeOperatingModeType.Basic)
                {
                    if (!string.IsNullOrEmpty(newProfile.UserCode))
                        return true;
                    // Basic mode, one operator code for the opening and exit process
                    if (currentProfile.AutoClosing != newProfile.AutoClosing && newProfile.AutoClosing != ValueBool.undefined)
                        return true;
                }
                else
                {
                    if (currentProfile.AutoOpening != newProfile.AutoOpening && newProfile.AutoOpening != ValueBool.undefined)
                        return true;
                }
            }
            else if (currentProfile.ProfileType == ProfileType.Fingerprint)
            {
                if (currentProfile.FingerprintMode != newProfile.FingerprintMode && newProfile.FingerprintMode != FingerprintOperatingModeType.Undefined)
                    return true;

                if (newProfile.FingerprintMode == FingerprintOperatingModeType.Basic)
                {
                    // Basic mode, one operator code for the opening and exit process
                    if (currentProfile.AutoClosing != newProfile.AutoClosing && newProfile.AutoClosing != ValueBool.undefined)
                        return true;
                }
                else
                {
                    if (currentProfile.AutoOpening != newProfile.AutoOpening && newProfile.AutoOpening != ValueBool.undefined)
                        return true;
                }
            }
            else if (currentProfile.ProfileType == ProfileType.Nfc)
            {
                if (currentProfile.NfcMode != newProfile.NfcMode && newProfile.NfcMode != NfcOperatingModeType.Undefined)
                    return true;
            }

            // Checked for every profile type, including types not handled above.
            if (currentProfile.AcousticSignal != newProfile.AcousticSignal && newProfile.AcousticSignal != AcousticSignalType.Undefined)
                return true;

            return false;
        }
        public async Task<NfcTaLockResultInfo> SendDemoAsync(CommandType commandType, ProfileData profileData, IProcessorReportInterface processorInterface)
        {
            var context = new TaSessionContext() { CommandType = commandType, ProfileData = profileData };

            await Task.Delay(5000);
            // Simulates the progress messages of a real session with fixed 5 s pauses; no NFC
            // traffic takes place and the result has error code 0 unless the context sets one.
            processorInterface?.SendMsg(ProcessState.Started, null);

            await Task.Delay(5000);
            processorInterface?.SendMsg(ProcessState.TagFound, null);
            await Task.Delay(5000);

            return CreateResultInfo(context);
        }
    }

    public class NfcVertoLockResultInfo
    {
        /// <summary>
        /// Codes 0 to 15 count as success, and 16 or higher count as an error.
        /// </summary>
        public bool HasError => ErrorCode >= 16;
        public int ErrorCode { get; set; }
        public bool LearnMode { get; set; } = false;
        public string ErrorMessage { get; set; }
        public int RequiredTries { get; set; }

        public int ChargeStatus { get; set; }
        public int SupplyVoltage { get; set; }
        public string ProductName { get; set; }
        public string FirmwareVersion { get; set; }

        public BoltState BoltState { get; set; }
        public bool FactoryState { get; set; }
        public bool EndPosition { get; set; }

        public string ProjectId { get; set; }
        public string LockId { get; set; }
        public string LockName { get; set; }

        public NfcOperatingModeType OperatingMode { get; set; }
        public bool AcousticSignal { get; set; }
        public uint CredentialRevision { get; set; }

        public uint ConfigCounter { get; set; }
    }
}
