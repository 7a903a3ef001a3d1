/*
 * The stages of an NFC task that it reports to its screen through SendMsg.
 */
namespace DraraRen.Interfaces;

public enum ProcessState
{
    Started,
    TagFound,
    Finished,
    FinishedWithSuccess,
    Error,
    Canceled
}
