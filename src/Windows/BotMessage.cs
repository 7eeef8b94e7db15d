/*
 * Holds one incoming chat message and the progress of the bot's reply to it as a bindable object.
 * Every property backed by a field raises PropertyChanged when set, so a bound view refreshes. The
 * reply is tracked in three parts (text, voice and image), and each part has a sent flag, a sent
 * time and an error message. ContentType, TextStatus, VoiceStatus, ImageStatus and DisplayStatus
 * have no storage and are computed on every read from those fields. Because of that, several
 * setters also raise change events under the derived names. Reply and RawMessage read and write
 * ReplyText and Message.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace QuateFen.Windows
{
    public class BotMessage : INotifyPropertyChanged
    {
        // ===== الحقول الأساسية =====

        private int _id;
        private DateTime _time;
        private DateTime _extractionTime;
        private DateTime _messageTime;
        private string _sender;
        private string _phoneNumber;
        private string _message;
        private string _reply;
        private string _status;
        private DateTime _lastScanTime;
        private string _lastScanResult;
        private bool _hasReplied;
        private string _lastMessageId;
        private int _scanCount;
        private string _conversationId;
        private int _retryCount;
        private string _processingStage;
        private string _errorMessage;
        private bool _hasKeywordMatch;
        private string _matchedKeyword;
        private string _replyType;
        private string _replyStatus;
        private bool _textSent;
        private bool _voiceSent;
        private bool _imageSent;
        private DateTime _originalMessageTime;
        private DateTime _textSentTime;
        private DateTime _voiceSentTime;
        private DateTime _imageSentTime;
        private string _textErrorMessage;
        private string _voiceErrorMessage;
        private string _imageErrorMessage;
        private int _campaignId;
        /// <summary>
        /// This is the only nullable time field, so an unset reply time reads as null. The other
        /// DateTime fields read as DateTime.MinValue until they are assigned.
        /// </summary>
        private DateTime? _replyTime;
        private string _displayShort;
        private string _replyText;
        private string _mediaPath;
        private bool _mediaSent;
        private string _voicePath;
        private int _priority;

        // ===== الخصائص مع INotifyPropertyChanged =====

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Setters pass nameof explicitly instead of relying on CallerMemberName. That lets one
        /// setter announce several names, for example TextSent also announcing TextStatus and
        /// DisplayStatus.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            // With no subscribers the null-conditional call does nothing. Handlers run
            // synchronously on whatever thread called the setter.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        // وقت الإنشاء وآخر محاولة
        public DateTime CreatedAt { get; set; }
        /// <summary>
        /// These two auto-properties raise no PropertyChanged, so a bound view does not refresh
        /// when they change. LastAttempt stays null until it is set.
        /// </summary>
        public DateTime? LastAttempt { get; set; }

        // ===== الخصائص الأخرى =====

        public int CampaignId
        {
            get => _campaignId;
            set { _campaignId = value; OnPropertyChanged(nameof(CampaignId)); }
        }

        public int Id
        {
            get => _id;
            set { _id = value; OnPropertyChanged(nameof(Id)); }
        }

        public DateTime Time
        {
            get => _time;
            set { _time = value; OnPropertyChanged(nameof(Time)); }
        }

        public DateTime ExtractionTime
        {
            get => _extractionTime;
            set { _extractionTime = value; OnPropertyChanged(nameof(ExtractionTime)); }
        }

        public DateTime MessageTime
        {
            get => _messageTime;
            set { _messageTime = value; OnPropertyChanged(nameof(MessageTime)); }
        }

        public string Sender
        {
            get => _sender;
            set { _sender = value; OnPropertyChanged(nameof(Sender)); }
        }

        public string PhoneNumber
        {
            get => _phoneNumber;
            set { _phoneNumber = value; OnPropertyChanged(nameof(PhoneNumber)); }
        }

        public string Message
        {
            get => _message;
            set { _message = value; OnPropertyChanged(nameof(Message)); }
        }

        /// <summary>
        /// خاصية للتوافق مع الكود القديم
        /// </summary>
        public string Reply
        {
            // Reply has no field of its own. A change made through it is announced under the name
            // ReplyText, not Reply.
            get => ReplyText;
            set => ReplyText = value;
        }

        public string Status
        {
            get => _status;
            set { _status = value; OnPropertyChanged(nameof(Status)); }
        }

        public DateTime? ReplyTime
        {
            get => _replyTime;
            set { _replyTime = value; OnPropertyChanged(nameof(ReplyTime)); }
        }

        public DateTime LastScanTime
        {
            get => _lastScanTime;
            set { _lastScanTime = value; OnPropertyChanged(nameof(LastScanTime)); }
        }

        public string LastScanResult
        {
            get => _lastScanResult;
            set { _lastScanResult = value; OnPropertyChanged(nameof(LastScanResult)); }
        }

        public bool HasReplied
        {
            get => _hasReplied;
            set
            {
                _hasReplied = value;
                OnPropertyChanged(nameof(HasReplied));
                // DisplayStatus checks HasReplied before anything else, so it must be re-announced
                // whenever this flag changes.
                OnPropertyChanged(nameof(DisplayStatus));
            }
        }

        public string LastMessageId
        {
            get => _lastMessageId;
            set { _lastMessageId = value; OnPropertyChanged(nameof(LastMessageId)); }
        }

        public int ScanCount
        {
            get => _scanCount;
            set { _scanCount = value; OnPropertyChanged(nameof(ScanCount)); }
        }

        public string ConversationId
        {
            get => _conversationId;
            set { _conversationId = value; OnPropertyChanged(nameof(ConversationId)); }
        }

        public int RetryCount
        {
            get => _retryCount;
            set
            {
                _retryCount = value;
                OnPropertyChanged(nameof(RetryCount));
                // DisplayStatus reads RetryCount, so bound status text is told to refresh as well.
                OnPropertyChanged(nameof(DisplayStatus));
            }
        }

        public string ProcessingStage
        {
            get => _processingStage;
            set { _processingStage = value; OnPropertyChanged(nameof(ProcessingStage)); }
        }

        public string ErrorMessage
        {
            get => _errorMessage;
            set { _errorMessage = value; OnPropertyChanged(nameof(ErrorMessage)); }
        }

        public bool HasKeywordMatch
        {
            get => _hasKeywordMatch;
            set
            {
                _hasKeywordMatch = value;
                OnPropertyChanged(nameof(HasKeywordMatch));
                // When this is false, DisplayStatus stops early with the no-keyword text, so the
                // display is refreshed here.
                OnPropertyChanged(nameof(DisplayStatus));
            }
        }

        public string MatchedKeyword
        {
            get => _matchedKeyword;
            set { _matchedKeyword = value; OnPropertyChanged(nameof(MatchedKeyword)); }
        }

        public string ReplyType
        {
            get => _replyType;
            set
            {
                _replyType = value;
                OnPropertyChanged(nameof(ReplyType));
                // ContentType returns ReplyType whenever it is non-empty, so its binding is
                // refreshed too.
                OnPropertyChanged(nameof(ContentType));
            }
        }

        public string ReplyStatus
        {
            get => _replyStatus;
            set { _replyStatus = value; OnPropertyChanged(nameof(ReplyStatus)); }
        }

        public bool TextSent
        {
            get => _textSent;
            set
            {
                _textSent = value;
                OnPropertyChanged(nameof(TextSent));
                // Both TextStatus and DisplayStatus are computed from TextSent. The voice and
                // image setters below follow the same pattern with their own status property.
                OnPropertyChanged(nameof(TextStatus));
                OnPropertyChanged(nameof(DisplayStatus));
            }
        }

        public bool VoiceSent
        {
            get => _voiceSent;
            set
            {
                _voiceSent = value;
                OnPropertyChanged(nameof(VoiceSent));
                OnPropertyChanged(nameof(VoiceStatus));
                OnPropertyChanged(nameof(DisplayStatus));
            }
        }

        public bool ImageSent
        {
            get => _imageSent;
            set
            {
                _imageSent = value;
                OnPropertyChanged(nameof(ImageSent));
                OnPropertyChanged(nameof(ImageStatus));
                OnPropertyChanged(nameof(DisplayStatus));
            }
        }

        public DateTime OriginalMessageTime
        {
            get => _originalMessageTime;
            set { _originalMessageTime = value; OnPropertyChanged(nameof(OriginalMessageTime)); }
        }

        public DateTime TextSentTime
        {
            get => _textSentTime;
            set { _textSentTime = value; OnPropertyChanged(nameof(TextSentTime)); }
        }

        public DateTime VoiceSentTime
        {
            get => _voiceSentTime;
            set { _voiceSentTime = value; OnPropertyChanged(nameof(VoiceSentTime)); }
        }

        public DateTime ImageSentTime
        {
            get => _imageSentTime;
            set { _imageSentTime = value; OnPropertyChanged(nameof(ImageSentTime)); }
        }

        public string TextErrorMessage
        {
            get => _textErrorMessage;
            set
            {
                _textErrorMessage = value;
                OnPropertyChanged(nameof(TextErrorMessage));
                // An error message only produces the failure mark while TextSent is false, so this
                // setter must refresh the same derived properties as TextSent.
                OnPropertyChanged(nameof(TextStatus));
                OnPropertyChanged(nameof(DisplayStatus));
            }
        }

        public string VoiceErrorMessage
        {
            get => _voiceErrorMessage;
            set
            {
                _voiceErrorMessage = value;
                OnPropertyChanged(nameof(VoiceErrorMessage));
                OnPropertyChanged(nameof(VoiceStatus));
                OnPropertyChanged(nameof(DisplayStatus));
            }
        }

        public string ImageErrorMessage
        {
            get => _imageErrorMessage;
            set
            {
                _imageErrorMessage = value;
                OnPropertyChanged(nameof(ImageErrorMessage));
                OnPropertyChanged(nameof(ImageStatus));
                OnPropertyChanged(nameof(DisplayStatus));
            }
        }

        /// <summary>
        /// الرسالة الخام (للعرض)
        /// </summary>
        public string RawMessage
        {
            // RawMessage has no storage; changes made through it are announced as Message, not
            // RawMessage.
            get => Message;
            set => Message = value;
        }

        /// <summary>
        /// نوع المحتوى (بديل لـ ReplyType)
        /// </summary>
        public string ContentType
        {
            get
            {
                // A non-empty ReplyType always wins. Otherwise ImageSent is checked before
                // VoiceSent, so a reply with both image and voice sent reads as image, and one
                // with neither reads as text.
                if (!string.IsNullOrEmpty(ReplyType))
                    return ReplyType;
                if (ImageSent)
                    return "image";
                if (VoiceSent)
                    return "voice";
                return "text";
            }
        }

        /// <summary>
        /// حالة النص (رمز)
        /// </summary>
        public string TextStatus
        {
            get
            {
                // The sent flag is checked before the error text, so a part that succeeded after
                // an earlier failure shows the success mark even while its error text is still
                // set. With neither a sent flag nor an error, it shows the pending mark.
                if (TextSent)
                    return "✅";
                if (!string.IsNullOrEmpty(TextErrorMessage))
                    return "❌";
                return "⏳";
            }
        }

        /// <summary>
        /// حالة الصوت (رمز)
        /// </summary>
        public string VoiceStatus
        {
            get
            {
                // Uses the same order as TextStatus: sent first, then error, then pending.
                if (VoiceSent)
                    return "✅";
                if (!string.IsNullOrEmpty(VoiceErrorMessage))
                    return "❌";
                return "⏳";
            }
        }

        /// <summary>
        /// حالة الصورة (رمز)
        /// </summary>
        public string ImageStatus
        {
            get
            {
                // Uses the same order as TextStatus; this is the flag ContentType and
                // DisplayStatus read for the image part.
                if (ImageSent)
                    return "✅";
                if (!string.IsNullOrEmpty(ImageErrorMessage))
                    return "❌";
                return "⏳";
            }
        }

        public string DisplayShort
        {
            get => _displayShort;
            set { _displayShort = value; OnPropertyChanged(nameof(DisplayShort)); }
        }

        public string ReplyText
        {
            get => _replyText;
            set { _replyText = value; OnPropertyChanged(nameof(ReplyText)); }
        }

        public string VoicePath
        {
            get => _voicePath;
            set { _voicePath = value; OnPropertyChanged(nameof(VoicePath)); }
        }

        public string MediaPath
        {
            get => _mediaPath;
            set { _mediaPath = value; OnPropertyChanged(nameof(MediaPath)); }
        }

        /// <summary>
        /// MediaSent is a separate flag from ImageSent. ContentType, ImageStatus and DisplayStatus
        /// read ImageSent, not this one.
        /// </summary>
        public bool MediaSent
        {
            get => _mediaSent;
            set
            {
                _mediaSent = value;
                OnPropertyChanged(nameof(MediaSent));
                OnPropertyChanged(nameof(DisplayStatus));
            }
        }

        public int Priority
        {
            get => _priority;
            set { _priority = value; OnPropertyChanged(nameof(Priority)); }
        }

        /// <summary>
        /// Checks run top to bottom and the first true condition decides the text. HasReplied
        /// overrides every part flag and error, and a missing keyword match is reported before any
        /// send progress.
        /// </summary>
        public string DisplayStatus
        {
            get
            {
                // الحالات المبسطة والواضحة
                if (HasReplied)
                    return "✅ تم الرد كاملاً";

                if (!HasKeywordMatch)
                    return "⚠️ لا يوجد كلمة مفتاحية";

                // This comes before the error checks, so all three parts sent reads the same as
                // HasReplied, even if error messages remain.
                if (TextSent && VoiceSent && ImageSent)
                    return "✅ تم الرد كاملاً";

                // حالات مع أخطاء
                if (TextSent && VoiceSent && !ImageSent && !string.IsNullOrEmpty(ImageErrorMessage))
                    return "⚠️ نص+فويس (فشل الصورة)";

                // Example: HasKeywordMatch true, TextSent true, VoiceSent false and
                // VoiceErrorMessage set returns the text-only, voice-failed status here. The image
                // fields are ignored, because image is only examined once voice is sent.
                if (TextSent && !VoiceSent && !string.IsNullOrEmpty(VoiceErrorMessage))
                    return "⚠️ نص فقط (فشل الفويس)";

                // A text failure is shown only while text is unsent. Once TextSent is true, an old
                // TextErrorMessage no longer changes this property.
                if (!TextSent && !string.IsNullOrEmpty(TextErrorMessage))
                    return "❌ فشل النص";

                // حالات في الإنتظار
                if (!TextSent && string.IsNullOrEmpty(TextErrorMessage))
                    return "🔄 في انتظار النص";

                // The pending states mirror the failure checks above, but with an empty error
                // message, and they advance through text, then voice, then image.
                if (TextSent && !VoiceSent && string.IsNullOrEmpty(VoiceErrorMessage))
                    return "🔄 في انتظار الفويس";

                if (TextSent && VoiceSent && !ImageSent && string.IsNullOrEmpty(ImageErrorMessage))
                    return "🔄 في انتظار الصورة";

                // حالات خاصة
                if (RetryCount >= 3)
                    return "❌ فشل نهائي";

                if (RetryCount > 0)
                    return $"🔄 إعادة محاولة ({RetryCount}/3)";

                return "🆕 في الانتظار";
            }
        }
    }
}
