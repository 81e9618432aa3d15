/*
 * Collects user-facing notifications in one shared observable list and supplies the color lookup
 * used to display them. Static helpers build a MessageEvent tagged with a one-letter type: "I" for
 * info, "F" for error, "T" for success and "L" for long. Every helper except LongMessage hands the
 * add to DispatcherHelper.RunOnMainThread rather than changing the list directly. LogMessage2 and
 * InfoMessage return early when the NotificationLevel setting is ErrorsOnly, while the error
 * helpers ignore that setting. Several helpers pass text through CleanMessage, and
 * MessageColorConverter turns the stored type letter back into a background brush from application
 * resources.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using SevenZip;

namespace Melratra
{
    /// <summary>
    /// One notification row holding its text, the one-letter type that MessageColorConverter maps
    /// to a color, and its local creation time. Each property setter raises PropertyChanged, so
    /// bound list items refresh when a value is replaced.
    /// </summary>
    public class MessageEvent : INotifyPropertyChanged
    {
        private string message;
        public string messageType;
        public string messageTime;

        public MessageEvent(string msg, string msgtype)
        {
            this.Message = msg;
            this.MessageType = msgtype;
            // Uses the 24-hour local clock, so an entry created at 2:05:09 pm shows "14:05:09".
            this.MessageTime = DateTime.Now.ToString("HH:mm:ss");
        }
        public string Message {
            get { return this.message; }
            set { this.message = value;
                OnPropertyChanged("Message");
            }
        }
        public string MessageType {
            get { return this.messageType; }
            set { this.messageType = value;
                OnPropertyChanged("MessageType");
            }
        }
        public string MessageTime {
            get { return this.messageTime; }
            set { this.messageTime = value;
                OnPropertyChanged("MessageTime");
            }
        }
        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string propertyName) {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    /// <summary>
    /// Process-wide holder of the notification list. Lazy&lt;T&gt; builds the single instance on
    /// the first read of Instance and, in its default mode, does so once even across threads.
    /// </summary>
    public sealed class MyEventAggregator
    {
        private static readonly Lazy<MyEventAggregator> lazy =
            new Lazy<MyEventAggregator>(() => new MyEventAggregator());
        public static MyEventAggregator Instance { get { return lazy.Value; } }

        /// <summary>
        /// This is the single list that MessageControl binds to and that every static helper here
        /// appends to.
        /// </summary>
        private ObservableCollection<MessageEvent> _messageCollection = new ObservableCollection<MessageEvent>();
        public ObservableCollection<MessageEvent> MessageCollection {
            get { return this._messageCollection; }
        }

        /// <summary>
        /// Show an OK notification in the MessageControl
        /// </summary>
        public static void LogMessage2(string message, string add = "")
        {
            // Null or empty text adds no entry at all.
            if (String.IsNullOrEmpty(message)) {
                return;
            }
            if (Properties.Settings.Default.NotificationLevel == MessageVerbosityLevels.ErrorsOnly) { // Do not show normal messages if user does not want
                return;
            }
            // Only the argument is cleaned, because message itself serves as the format string.
            // For example, message "Saved {0}" with add "a{b}" yields "Saved a｛b｝".
            add = CleanMessage(add);
            
            DispatcherHelper.RunOnMainThread(() =>
            {
                if (MyEventAggregator.Instance.MessageCollection == null) {
                    return; // for tests
                }
                try {
                    // A brace in message that is not a valid placeholder makes string.Format throw
                    // FormatException. Control then goes to the catch below, and no entry is
                    // added.
                    string message_2 = string.Format(message, (object)add);
                    MyEventAggregator.Instance.MessageCollection.Add(new MessageEvent(message_2, "I"));
                } catch (Exception Exception) {
                    Thread.Sleep(50);
                    try {
                        // The telemetry report joins the exception text, the raw format string and
                        // the text of the last list entry. If the list is empty, the indexer
                        // throws and the inner catch reports that exception instead.
                        string NewMessage = Exception.Message + Environment.NewLine + message + Environment.NewLine + MyEventAggregator.Instance.MessageCollection[MyEventAggregator.Instance.MessageCollection.Count() - 1].Message; //share the stack...
                        Exception FixException = new Exception(NewMessage, Exception);
                        Telemetry.TrackException(FixException);
                    } catch (Exception e) {
                        Telemetry.TrackException(e);
                    }
                }
            });
        }

        /// <summary>
        /// Show an error notification in the MessageControl
        /// </summary>
        public static void LogError2(string message, string add = "")
        {
            // Unlike LogMessage2, this helper ignores NotificationLevel, so errors are added even
            // under ErrorsOnly.
            if (String.IsNullOrEmpty(message)) {
                return;
            }
            add = CleanMessage(add);

            DispatcherHelper.RunOnMainThread(() => {
                if (MyEventAggregator.Instance.MessageCollection == null) {
                    return; // for tests
                }
                try {
                    // Type "F" selects the error brush, and the warning-sign prefix also marks the
                    // entry in its text.
                    MyEventAggregator.Instance.MessageCollection.Add(new MessageEvent("⚠ " + string.Format(message, (object)add), "F"));
                } catch (Exception Exception) {
                    Thread.Sleep(50);
                    try {
                        string NewMessage = Exception.Message + Environment.NewLine + message + Environment.NewLine + MyEventAggregator.Instance.MessageCollection[MyEventAggregator.Instance.MessageCollection.Count() - 1].Message; //share the stack...
                        Exception FixException = new Exception(NewMessage, Exception);
                        Telemetry.TrackException(FixException);
                    } catch (Exception e) {
                        Telemetry.TrackException(e);
                    }
                }
            });
        }

        /// <summary>
        /// Adds message as an error exactly as given, without CleanMessage or string.Format, so
        /// braces and newlines are kept.
        /// </summary>
        public static void LogErrorWithBrackets(string message) {
            if (String.IsNullOrEmpty(message)) {
                return;
            }
            DispatcherHelper.RunOnMainThread(() => {
                if (MyEventAggregator.Instance.MessageCollection == null) {
                    return; // for tests
                }
                try {
                    MyEventAggregator.Instance.MessageCollection.Add(new MessageEvent("⚠ " + message, "F"));
                } catch (Exception Exception) {
                    Thread.Sleep(50);
                    try {
                        string NewMessage = Exception.Message + Environment.NewLine + message + Environment.NewLine + MyEventAggregator.Instance.MessageCollection[MyEventAggregator.Instance.MessageCollection.Count() - 1].Message; //share the stack...
                        Exception FixException = new Exception(NewMessage, Exception);
                        Telemetry.TrackException(FixException);
                    } catch (Exception e) {
                        Telemetry.TrackException(e);
                    }
                }
            });
        }

        public static void LogException(string message)
        {
            // There is no empty check here, so null or empty input becomes an empty string and
            // still adds an entry reading "⚠ ".
            message = CleanMessage(message);
            DispatcherHelper.RunOnMainThread(() => {
                if (MyEventAggregator.Instance.MessageCollection == null) {
                    return; // for tests
                }
                try {
                    MyEventAggregator.Instance.MessageCollection.Add(new MessageEvent("⚠ " + message, "F"));
                } catch (Exception Exception) {
                    Thread.Sleep(50);
                    try {
                        string NewMessage = Exception.Message + Environment.NewLine + message + Environment.NewLine + MyEventAggregator.Instance.MessageCollection[MyEventAggregator.Instance.MessageCollection.Count() - 1].Message; //share the stack...
                        Exception FixException = new Exception(NewMessage, Exception);
                        Telemetry.TrackException(FixException);
                    } catch (Exception e) {
                        Telemetry.TrackException(e);
                    }
                }
            });
        }
        public static void LogException(Exception ex) {
            // ex.TrimException() supplies the text, which is cleaned before dispatch so the lambda
            // captures only the final string.
            string message = CleanMessage(ex.TrimException());
            DispatcherHelper.RunOnMainThread(() => {
                if (MyEventAggregator.Instance.MessageCollection == null) {
                    return; // for tests
                }
                try {
                    MyEventAggregator.Instance.MessageCollection.Add(new MessageEvent("⚠ " + message, "F"));
                } catch (Exception Exception) {
                    Thread.Sleep(50);
                    try {
                        string NewMessage = Exception.Message + Environment.NewLine + message + Environment.NewLine + MyEventAggregator.Instance.MessageCollection[MyEventAggregator.Instance.MessageCollection.Count() - 1].Message; //share the stack...
                        Exception FixException = new Exception(NewMessage, Exception);
                        Telemetry.TrackException(FixException);
                    } catch (Exception e) {
                        Telemetry.TrackException(e);
                    }
                }
            });
        }

        /// <summary>
        /// Text is added uncleaned and unformatted, and unlike LogMessage2 this method does not
        /// skip empty text.
        /// </summary>
        public static void InfoMessage(string message) {
            if (Properties.Settings.Default.NotificationLevel == MessageVerbosityLevels.ErrorsOnly) { // Do not show normal messages if user does not want
                return;
            }
            DispatcherHelper.RunOnMainThread(() => {
                if (MyEventAggregator.Instance.MessageCollection == null) {
                    return; // for tests
                }
                try {
                    MyEventAggregator.Instance.MessageCollection.Add(new MessageEvent(message, "I"));
                } catch (Exception Exception) {
                    Thread.Sleep(50);
                    try {
                        string NewMessage = Exception.Message + Environment.NewLine + message + Environment.NewLine + MyEventAggregator.Instance.MessageCollection[MyEventAggregator.Instance.MessageCollection.Count() - 1].Message; //share the stack...
                        Exception FixException = new Exception(NewMessage, Exception);
                        Telemetry.TrackException(FixException);
                    } catch (Exception e) {
                        Telemetry.TrackException(e);
                    }
                }
            });
        }
        /// <summary>
        /// Adds the entry on the calling thread, not through DispatcherHelper. Type "L" entries
        /// appear in the list, but MessageControl neither logs them nor expands or sets the title
        /// for them.
        /// </summary>
        public static void LongMessage(string message) {
            message = CleanMessage(message);
            if (MyEventAggregator.Instance.MessageCollection == null) {
                return; // for tests
            }
            MyEventAggregator.Instance.MessageCollection.Add(new MessageEvent(message, "L"));
        }

        /// <summary>
        /// Records either outcome of a check. When test is true, MessageGreen is added as success
        /// "T"; otherwise MessageRed is added as error "F" with the warning sign. Neither text is
        /// cleaned, and NotificationLevel is ignored.
        /// </summary>
        public static void TwoMessages(bool test, string MessageGreen, string MessageRed)
        {
            DispatcherHelper.RunOnMainThread(() => {
                if (MyEventAggregator.Instance.MessageCollection == null) {
                    return; // for tests
                }
                if (test)
                    MyEventAggregator.Instance.MessageCollection.Add(new MessageEvent(MessageGreen, "T"));
                else
                    MyEventAggregator.Instance.MessageCollection.Add(new MessageEvent("⚠ " + MessageRed, "F"));
            });
        }

        //preprocess message (replace {} with full-width alternatives) and remove new line
        internal static string CleanMessage(string message) {
            // Null and empty both map to an empty string. For example, "a {x}" + NewLine + "b"
            // becomes "a ｛x｝ b". Only Environment.NewLine is replaced, so a lone line-feed stays
            // on platforms where NewLine is "\r\n".
            if (String.IsNullOrEmpty(message)) {  return String.Empty; }
            return message.Replace("{", "｛").Replace("}", "｝").Replace(Environment.NewLine, " "); 
        }
    }

    /// <summary>
    /// Maps a MessageEvent type letter to a background resource: "T" gives the success brush, "F"
    /// the error brush, and any other letter, including "I" and "L", the info brush.
    /// </summary>
    [ValueConversion(typeof(string), typeof(string))]
    public class MessageColorConverter : IValueConverter
    {
        public Object Convert(Object value, Type targetType, Object parameter, System.Globalization.CultureInfo culture)
        {
            // A non-string value makes the cast throw. A null value returns the Color Colors.Gray
            // rather than a brush resource, and TryFindResource returns null when a key is
            // missing.
            var v = (string)value;
            if (v == null)
                return Colors.Gray;
            if (v == "T")
                return Application.Current.TryFindResource("MessageSuccessBackgroundBrush");
            else if (v == "F")
                return Application.Current.TryFindResource("MessageErrorBackgroundBrush");
            else
                return Application.Current.TryFindResource("MessageInfoBackgroundBrush");
        }

        public Object ConvertBack(Object value, Type targetType, Object parameter, System.Globalization.CultureInfo culture)
        {
            // The converter is for one-way binding only.
            throw new NotImplementedException();
        }
    }
}
