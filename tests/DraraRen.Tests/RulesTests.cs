/*
 * Exercises the app's protocol, validation, profile and text classes directly, without the running
 * app. TA and Verto frames are built, encrypted, signed, altered and read back through the app's
 * own helpers; code, password and project id rules are checked; pincode timers and modes are set
 * against each other; and the NFC lock services are driven through a held INfcVService to test
 * cancelling and in-use handling. The culture test restores CultureInfo.CurrentUICulture in
 * finally so other tests see it unchanged.
 */
using System.Globalization;
using DraraRen.Base;
using DraraRen.Interfaces;
using DraraRen.Model;
using DraraRen.Services;
using DraraRen.Services.Cryptography;
using DraraRen.Services.Protocol;
using DraraRen.ViewModels;

namespace DraraRen.Tests;

/// <summary>The rules the jobs rest on, through the app's own classes.</summary>
public class RulesTests
{
    [Fact]
    public void AnEncryptedTaCommandReadsBackOnlyWithItsKeysAndUnchanged()
    {
        // Distinct AES and HMAC keys mean a frame that reads back correctly was handled with the
        // right key for each step.
        var context = new TaSessionContext
        {
            UseCryptography = true,
            AESKey = Enumerable.Range(1, 16).Select(i => (byte)i).ToArray(),
            HMACKey = Enumerable.Range(17, 16).Select(i => (byte)i).ToArray(),
            Random = [1, 2, 3],
            ChipNumber = new byte[12],
            CommandType = CommandType.AddUser,
            ProfileData = new ProfileData { ProfileType = ProfileType.Pincode, MasterCode = "4711" },
        };

        byte[] frame = Packet0x03ExecuteCommandRequest.Create(context);
        // Byte 36 does not yet read 0x13, so the command area of the built frame is encrypted.
        Assert.NotEqual(0x13, frame[36]);

        var tampered = (byte[])frame.Clone();
        // Flipping one bit inside bytes 0 to 64, the range the signature at 64..96 covers, must
        // fail the HMAC check.
        tampered[40] ^= 1;
        Assert.Throws<TaSignatureException>(() => HMACHelper.CheckSignatureInByteArray(tampered, tampered[64..96], context.HMACKey, new OffsetAndLength(0, 64)));

        // The untouched frame passes the check; only then is it decrypted in place, using bytes
        // 16..32 as the IV over bytes 32..64.
        HMACHelper.CheckSignatureInByteArray(frame, frame[64..96], context.HMACKey, new OffsetAndLength(0, 64));
        AESHelper.DecryptInByteArray(frame, context.AESKey, frame[16..32], new OffsetAndLength(32, 32));
        Assert.Equal(0x13, frame[36]);
        // The master code "4711" sits as plain bytes at 48..52 after decryption.
        Assert.Equal("4711"u8.ToArray(), frame[48..52]);

        // The same context with ReadLogs as its command is refused when building the frame.
        context.CommandType = CommandType.ReadLogs;
        Assert.Throws<TaException>(() => Packet0x03ExecuteCommandRequest.Create(context));
    }

    [Fact]
    public void TheLocksAcknowledgeCarriesItsErrorCodeAndIsRefusedWhenChanged()
    {
        var context = new TaSessionContext
        {
            UseCryptography = true,
            AESKey = new byte[16],
            HMACKey = new byte[16],
        };
        // Builds an 80-byte answer as the lock would: type byte 0x10, an error code of 240 at byte
        // 36, bytes 32..48 encrypted, and the signature of bytes 0..48 placed at 48.
        byte[] answer = new byte[80];
        answer[0] = 0x10;
        answer[36] = 240;
        AESHelper.EncryptInByteArray(answer, context.AESKey, answer[16..32], new OffsetAndLength(32, 16));
        HMACHelper.CreateSignature(answer, context.HMACKey, new OffsetAndLength(0, 48)).CopyTo(answer, 48);

        var changed = (byte[])answer.Clone();
        // Changing byte 33 after signing makes the read refuse the answer.
        changed[33] ^= 1;
        Assert.Throws<TaSignatureException>(() => Packet0x10AcknowledgeResponse.ReadAndUpdateContext(changed, context));
        Packet0x10AcknowledgeResponse.ReadAndUpdateContext(answer, context);
        Assert.Equal(240, context.ErrorCode);
        // An answer one byte short of 80 is rejected before it is read.
        Assert.Throws<TaException>(() => Packet0x10AcknowledgeResponse.ReadAndUpdateContext(answer[..79], context));
    }

    [Fact]
    public void CodesPasswordsAndProjectIdsFollowTheirRules()
    {
        // Surrounding spaces are ignored; three digits pass, two or eleven digits, letters or an
        // empty string fail, unless the second argument is true, which lets an empty string pass.
        Assert.True(ValidationUtils.IsNumericCode(" 123 ", false));
        Assert.False(ValidationUtils.IsNumericCode("12", false));
        Assert.False(ValidationUtils.IsNumericCode("12345678901", false));
        Assert.False(ValidationUtils.IsNumericCode("12a4", false));
        Assert.False(ValidationUtils.IsNumericCode("", false));
        Assert.True(ValidationUtils.IsNumericCode("", true));
        // Three characters including a symbol make a valid password, two do not.
        Assert.True(ValidationUtils.IsValidPassword("ab!", false));
        Assert.False(ValidationUtils.IsValidPassword("ab", false));
        // A generated project id passes the eight-character check; seven characters fail.
        Assert.True(ValidationUtils.IsValidId8(Utils.generateProjectId(), false));
        Assert.False(ValidationUtils.IsValidId8("1234567", false));
    }

    [Fact]
    public void TimersAndModesOfAPincodeProfileExcludeEachOther()
    {
        var profile = new ProfileViewModel { ProfileType = ProfileType.Pincode, PincodeOperatingMode = PincodeOperatingModeType.FreeCode, FixCode = "1234" };
        // Choosing an auto-open item clears the fix code.
        profile.AutoOpen = profile.AutoOpenItems[1];
        Assert.Equal(string.Empty, profile.FixCode);

        // An auto-close item switches the mode to FixCode and resets auto-open to 0; an auto-open
        // item then switches back to FreeCode and resets auto-close to 0.
        profile.AutoClose = profile.AutoCloseItems[2];
        Assert.Equal(PincodeOperatingModeType.FixCode, profile.PincodeOperatingMode);
        Assert.Equal(0, profile.AutoOpen.Value);

        profile.AutoOpen = profile.AutoOpenItems[3];
        Assert.Equal(PincodeOperatingModeType.FreeCode, profile.PincodeOperatingMode);
        Assert.Equal(0, profile.AutoClose.Value);

        // Validation fails without a master code and passes with "123".
        Assert.False(profile.Validate(false, null, true));
        profile.MasterCode = "123";
        Assert.True(profile.Validate(false, null, true));
        profile.EmergencyCode = "10105";
        // The emergency code set here draws the ShouldNotBeDefault text while Validate still
        // returns true.
        Assert.True(profile.Validate(false, null, true));
        Assert.Equal(PrisaRiaResUi.Get("EditProfile_ValidateShouldNotBeDefault"), profile.EmergencyCodeValidationText);
    }

    [Fact]
    public void AVertoStatusIsTrustedOnlyUnderTheTransportKey()
    {
        var lockContext = new VertoSessionContext(new ProfileData());
        byte[] status = Packet0x05StatusInformation.Create(lockContext);
        byte[] answer = new byte[VertoFrame.AnswerLength];
        answer[0] = 0x85;
        // The answer is signed with the configured transport key, while the app's context below
        // holds the default key.
        VertoFrame.Sign(answer, VertoSessionContext.CONFIGURED_TRANSPORT_KEY);

        var app = new VertoSessionContext(new ProfileData()) { TransportKey = VertoSessionContext.DEFAULT_TRANSPORT_KEY };
        // On an initial configuration the read does not throw but leaves 0x12 as the error code.
        Packet0x85StatusInformationResponse.ReadStatus(app, answer, initialConfig: true, ignoreHmac: false);
        Assert.Equal(0x12, app.ErrorCode);

        app.ErrorCode = 0;
        // Outside the initial configuration the key mismatch fails the signature check unless
        // ignoreHmac is true, and then no error code is set.
        Assert.Throws<TaSignatureException>(() => Packet0x85StatusInformationResponse.ReadStatus(app, answer, initialConfig: false, ignoreHmac: false));
        Packet0x85StatusInformationResponse.ReadStatus(app, answer, initialConfig: false, ignoreHmac: true);
        Assert.Equal(0, app.ErrorCode);

        answer[1] = 0x10;
        app.StartAdminSession();
        // With 0x10 at byte 1, a copy whose first byte is 0x82 is read with 2 as the third
        // argument and yields error code 0x10; the original, first byte 0x85, with 1 is refused.
        Packet0x8XDefaultResponse.ReadResponse(app, answer.Select((b, i) => i == 0 ? (byte)0x82 : b).ToArray(), 2);
        Assert.Equal(0x10, app.ErrorCode);
        Assert.Throws<TaException>(() => Packet0x8XDefaultResponse.ReadResponse(app, answer, 1));
        // The built status request is two bytes longer than the MAC length.
        Assert.Equal(VertoFrame.MacLength + 2, status.Length);
    }

    [Fact]
    public void ALockInfoReadsItsBitsFromTheFirstByteOn()
    {
        byte[] answer = new byte[Packet0x12LockInfoAndStatusResponse.EstimatedMinLength];
        answer[0] = 0x12;
        // These two set bits, in bytes 320 and 321, read back as low battery and open door.
        answer[320] = 0b0100_0000;
        answer[321] = 0b1000_0000;
        var context = new TaSessionContext();

        Packet0x12LockInfoAndStatusResponse.ReadAndUpdateContext(answer, context);

        Assert.Equal((BatteryLevel.Low, DoorState.Open), (context.LockInfo.BatteryLevel, context.LockInfo.DoorState));
    }

    /// <summary>A phone whose wait for a lock ends only when the test lets it, whatever is cancelled.</summary>
    private sealed class HeldNfc : INfcVService
    {
        public TaskCompletionSource Found { get; } = new();
        public bool SentStatusByteInResult => true;
        /// <summary>
        /// Every transmit throws, so no lock answer can ever arrive.
        /// </summary>
        public Task<byte[]> TransmitAsync(byte flagAdd, byte cmd, byte[] data) => throw new IOException("No lock");
        public byte[] GetTagId() => [];
        public void Cancel() { }
        public string Step1Text { get; set; }
        public string Step2Text { get; set; }
        public string StepSuccessText { get; set; }
        /// <summary>
        /// The wait for a lock completes only when the test completes Found; Cancel does not end
        /// it.
        /// </summary>
        public Task OpenAsync() => Found.Task;
    }

    [Fact]
    public async Task ASendCancelledAsTheLockIsFoundEndsWithoutALockAnswer()
    {
        var nfc = new HeldNfc();
        // Found is completed before sending, so the wait ends at once and each send reports
        // TagFound.
        nfc.Found.SetResult();
        var st25 = new St25dvProcessorService(nfc);
        var ta = new NfcTaLockService(st25);
        var verto = new NfcVertoLockService(st25);

        var taResult = await ta.SendCommandAsync(CommandType.AddUser, new ProfileData { ProfileType = ProfileType.Fingerprint },
            new ProcessorReportInterface((state, msg) => { if (state == ProcessState.TagFound) ta.Cancel(); }));
        var vertoResult = await verto.SendCommandAsync(CommandType.Open, new ProfileData { ProfileType = ProfileType.Nfc },
            new ProcessorReportInterface((state, msg) => { if (state == ProcessState.TagFound) verto.Cancel(); }, percent => { }));

        // A send cancelled this way ends with error code -1 for both the TA and Verto service.
        Assert.Equal((-1, -1), (taResult.ErrorCode, vertoResult.ErrorCode));
    }

    [Fact]
    public async Task ASendWhileTheLockServiceIsStillHeldReportsNfcInUse()
    {
        var nfc = new HeldNfc();
        var st25 = new St25dvProcessorService(nfc);
        var ta = new NfcTaLockService(st25);
        var verto = new NfcVertoLockService(st25);
        var processor = new ProcessorReportInterface((state, msg) => { }, percent => { });
        var profile = new ProfileData { ProfileType = ProfileType.Nfc };
        Task[] Send() => [ta.SendCommandAsync(CommandType.AddUser, profile, processor), verto.SendCommandAsync(CommandType.Open, profile, processor)];
        // Found is left open, so the first sends stay waiting and keep the shared processor
        // service held.
        var first = Send();

        foreach (var second in Send())
            Assert.Equal(PrisaRiaResUi.Get("NFC_Error_CurrentlyInUse"), (await Assert.ThrowsAsync<NfcException>(() => second.WaitAsync(TimeSpan.FromSeconds(15)))).Message);

        // Cancelling and completing Found lets the first sends end before the test does.
        ta.Cancel();
        verto.Cancel();
        nfc.Found.SetResult();
        await Task.WhenAll(first);
    }

    [Fact]
    public void AKeyMissingFromChineseTextsFallsBackToEnglish()
    {
        var culture = CultureInfo.CurrentUICulture;
        try
        {
            CultureInfo.CurrentUICulture = new CultureInfo("zh");
            // A key not translated for "zh" returns the English resource value.
            Assert.Equal(Resources.Strings.PrisaRiaResen.Direct_ConfigCounter, PrisaRiaResUi.Get("Direct_ConfigCounter"));
            CultureInfo.CurrentUICulture = new CultureInfo("de-DE");
            // A German culture gets the German text "Profile".
            Assert.Equal("Profile", PrisaRiaResUi.Get("Menu_Profile"));
        }
        finally
        {
            CultureInfo.CurrentUICulture = culture;
        }
    }
}
