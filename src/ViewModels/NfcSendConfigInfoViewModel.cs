/*
 * Holds the title and text of the info shown after a finished send, both bound so the view updates
 * when they change.
 */
using DraraRen.Base;

namespace DraraRen.ViewModels
{
    public class NfcSendConfigInfoViewModel : BaseViewModel
    {
        private string _title;
        private string _text;

        public string Title
        {
            get => _title;
            set => SetProperty(ref _title, value);
        }

        public string Text
        {
            get => _text;
            set => SetProperty(ref _text, value);
        }
    }
}
