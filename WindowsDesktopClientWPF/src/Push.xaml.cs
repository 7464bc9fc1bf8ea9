/*
 * Shows a push confirmation with the server's message in the bottom-right corner of the work area.
 * It posts the user's yes or no, with the confirmation key, as form values to the server's
 * inboundclient address. No always closes the window, but Yes closes it only when the post
 * succeeds, so it can be pressed again. Closing clears the request that Xmpp tracks.
 */
using System;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Net;
using System.Windows;
using Utilities;
using WindowsDesktopClientWPF.Properties;

namespace WindowsDesktopClientWPF
{
		/// <summary>
		/// Interaction logic for Push.xaml
		/// </summary>
		public partial class Push
		{
				/// <summary>
				/// Key from the push message, sent back as the code form value.
				/// </summary>
				private readonly string confKey;

				private readonly SwivelSettings settings = SwivelSettings.Instance;

				public Push(string message, string confKeyIn)
				{
						InitializeComponent();

						txtTitle.Text = Properties.Resources.Push_Title;
						btnNo.Content = Properties.Resources.Push_Button_No;
						btnYes.Content = Properties.Resources.Push_Button_Yes;

						txtMessage.Text = message;
						confKey = confKeyIn;
				}

				private void WindowLoaded(object sender, RoutedEventArgs e)
				{
						var workingArea = SystemParameters.WorkArea;
						// Uses the window's set Width and Height so the window sits flush with the
						// right and bottom edges of the work area, above the taskbar.
						Left = workingArea.Right - Width;
						Top = workingArea.Bottom - Height;
				}

				private void BtnNoClick(object sender, RoutedEventArgs e)
				{
						var client = new WebClient();
						try
						{
								client.UploadValues(CreateReplyAddress(), "POST", CreateReplyValues("no"));
						}
						catch
						{
								MessageBox.Show(Properties.Resources.Push_Error_CoreNotFound);
						}
						finally
						{
								client.Dispose();
						}
						Close();
				}

				private void BtnYesClick(object sender, RoutedEventArgs e)
				{
						var client = new WebClient();
						try
						{
								client.UploadValues(CreateReplyAddress(), "POST", CreateReplyValues("yes"));
								Close();
						}
						catch
						{
								MessageBox.Show(Properties.Resources.Push_Error_CoreNotFound);
						}
						finally
						{
								client.Dispose();
						}
				}

				private string CreateReplyAddress()
				{
						var sb = settings.SwivelUrl;
						sb.Append("/");
						sb.Append("inboundclient");
						return sb.ToString();
				}

				private NameValueCollection CreateReplyValues(String answer)
				{
						// pushId carries the username, the same value as the username field.
						NameValueCollection postPairs = new NameValueCollection
						{
							{"code", confKey},
							{"username", settings.Username},
							{"userId", settings.ProvisionString},
							{"pushId", settings.Username},
							{"answer", answer}
						};

						return postPairs;
		}

				private void WindowClosing(object sender, CancelEventArgs e)
				{
						Xmpp.ClearCurrentRequest();
				}
		}
}
