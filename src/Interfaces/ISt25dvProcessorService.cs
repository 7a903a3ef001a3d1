namespace DraraRen.Interfaces;

/// <summary>
/// Frames to and from an ST25DV tag's mailbox, with the retries of a whole NFC task.
/// </summary>
public interface ISt25dvProcessorService
{
    bool IsCancelling { get; }

    int UsedTries { get; }

    int ChunkDelay { get; set; }

    int MaxChunkTries { get; set; }

    void BreakAllAndCancel();

    void Cancel();

    Task<bool?> ExecuteNfcTaskAsync(Func<Task> nfcTaskToExecute, IProcessorReportInterface processorInterface, int maxRetries);

    Task EnableMailboxAsync();

    Task ClearMailboxAsync();

    Task<byte[]> FetchAck(DateTime deadline);

    Task SendFrameAsync(byte[] data, DateTime deadline);

    Task ReportSuccessToOS();

    Task ReportFailureToOS(string message);
}
