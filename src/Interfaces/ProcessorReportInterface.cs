/*
 * Adapts two optional callbacks to IProcessorReportInterface: SendMsg forwards a state and a
 * message, SendProgress forwards a percentage, and the OsUI texts are stored values only.
 */
using System;

namespace DraraRen.Interfaces
{
    public class ProcessorReportInterface : IProcessorReportInterface
    {
        private readonly Action<ProcessState, string> _msgFunc;
        private readonly Action<int> _progressFunc;

        /// <summary>
        /// The progress callback stays null here, so SendProgress does nothing.
        /// </summary>
        public ProcessorReportInterface(Action<ProcessState, string> msgFunc)
        {
            _msgFunc = msgFunc;
        }

        public ProcessorReportInterface(Action<ProcessState, string> msgFunc, Action<int> progressFunc)
        {
            _msgFunc = msgFunc;
            _progressFunc = progressFunc;
        }

        public void SendMsg(ProcessState state, string msg)
        {
            // A null callback is skipped instead of throwing.
            _msgFunc?.Invoke(state, msg);
        }

        public void SendProgress(int percent)
        {
            _progressFunc?.Invoke(percent);
        }

        public string OsUIStep1Text { get; set; }
        public string OsUIStep2Text { get; set; }
        public string OsUIStepSuccessText { get; set; }
    }
}
