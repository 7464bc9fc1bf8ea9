// Stand-in for the message types of the S22.Xmpp package, which is not served here: only the
// members the client uses.
using System;

namespace S22.Xmpp.Im
{
    public class Message
    {
        public Message(string body)
        {
            Body = body;
        }

        public string Body { get; }
    }

    public class MessageEventArgs : EventArgs
    {
        public MessageEventArgs(Message message)
        {
            Message = message;
        }

        public Message Message { get; }
    }
}
