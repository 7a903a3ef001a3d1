/*
 * Sets out how a service sends a command to a tag, given as a flag byte, a command byte and data,
 * and reads the tag ID, along with step texts and hooks around a scan.
 */
using System.Threading.Tasks;

namespace DraraRen.Interfaces
{
    public interface INfcVService
    {
        bool SentStatusByteInResult { get; }

        Task<byte[]> TransmitAsync(byte flagAdd, byte cmd, byte[] data);

        byte[] GetTagId();

        void Cancel();

        string Step1Text { get; set; }
        string Step2Text { get; set; }
        string StepSuccessText { get; set; }
        /// <summary>
        /// The hook methods default to doing nothing and the Task members to an already completed
        /// task, so an implementer overrides only what it needs.
        /// </summary>
        void ConfigureNfcAdapter() { }
        void EnableForegroundDispatch() { }
        void DisableForegroundDispatch() { }
        void UnconfigureNfcAdapter() { }

        Task OpenAsync() => Task.FromResult(true);

        Task CloseAsync() => Task.FromResult(true);

        Task ConnectAsync() => Task.FromResult(true);

        Task DisconnectAsync() => Task.FromResult(true);

        Task<bool> OpenNFCSettingsAsync() => Task.FromResult(true);

        bool OSHasOwnUI => false;

        Task ReportSuccess() => Task.FromResult(true);

        Task ReportFailureToOS(string message) => Task.FromResult(true);
        void BreakAll()
        {
        }
    }
}
