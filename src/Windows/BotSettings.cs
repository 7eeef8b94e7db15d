/*
 * Holds timing values and a few behaviour options with their defaults, in a form that supports
 * data binding. Every int timing property raises PropertyChanged with its own name on each set,
 * even when the value does not change. ReloadAfterSend, QueueBatchSize and DefaultMessage are
 * plain auto-properties that raise nothing. The setters accept any value, so a value below its
 * limit stays stored; Validate is where the lower limits are checked.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace QuateFen.Windows
{
    public class BotSettings : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// CallerMemberName fills in the calling member's name when none is passed. Every setter
        /// here passes nameof explicitly, which gives the same name.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        /// <summary>
        /// Seconds and milliseconds are mixed across these fields. Each minimum in Validate matches
        /// the unit in its property's name, so 30 here is compared with 5 seconds and the 500 below
        /// with 100 milliseconds.
        /// </summary>
        private int _scanIntervalSeconds = 30;
        public int ScanIntervalSeconds
        {
            get => _scanIntervalSeconds;
            set
            {
                _scanIntervalSeconds = value;
                OnPropertyChanged(nameof(ScanIntervalSeconds));
            }
        }

        private int _taskLoopIntervalSeconds = 10;

        public int TaskLoopIntervalSeconds
        {
            get => _taskLoopIntervalSeconds;
            set
            {
                _taskLoopIntervalSeconds = value;
                OnPropertyChanged(nameof(TaskLoopIntervalSeconds));
            }
        }
        
        private int _openChatDelaySeconds = 3;

        public int OpenChatDelaySeconds
        {
            get => _openChatDelaySeconds;
            set
            {
                _openChatDelaySeconds = value;
                OnPropertyChanged(nameof(OpenChatDelaySeconds));
            }
        }

        private int _scrollDelaySeconds = 3;

        public int ScrollDelaySeconds
        {
            get => _scrollDelaySeconds;
            set
            {
                _scrollDelaySeconds = value;
                OnPropertyChanged(nameof(ScrollDelaySeconds));
            }
        }

        private int _afterClickDelayMilliseconds = 500;

        public int AfterClickDelayMilliseconds
        {
            get => _afterClickDelayMilliseconds;
            set
            {
                _afterClickDelayMilliseconds = value;
                OnPropertyChanged(nameof(AfterClickDelayMilliseconds));
            }
        }

        private int _afterFilterDelayMilliseconds = 1500;

        public int AfterFilterDelayMilliseconds
        {
            get => _afterFilterDelayMilliseconds;
            set
            {
                _afterFilterDelayMilliseconds = value;
                OnPropertyChanged(nameof(AfterFilterDelayMilliseconds));
            }
        }

        private int _typingDelayMilliseconds = 500;

        public int TypingDelayMilliseconds
        {
            get => _typingDelayMilliseconds;
            set
            {
                _typingDelayMilliseconds = value;
                OnPropertyChanged(nameof(TypingDelayMilliseconds));
            }
        }

        private int _mediaSendDelayMilliseconds = 4000;

        public int MediaSendDelayMilliseconds
        {
            get => _mediaSendDelayMilliseconds;
            set
            {
                _mediaSendDelayMilliseconds = value;
                OnPropertyChanged(nameof(MediaSendDelayMilliseconds));
            }
        }

        private int _pageLoadDelaySeconds = 5;

        public int PageLoadDelaySeconds
        {
            get => _pageLoadDelaySeconds;
            set
            {
                _pageLoadDelaySeconds = value;
                OnPropertyChanged(nameof(PageLoadDelaySeconds));
            }
        }

        private int _quickWaitMilliseconds = 500;

        public int QuickWaitMilliseconds
        {
            get => _quickWaitMilliseconds;
            set
            {
                _quickWaitMilliseconds = value;
                OnPropertyChanged(nameof(QuickWaitMilliseconds));
            }
        }

        /// <summary>
        /// Validate accepts only 1 or 2 here.
        /// </summary>
        private int _cutoffMessageCount = 1;

        public int CutoffMessageCount
        {
            get => _cutoffMessageCount;
            set
            {
                _cutoffMessageCount = value;
                OnPropertyChanged(nameof(CutoffMessageCount));
            }
        }

        /// <summary>
        /// These three are not checked by Validate and do not notify bound controls when changed.
        /// </summary>
        public bool ReloadAfterSend { get; set; } = false;
        public int QueueBatchSize { get; set; } = 3;
        public string DefaultMessage { get; set; } = "مرحباً بك";

        /// <summary>
        /// True only when every timing value is at or above its minimum and CutoffMessageCount is 1
        /// or 2; there are no upper limits. Every default passes, for example ScanIntervalSeconds
        /// 30 against a minimum of 5. Setting ScanIntervalSeconds to 4 makes the whole result
        /// false.
        /// </summary>
        public bool Validate() =>
            ScanIntervalSeconds >= 5 &&
            TaskLoopIntervalSeconds >= 5 &&
            OpenChatDelaySeconds >= 1 &&
            ScrollDelaySeconds >= 1 &&
            AfterClickDelayMilliseconds >= 100 &&
            AfterFilterDelayMilliseconds >= 500 &&
            TypingDelayMilliseconds >= 100 &&
            MediaSendDelayMilliseconds >= 1000 &&
            PageLoadDelaySeconds >= 2 &&
            QuickWaitMilliseconds >= 100 &&
            (CutoffMessageCount == 1 || CutoffMessageCount == 2);
    }
}
