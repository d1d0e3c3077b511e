/*
 * Message types sent through the MvvmLight messenger, each deriving from MessageBase. Only
 * LoggedInMessage and LogExceptionMessage carry data, a token string and an exception string. The
 * other messages carry nothing, so receivers react to the message type alone.
 */
namespace DesktopPlayer.Controls
{
    public class LoggedInMessage : GalaSoft.MvvmLight.Messaging.MessageBase
    {
        public string Token { get; set; }

        public LoggedInMessage()
        {
        }
    }

    public class LoggedOutMessage : GalaSoft.MvvmLight.Messaging.MessageBase
    {
        public LoggedOutMessage()
        {
        }
    }

    public class ChannelPickedMessage : GalaSoft.MvvmLight.Messaging.MessageBase
    {
        public ChannelPickedMessage()
        {
        }
    }

    public class LoadedChannelListMessage : GalaSoft.MvvmLight.Messaging.MessageBase
    {
        public LoadedChannelListMessage()
        {
        }
    }

    public class LoadedPresentationListMessage : GalaSoft.MvvmLight.Messaging.MessageBase
    {
        public LoadedPresentationListMessage()
        {
        }
    }

    public class PresentationPickedMessage : GalaSoft.MvvmLight.Messaging.MessageBase
    {
        public PresentationPickedMessage()
        {
        }
    }

    public class LogExceptionMessage : GalaSoft.MvvmLight.Messaging.MessageBase
    {
        public string ExceptionString { get; set; }

        /// <summary>
        /// Receivers get the exception already rendered as text, not the Exception object.
        /// </summary>
        public LogExceptionMessage(string ex)
        {
            this.ExceptionString = ex;
        }
    }
}
