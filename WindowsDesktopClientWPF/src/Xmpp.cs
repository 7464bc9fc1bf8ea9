/*
 * Keeps one static XMPP client that receives push requests and shows each one as a Push
 * confirmation window. Connect closes any earlier client and builds a new one, and a background
 * worker makes the connection and subscribes MessageEvent only after Connect succeeds. Each
 * message body is parsed as XML for its msg and confKey elements, and any Push still open is
 * closed. A worker started on the UI thread then shows a new Push modally from its completion
 * handler. Server certificates are accepted only when the TLS check reports no errors.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Windows;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Linq;
using S22.Xmpp.Client;
using S22.Xmpp.Im;
using Utilities;
using WindowsDesktopClientWPF.Options;
using WindowsDesktopClientWPF.Properties;
using MessageBox = System.Windows.MessageBox;

namespace WindowsDesktopClientWPF
{
	public class Xmpp
	{
		/// <summary>
		/// Replaced on each Connect; the old client is unsubscribed and closed first.
		/// </summary>
		private static XmppClient client;

		/// <summary>
		/// The Push window now showing: set when it is built and cleared by that window's own
		/// closing handler.
		/// </summary>
		private static Push currentRequest;

		private static BackgroundWorker pushWorker;

		private static BackgroundWorker connectWorker;

		private static readonly SwivelSettings settings = SwivelSettings.Instance;

		/// <summary>
		/// Set from the last parsed message; a missing msg or confKey element sets null.
		/// </summary>
		private static string message;

		private static string confKey;

		public static void ClearCurrentRequest()
		{
			currentRequest = null;
		}

		/// <summary>
		///     Flush the current connection
		/// </summary>
		/// <param name="userName"></param>
		public static void Connect(string userName)
		{
			var xmppHost = settings.XMPPHost;

			if (string.IsNullOrEmpty(xmppHost))
			{
				return;
			}

			// A client that failed or dropped its connection is closed too, and stops handling messages.
			if (client != null)
			{
				LoggerManager.GetLogger(Settings.Default.LoggingLevel).LogDebug("Disconnecting from Xmpp server");
				client.Message -= MessageEvent;
				client.Close();
			}

			ConnectToXmpp(xmppHost, userName, "XMPP_PASSWORD_PLACEHOLDER");
		}

		private static void ConnectToXmpp(string hostname, string username, string password)
		{
			LoggerManager.GetLogger(Settings.Default.LoggingLevel).LogDebug("Connecting to Xmpp server");
			// Port 5222 is the standard XMPP client port; certificate checks go through
			// ValidateServerCertificate.
			client = new XmppClient(hostname, username, password, 5222, true, ValidateServerCertificate);
			connectWorker = new BackgroundWorker();
			connectWorker.DoWork += ConnectDoWork;
			connectWorker.RunWorkerAsync();
		}

		/// <summary>
		/// Listen for messages
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private static void MessageEvent(object sender, EventArgs e)
		{
			LoggerManager.GetLogger(Settings.Default.LoggingLevel).LogDebug("Push message received");
			var messageArgs = e as MessageEventArgs;
			// When the event args are not MessageEventArgs, nothing is parsed, but a Push is still
			// shown below with the values left from the previous message.
			if (messageArgs == null)
			{
				System.Console.WriteLine("No message received");
			}
			else
			{
				System.Console.WriteLine("Message received:" + messageArgs.Message.Body);
				XDocument document;
				try
				{
					document = XDocument.Parse(messageArgs.Message.Body);
				}
				catch (XmlException exception)
				{
					LoggerManager.GetLogger(Settings.Default.LoggingLevel).LogError("Push message is not valid XML.\nException : " + exception);
					return;
				}
				var swivelMessage = document.Root;

				if (swivelMessage != null)
				{
					confKey = swivelMessage.Element("confKey")?.Value;
					message = swivelMessage.Element("msg")?.Value;
				}

				var request = currentRequest;
				// Copied to a local so the lambda closes the window that is current at this
				// moment; closing it runs its closing handler, which clears currentRequest.
				request?.Dispatcher.Invoke(() => request.Close());
			}
			pushWorker = new BackgroundWorker();
			pushWorker.DoWork += PushDoWork;
			pushWorker.RunWorkerCompleted += PushRunWorkerCompleted;
			pushWorker.WorkerSupportsCancellation = true;

			// The worker starts on the UI thread, so that its completion builds the window there, and
			// it carries this message's values, which the next message may overwrite meanwhile.
			var values = new[] { message, confKey };
			System.Windows.Application.Current.Dispatcher.Invoke(() => pushWorker.RunWorkerAsync(values));

		}

		private static void PushDoWork(object sender, DoWorkEventArgs e)
		{
			// Passes the values straight through; the worker exists so the completion handler runs
			// on the thread that started it.
			e.Result = e.Argument;
		}

		private static void PushRunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
			if (e.Error != null)
			{
				Console.WriteLine(e.Error.ToString());
				MessageBox.Show(Taskbar.GetTaskbar(), e.Error.ToString());
			}
			else
			{
				// Build the modal windows
				var values = (string[])e.Result;
				currentRequest = new Push(values[0], values[1]);
				// ShowDialog blocks until the window closes; MessageEvent closes it early when
				// another message arrives.
				currentRequest.ShowDialog();
			}
		}

		private static void ConnectDoWork(object sender, DoWorkEventArgs e)
		{
			try
			{
				client.Connect(settings.XMPPHost);
				// Subscribed only after a successful connect; on failure no handler is attached
				// and nothing here retries.
				client.Message += MessageEvent;
				Taskbar.GetTaskbar().DisplayBalloon(Resources.Xmpp_Balloon_Connecting_Title, Resources.Xmpp_Balloon_Connecting_Body, 6000);
			}
			catch (Exception exception)
			{
				LoggerManager.GetLogger(Settings.Default.LoggingLevel).LogError("Error connecting to the Xmpp server.\nException : " + exception);
				Taskbar.GetTaskbar().DisplayBalloon(
					Resources.Xmpp_Balloon_Connecting_Title,
					Resources.Xmpp_Balloon_Error_Connecting, 6000);
				System.Console.WriteLine(exception.ToString());
			}
		}

		public static bool ValidateServerCertificate(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
		{
			// Any policy error, such as a name mismatch or an untrusted chain, rejects the server,
			// unlike the self-signed option used for the sync request in OTCForm.
			if (sslPolicyErrors == SslPolicyErrors.None)
				return true;

			// Do not allow this client to communicate with unauthenticated servers.
			return false;
		}

	}
}
