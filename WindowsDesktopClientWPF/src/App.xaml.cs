/*
 * Runs at startup as a single-instance gate for a taskbar client that can also be launched with a
 * provisioning link as its first argument. The first instance takes a named mutex, shows the
 * taskbar, provisions from the link itself once the user agrees, and then listens on a named pipe.
 * A later instance only turns the link into a small XML message, writes it to that pipe and shuts
 * down, so the first instance does the provisioning. A link is an optional swivel: prefix followed
 * by op code, site ID, username and code, separated by slashes.
 */
#region

using System;
using System.IO.Pipes;
using System.Security;
using System.Text;
using System.Threading;
using System.Windows;
using LoggerLibrary;
using Utilities;
using WindowsDesktopClientWPF.Options;
using WindowsDesktopClientWPF.Properties;

#endregion

namespace WindowsDesktopClientWPF
{
		/// <summary>
		/// Interaction logic for App.xaml
		/// </summary>
		public partial class App
		{
				/// <summary>
				/// Held in a static field so the named mutex, and with it the single-instance
				/// claim, lives as long as the process.
				/// </summary>
				private static Mutex mutex;
				/// <summary>
				/// Op code that marks the username segment of a link as base64 text.
				/// </summary>
				private const string COMPLETE64 = "complete2";
				private const string PREFIX = "swivel:";

				private void ApplicationStartup(object sender, StartupEventArgs e)
				{
						// Stays null when there are no arguments; only the first argument is read
						// and later ones are ignored.
						string message = null;
						if (e.Args.Length != 0)
						{
								message = e.Args[0];
								LoggerManager.GetLogger(Settings.Default.LoggingLevel).LogDebug("Client started with parameters: " + message);
						}

						var user = SwivelSettings.Instance.Username;
						if (string.IsNullOrEmpty(user))
						{
								LoggerManager.GetLogger(Settings.Default.LoggingLevel).LogDebug("Loaded user for no user");
						}
						else
						{
								LoggerManager.GetLogger(Settings.Default.LoggingLevel).LogDebug("Loaded User " + user);
						}

						bool instanceExists;
						// The out value is true only when this call created the mutex, so false
						// means another process already holds the name and this one is the
						// secondary instance.
						mutex = new Mutex(true, "SwivelTaskbar", out instanceExists);
						if (!instanceExists)
						{
								// Application already started so this is simply a provisioning command
								if (!string.IsNullOrEmpty(message))
								{
										// The user is asked in each instance before anything is
										// sent or provisioned; on No the secondary instance simply
										// exits.
										if (MessageBox.Show(WindowsDesktopClientWPF.Properties.Resources.Program_Provision_Question_Body, WindowsDesktopClientWPF.Properties.Resources.Program_Provision_Question_Title, MessageBoxButton.YesNo) == MessageBoxResult.Yes)
										{
												// An invalid link gives an empty string after an
												// error box, and the check below then sends nothing.
												message = GetProvisionXml(message);
												if (!string.IsNullOrEmpty(message))
												{
														SendMessageToProgram(message);
												}
										}
								}
								// The secondary instance never shows the taskbar and never starts
								// the pipe listener.
								Current.Shutdown();
								return;
						}

						Taskbar.GetTaskbar().Show();

						// This is a provisioning command so process it
						if (!string.IsNullOrEmpty(message))
						{
								if (MessageBox.Show(WindowsDesktopClientWPF.Properties.Resources.Program_Provision_Question_Body, WindowsDesktopClientWPF.Properties.Resources.Program_Provision_Question_Title, MessageBoxButton.YesNo) == MessageBoxResult.Yes)
								{
										Provision(message);
								}
						}

						GC.KeepAlive(mutex);


						// Start Listening for Provisioning Messages
						Provisioning.Instance.StartPipeListen("WindowsDesktopClientProvisioningPipe");
				}


				private void Provision(string url)
				{

						// Unlike GetProvisionXml, this path needs exactly four segments after the
						// prefix, so extra leading segments are rejected here but accepted there.
						if (url.StartsWith(PREFIX))
						{
								url = url.Substring(PREFIX.Length);
						}

						var parts = url.Split('/');
						if (parts.Length != 4)
						{
								MessageBox.Show(WindowsDesktopClientWPF.Properties.Resources.Program_Error_InvalidURL);
								return;
						}
						var provisionOpCode = parts[0];
						LoggerManager.GetLogger(Settings.Default.LoggingLevel).LogDebug("Provision op code = " + provisionOpCode);
						// For example complete2/S/U/C decodes U from base64 into UTF-8 text, while
						// any other op code passes U through as typed.
						var base64 = COMPLETE64.Equals(provisionOpCode);
						var siteId = parts[1];
						var username = parts[2];
						var code = parts[3];
						// Provisioning runs only when the site ID is accepted; otherwise the
						// method returns without a message of its own.
						if (SSID.ProcessSiteID(siteId, SwivelSettings.Instance))
						{
								if (base64)
								{
										try
										{
												// A segment that is not valid base64 shows the
												// invalid-link error instead of provisioning.
												username = Encoding.UTF8.GetString(Convert.FromBase64String(username));
										}
										catch (FormatException)
										{
												MessageBox.Show(WindowsDesktopClientWPF.Properties.Resources.Program_Error_InvalidURL);
												return;
										}
										LoggerManager.GetLogger(Settings.Default.LoggingLevel).LogDebug("Decoded username is " + username);
								}
								Provisioning.Instance.Provision(username, code, false);
						}
				}


				/// <summary>
				///     Called when running a secondary instance so the primary instance can provision
				/// </summary>
				/// <param name="url"></param>
				/// <returns></returns>
				private static string GetProvisionXml(string url)
				{
						Logger logger = LoggerManager.GetLogger(Settings.Default.LoggingLevel);
						logger.LogDebug("GetProvisionXml called with argument " + url);
						if (url.StartsWith(PREFIX))
						{
								url = url.Substring(PREFIX.Length);
						}
						var parts = url.Split('/');
						var length = parts.Length;
						// Only the last four segments are used, so x/complete2/S/U/C still gives
						// op code complete2, site S, username U and code C.
						if (length < 4)
						{
								MessageBox.Show(WindowsDesktopClientWPF.Properties.Resources.Program_Error_InvalidURL);
								return "";
						}
						var provisionOpCode = parts[length - 4];
						logger.LogDebug("Provision op code = " + provisionOpCode);
						// The username is sent still encoded, with a base64='true' attribute on
						// UserName when the op code is complete2.
						var base64 = COMPLETE64.Equals(provisionOpCode) ? " base64='true'" : "";
						var siteId = parts[length - 3];
						var username = parts[length - 2];
						var code = parts[length - 1];
						// SecurityElement.Escape replaces characters such as < and & with XML
						// entities so a segment cannot break the element structure.
						var provisionXml = "<ProvisionXML><UserName" + base64 + ">" + SecurityElement.Escape(username) + "</UserName><SiteID>" + SecurityElement.Escape(siteId) + "</SiteID><ProvisionCode>" + SecurityElement.Escape(code) + "</ProvisionCode></ProvisionXML>";
						logger.LogDebug("Provision command = " + provisionXml);
						return provisionXml;
				}

				private static void SendMessageToProgram(string message)
				{
						// On success AsyncSend disposes the client; on failure the catch that handles it does.
						NamedPipeClientStream client = null;
						try
						{
								client = new NamedPipeClientStream(".", "WindowsDesktopClientProvisioningPipe", PipeDirection.Out, PipeOptions.Asynchronous);
								// Waits at most 1000 ms for the primary instance's listener; if no
								// listener answers, the TimeoutException branch runs.
								client.Connect(1000);
								var messageBytes = Encoding.UTF8.GetBytes(message);
								// The write is asynchronous and the method returns at once; from
								// here on AsyncSend finishes the write and owns the client.
								client.BeginWrite(messageBytes, 0, messageBytes.Length, AsyncSend, client);
						}
						catch (TimeoutException)
						{
								client?.Dispose();
								MessageBox.Show(WindowsDesktopClientWPF.Properties.Resources.Program_Provision_Failed_RestartOrManual);
						}
						catch (UnauthorizedAccessException)
						{
								client?.Dispose();
								MessageBox.Show(WindowsDesktopClientWPF.Properties.Resources.Program_Provision_Failed_Admin);
						}
						catch (Exception)
						{
								client?.Dispose();
								MessageBox.Show(WindowsDesktopClientWPF.Properties.Resources.Program_Provision_Failed_RestartOrManual);
						}
				}

				private static void AsyncSend(IAsyncResult iar)
				{
						var client = (NamedPipeClientStream)iar.AsyncState;
						// EndWrite completes the write started in SendMessageToProgram and
						// rethrows any error from it on this callback thread.
						client.EndWrite(iar);
						client.Flush();
						client.Close();
						client.Dispose();
				}
		}
}
