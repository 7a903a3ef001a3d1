namespace DraraRen.Interfaces;

/// <summary>
/// How an NFC task reports its progress to the screen that started it.
/// </summary>
public interface IProcessorReportInterface
{
    void SendMsg(ProcessState state, string msg = null);

    void SendProgress(int percent);

    string OsUIStep1Text { get; set; }
    string OsUIStep2Text { get; set; }
    string OsUIStepSuccessText { get; set; }
}
