using System;
using GalaSoft.MvvmLight;
using Xamarin.Forms;

namespace Talsalia.Model
{
    /// <summary>
    /// A process in progress shown in a panel over the map: a header, a title, an icon and a
    /// time that Update recomputes. StartTimer updates it every second until StopTimer.
    /// </summary>
    public abstract class ActiveProcessModel : ObservableObject
    {
        private string _header;
        private string _title;
        private string _icon;
        private string _timeText;
        private bool _runTimer;
        private int _timerGeneration;

        public string Header
        {
            get { return _header; }
            set { Set(() => Header, ref _header, value); }
        }

        public string Title
        {
            get { return _title; }
            set { Set(() => Title, ref _title, value); }
        }

        public string Icon
        {
            get { return _icon; }
            set { Set(() => Icon, ref _icon, value); }
        }

        public string TimeText
        {
            get { return _timeText; }
            protected set { Set(() => TimeText, ref _timeText, value); }
        }

        public abstract void Update();

        /// <summary>
        /// Device.StartTimer repeats while the callback returns true, so StopTimer ends it at the
        /// next tick. Starting a running timer does not start a second one.
        /// </summary>
        public void StartTimer()
        {
            if (_runTimer)
            {
                return;
            }

            _runTimer = true;
            var generation = ++_timerGeneration;
            Device.StartTimer(TimeSpan.FromSeconds(1), () =>
            {
                if (generation != _timerGeneration)
                    return false;
                if (_runTimer)
                {
                    Update();
                }

                return _runTimer;
            });
        }

        public void StopTimer()
        {
            _runTimer = false;
        }
    }
}
