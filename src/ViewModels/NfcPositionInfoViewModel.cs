/*
 * Cycles a set of NFC position images, one every 1.5 seconds, through the bound ImageName
 * property. Start builds a dispatcher timer once, reuses it later, and restarts from the first
 * image. Each tick moves to the next index and wraps around. ShowOnlyFingerprint swaps in a
 * shorter set of three images, and the index is clamped so the swap cannot run past the end of the
 * array.
 */
using System;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Dispatching;
using DraraRen.Base;

namespace DraraRen.ViewModels
{
    public class NfcPositionInfoViewModel : BaseViewModel
    {
        private IDispatcherTimer _timer;
        private string _imageName;
        private int _imageNumber;
        private bool _showOnlyFingerprint;

        private static readonly TimeSpan Interval = TimeSpan.FromMilliseconds(1500);
        private static string[] allImageNames = new[]
        {
            "nfc_position01.jpg",
            "nfc_position04.jpg",
            "nfc_position02.jpg",
            "nfc_position03.jpg",
        };

        private static string[] onlyFingerprintImageNames = new[]
        {
            "nfc_position01.jpg",
            "nfc_position04.jpg",
            "nfc_position03.jpg",
        };
        /// <summary>
        /// Starts with the full set; only the ShowOnlyFingerprint setter changes it.
        /// </summary>
        private string[] _currentImageNames = allImageNames;

        public string ImageName { get => _imageName; set => SetProperty(ref _imageName, value); }
        public bool ShowOnlyFingerprint
        {
            get => _showOnlyFingerprint;
            set
            {
                if (SetProperty(ref _showOnlyFingerprint, value))
                {
                    // The set is swapped only when the value really changes; the index is left as
                    // it is and is corrected in ShowImage.
                    _currentImageNames = _showOnlyFingerprint ? onlyFingerprintImageNames : allImageNames;
                }
            }
        }


        public NfcPositionInfoViewModel()
        {
        }

        public void Start()
        {
            // Created on the first Start only, so repeated Start calls do not attach further Tick
            // handlers.
            if (_timer == null)
            {
                _timer = Application.Current.Dispatcher.CreateTimer();
                _timer.Interval = Interval;
                _timer.Tick += (s, e) => NextImage();
            }

            _imageNumber = 0;
            ShowImage();

            _timer.Start();
        }

        public void Stop()
        {
            // Stopping keeps the current ImageName; a later Start resets to the first image.
            _timer?.Stop();
        }

        private void NextImage()
        {
            var newValue = _imageNumber + 1;
            // Wraps to the start; for example, index 2 in the three-image set gives 3, which is
            // not less than 3, so it becomes 0.
            if (newValue >= _currentImageNames.Length)
            {
                newValue = 0;
            }
            _imageNumber = newValue;
            ShowImage();
        }

        private void ShowImage()
        {
            MainThread.BeginInvokeOnMainThread(() =>
            {
                // Guards against a set that shrank after the index was set; index 3 from the
                // four-image set becomes 0 once the three-image set is active.
                if (_imageNumber >= _currentImageNames.Length)
                {
                    _imageNumber = 0;
                }

                var name = _currentImageNames[_imageNumber];
                ImageName = name;
            });
        }

    }
}
