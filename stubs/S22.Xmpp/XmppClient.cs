// Stand-in for the XMPP client of the S22.Xmpp package, which is not served here: a small client
// with only the members the program uses. It connects over TCP, opens the XMPP stream, upgrades it
// with STARTTLS, signs in with SASL PLAIN, binds a resource, sends its presence and raises Message,
// on its own reader thread, for each message stanza that has a body.
using System;
using System.IO;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Text;
using System.Threading;
using System.Xml;
using System.Xml.Linq;
using S22.Xmpp.Im;

namespace S22.Xmpp.Client
{
    public class XmppClient
    {
        private const string ClientNamespace = "jabber:client";
        private const string StreamNamespace = "http://etherx.jabber.org/streams";
        private const string TlsNamespace = "urn:ietf:params:xml:ns:xmpp-tls";
        private const string SaslNamespace = "urn:ietf:params:xml:ns:xmpp-sasl";
        private const string BindNamespace = "urn:ietf:params:xml:ns:xmpp-bind";

        private readonly string hostname;
        private readonly string username;
        private readonly string password;
        private readonly int port;
        private readonly bool tls;
        private readonly RemoteCertificateValidationCallback validate;

        private TcpClient tcpClient;
        private Stream stream;
        private XmlReader reader;
        private volatile bool connected;

        public XmppClient(string hostname, string username, string password, int port, bool tls, RemoteCertificateValidationCallback validate)
        {
            this.hostname = hostname;
            this.username = username;
            this.password = password;
            this.port = port;
            this.tls = tls;
            this.validate = validate;
        }

        /// <summary>
        /// True from the binding of the resource until Close or the end of the stream.
        /// </summary>
        public bool Connected => connected;

        public event EventHandler<MessageEventArgs> Message;

        public void Connect(string resource)
        {
            tcpClient = new TcpClient(hostname, port);
            stream = tcpClient.GetStream();
            var features = OpenStream();

            if (tls)
            {
                if (features.Element(XName.Get("starttls", TlsNamespace)) == null)
                {
                    throw new IOException("The server does not offer STARTTLS.");
                }
                Send(new XElement(XName.Get("starttls", TlsNamespace)));
                Expect(ReadElement(), "proceed");
                var sslStream = new SslStream(stream, false, validate);
                sslStream.AuthenticateAsClient(hostname);
                stream = sslStream;
                OpenStream();
            }

            // SASL PLAIN: an empty authorization id, then the user name and the password.
            var credentials = Convert.ToBase64String(Encoding.UTF8.GetBytes("\0" + username + "\0" + password));
            Send(new XElement(XName.Get("auth", SaslNamespace), new XAttribute("mechanism", "PLAIN"), credentials));
            if (ReadElement()?.Name.LocalName != "success")
            {
                throw new AuthenticationException("The server refused the user name or the password.");
            }
            OpenStream();

            var bind = new XElement(XName.Get("bind", BindNamespace));
            if (!string.IsNullOrEmpty(resource))
            {
                bind.Add(new XElement(XName.Get("resource", BindNamespace), resource));
            }
            Send(new XElement("iq", new XAttribute("type", "set"), new XAttribute("id", "bind"), bind));
            if ((string)Expect(ReadElement(), "iq").Attribute("type") != "result")
            {
                throw new IOException("The server did not bind the resource.");
            }

            Send(new XElement("presence"));
            connected = true;
            new Thread(ReadStanzas) { IsBackground = true }.Start();
        }

        public void Close()
        {
            connected = false;
            if (stream == null)
            {
                return;
            }
            try
            {
                Send("</stream:stream>");
            }
            catch (IOException)
            {
                // The connection is already gone; the socket is closed below all the same.
            }
            tcpClient.Close();
        }

        /// <summary>
        /// Sends the stream header and returns the server's stream features. Each (re)start of the
        /// stream gets a new reader, as the server's new stream starts a new document.
        /// </summary>
        private XElement OpenStream()
        {
            Send("<?xml version='1.0'?><stream:stream xmlns='" + ClientNamespace + "' xmlns:stream='" + StreamNamespace +
                 "' to='" + hostname + "' version='1.0'>");
            reader = XmlReader.Create(stream, new XmlReaderSettings { CloseInput = false });
            reader.MoveToContent();
            return Expect(ReadElement(), "features");
        }

        private void ReadStanzas()
        {
            try
            {
                XElement stanza;
                while ((stanza = ReadElement()) != null)
                {
                    var body = stanza.Element(XName.Get("body", ClientNamespace));
                    if (stanza.Name == XName.Get("message", ClientNamespace) && body != null)
                    {
                        Message?.Invoke(this, new MessageEventArgs(new Im.Message(body.Value)));
                    }
                }
            }
            catch (IOException)
            {
            }
            catch (XmlException)
            {
            }
            catch (ObjectDisposedException)
            {
            }
            // The stream has ended, whether the server closed it, the connection broke or Close ran.
            connected = false;
        }

        /// <summary>
        /// Reads the next child of the stream, or null when the server ends the stream. The reader
        /// stops at the child's end tag and reads no further, so nothing that follows it is taken
        /// from the connection before it is needed (the TLS handshake after "proceed", for one).
        /// </summary>
        private XElement ReadElement()
        {
            do
            {
                if (!reader.Read() || reader.NodeType == XmlNodeType.EndElement)
                {
                    return null;
                }
            } while (reader.NodeType != XmlNodeType.Element);

            return BuildElement();
        }

        private XElement BuildElement()
        {
            var element = new XElement(XName.Get(reader.LocalName, reader.NamespaceURI));
            var empty = reader.IsEmptyElement;
            while (reader.MoveToNextAttribute())
            {
                if (reader.NamespaceURI != "http://www.w3.org/2000/xmlns/")
                {
                    element.SetAttributeValue(XName.Get(reader.LocalName, reader.NamespaceURI), reader.Value);
                }
            }
            if (empty)
            {
                return element;
            }

            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        element.Add(BuildElement());
                        break;
                    case XmlNodeType.Text:
                    case XmlNodeType.CDATA:
                    case XmlNodeType.Whitespace:
                    case XmlNodeType.SignificantWhitespace:
                        element.Add(reader.Value);
                        break;
                    case XmlNodeType.EndElement:
                        return element;
                }
            }
            throw new EndOfStreamException();
        }

        private static XElement Expect(XElement element, string localName)
        {
            if (element?.Name.LocalName != localName)
            {
                throw new IOException("Expected '" + localName + "' from the server but got: " + element);
            }
            return element;
        }

        private void Send(XElement element)
        {
            Send(element.ToString(SaveOptions.DisableFormatting));
        }

        private void Send(string xml)
        {
            var bytes = Encoding.UTF8.GetBytes(xml);
            stream.Write(bytes, 0, bytes.Length);
            stream.Flush();
        }
    }
}
