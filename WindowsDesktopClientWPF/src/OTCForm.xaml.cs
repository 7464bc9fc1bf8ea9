/*
 * Shows one-time codes in a single window at a time, opened through ShowItself with or without a
 * PIN. Settings hold the counter (CurrentOtc), the highest index reached and the mode. Each load
 * takes one of three paths: a time-based OATH code refreshed on demand, a counter synced with the
 * server's TokenIndex reply, or a local counter stepped forward and back by the buttons.
 * CalculateOTC then builds the shown code from an OATH seed or the stored string, and a given PIN
 * selects characters from it. Where the PIN pad policy applies, Next and Previous hand over to
 * PinPad and close this window instead of updating it.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Windows;
using System.Windows.Input;
using Utilities;
using WindowsDesktopClientWPF.Properties;
using Clipboard = System.Windows.Forms.Clipboard;

namespace WindowsDesktopClientWPF
{
		public partial class OTCForm
		{

				/// <summary>
				/// Copied from settings by ProcessPolicies on each load, so settings changed while
				/// the window is open do not affect these flags.
				/// </summary>
				private bool allowUserToBrowseStrings, pinPadPolicy, pinPadEditable, syncIndex;
				private bool showPinPadEachOTC = true;
				/// <summary>
				/// Empty when the window opens without a PIN; CalculateOTC then shows the full code
				/// instead of PIN-selected characters.
				/// </summary>
				private readonly string pin;
				private static readonly SwivelSettings settings = SwivelSettings.Instance;

				/// <summary>
				/// Set by ShowItself and cleared in WindowClosing; while it is non-null, further
				/// ShowItself calls do nothing.
				/// </summary>
				public static OTCForm OtcForm { get; private set; }
				/// <summary>
				/// Last code shown, or null or empty if none could be built; BtnCopyClick copies
				/// only a non-empty value.
				/// </summary>
				private string currentOTC;

				private OTCForm()
				{
						InitializeComponent();
						lGuide.Visibility = Visibility.Visible;
						btnCopy.Visibility = Visibility.Visible;
						lCurrentOTC.HorizontalAlignment = HorizontalAlignment.Left;
						pin = "";
				}

				/// <summary>
				/// The PIN variant hides the digit guide, because the code shown is made of
				/// characters picked by the PIN rather than the full string.
				/// </summary>
				private OTCForm(string pinIn)
				{
						InitializeComponent();
						lGuide.Visibility = Visibility.Hidden;
						btnCopy.Visibility = Visibility.Visible;
						lCurrentOTC.HorizontalAlignment = HorizontalAlignment.Center;
						pin = pinIn;
				}

				private void WindowLoaded(object sender, RoutedEventArgs e)
				{
						this.Title = Properties.Resources.OTCForm_Title;
						btnNextOTC.Content = Properties.Resources.OTCForm_Button_Next;
						btnPreviousOTC.Content = Properties.Resources.OTCForm_Button_Previous;
						lOTC.Text = Properties.Resources.OTCForm_Label_OTC;
						lSynced.Text = Properties.Resources.OTCForm_Label_Synced;
						btnCopy.Content = Properties.Resources.OTCForm_Button_Copy;
						lGuide.Text = "1234567890";

						// Policies must be read before ApplyPolicies and the mode checks below,
						// which rely on the flags read here.
						ProcessPolicies();
						ApplyPolicies();

						if (settings.UseOath)
						{
								btnPreviousOTC.Visibility = Visibility.Hidden;
								btnNextOTC.Content = Properties.Resources.OTCForm_Button_Refresh;
								CalculateOTC();
						}
						else if (syncIndex)
						{
								btnPreviousOTC.Visibility = Visibility.Hidden;
								lSynced.Visibility = Visibility.Visible;
								SyncWithCore(true);

								// After syncing, the highest index reached is set to the current
								// index, which may lower it.
								settings.MaxOtcReached = settings.CurrentOtc;
								CalculateOTC();
						}
						else
						{
								lSynced.Visibility = Visibility.Hidden;
								IncreaseOTCNumberAndUpdateDisplay();
						}
						Taskbar.GetTaskbar().UpdateIcon();
				}

				/// <summary>
				/// LocalMode is checked first, so a counter-based OATH code wins over the
				/// time-based one even when UseOath is also set. Without a PIN the counter is
				/// appended as two digits: an OTP of 123456 at CurrentOtc 7 shows 12345607.
				/// </summary>
				private void CalculateOTC()
				{
						currentOTC = null;
						lGuide.Text = "";
						if (settings.LocalMode)
						{
								var oath = new Oath(settings.OathSeed, settings.OtpLength);
								currentOTC = oath.GetOtp(settings.CurrentOtc);
								if (string.IsNullOrEmpty(pin))
								{
										currentOTC += settings.CurrentOtc.ToString("D2");
								}
								else
								{
										currentOTC = GetOtcFromPinAndString(pin, currentOTC);
								}
						}
						else if (settings.UseOath)
						{
								var oath = new Oath(settings.OathSeed, settings.OtpLength);
								currentOTC = oath.GetTimeBasedOtp();
						}
						else
						{
								// Without a PIN, dashes are stripped, so 12-34-56 shows as 123456;
								// with a PIN, characters are picked from the string as stored,
								// dashes included.
								var currentString = settings.CurrentString;
								if (!string.IsNullOrEmpty(pin))
								{
										currentOTC = GetOtcFromPinAndString(pin, currentString);
								}
								else
								{
										currentOTC = currentString ?? "";
										currentOTC = currentOTC.Replace("-", string.Empty);
								}
						}

						// The guide labels the ten character positions 1 to 0 so the user can read
						// off the characters a PIN selects.
						if (!(settings.Pinless || settings.UseOath))
						{
								lGuide.Text = "1234567890";
						}
						lCurrentOTC.Text = currentOTC;
				}

				/// <summary>
				/// Each PIN digit d picks the character at position d (1-based) and 0 picks the
				/// tenth, then the counter is appended as two digits: PIN 0312 on ABCDEFGHIJ at
				/// CurrentOtc 5 gives JCAB05. Strings shorter than ten characters are returned
				/// unchanged with no counter, and a non-digit PIN character makes Int32.Parse
				/// throw.
				/// </summary>
				private string GetOtcFromPinAndString(string pin, string currentString)
				{
						if (string.IsNullOrEmpty(currentString) || (currentString.Length < 10))
						{
								return currentString;
						}
						var result = new StringBuilder();
						foreach (var ch in pin)
						{
								result.Append((ch == '0') ? currentString[9] : (currentString[Int32.Parse(ch.ToString()) - 1]));
						}

						result.Append(settings.CurrentOtc.ToString("D2"));
						return result.ToString();
				}

				private void BtnNextOTCClick(object sender, RoutedEventArgs e)
				{
						// In OATH mode Next only recomputes the time-based code and leaves the
						// counter alone.
						if (settings.UseOath)
						{
								CalculateOTC();
								return;
						}

						// With a sync index the server's index decides what is shown, so Next does
						// not step the local counter directly.
						if (syncIndex)
						{
								SyncWithCore();
								return;
						}

						// When the PIN pad takes over, this window has already closed and must not
						// be updated.
						if (!ShowPINPad())
						{
								IncreaseOTCNumberAndUpdateDisplay();
						}
				}

				private void BtnPreviousOTCClick(object sender, RoutedEventArgs e)
				{
						// Steps back two, then forward one unless the PIN pad takes over, for a
						// net move of one back: 5 goes to 3, then 4. From 0 or 1 it goes to -1,
						// then 0, so index 0 is the lowest shown.
						if (!settings.UseOath)
						{
								if (settings.CurrentOtc == 0)
								{
										settings.CurrentOtc = -1;
								}
								else if (((settings.CurrentOtc - 2) >= -1) && ((settings.CurrentOtc - 2) <= 97))
								{
										settings.CurrentOtc -= 2;
								}
								// If the PIN pad opens, the counter is left two back and this
								// window is closed.
								if (ShowPINPad())
								{
										return;
								}
								settings.CurrentOtc++;
						}
						CalculateOTC();
				}

				private void ProcessPolicies()
				{
						allowUserToBrowseStrings = settings.AllowUsersToBrowseStrings;
						showPinPadEachOTC = settings.PinpadForEachOtc;
						pinPadPolicy = settings.PromptForPin;
						pinPadEditable = settings.AllowPromptForPin;
						syncIndex = settings.SyncIndex;
				}

				private void ApplyPolicies()
				{
						btnPreviousOTC.Visibility = allowUserToBrowseStrings ? Visibility.Visible : Visibility.Hidden;
				}

				/// <summary>
				/// Keeps CurrentOtc within 0 to 98: 97 becomes 98 and is saved, but at 98 new
				/// strings are fetched from the server and the step is retried.
				/// </summary>
				private void IncreaseOTCNumber()
				{
						if (settings.UseOath)
						{
								return;
						}

						var theOTC = settings.CurrentOtc;
						if (((theOTC + 1) >= 0) && ((theOTC + 1) <= 98))
						{
								theOTC++;
								settings.CurrentOtc = theOTC;
								// MaxOtcReached only grows on this path.
								if (theOTC > settings.MaxOtcReached)
								{
										settings.MaxOtcReached = theOTC;
								}

								settings.Update();
						}
						else
						{
								// Get Strings from the Core
								Mouse.OverrideCursor = Cursors.Wait;
                            // Runs synchronously on the UI thread under a wait cursor.
                            WindowsDesktopClientWPF.Options.Provisioning.Instance.ProcessCoreStrings();
								Mouse.OverrideCursor = Cursors.Arrow;
								// The retry steps forward once the fetch has left room below 99
								// and fetches again otherwise.
								IncreaseOTCNumber();
						}
				}

				private void IncreaseOTCNumberAndUpdateDisplay()
				{
						IncreaseOTCNumber();
						CalculateOTC();
						Taskbar.GetTaskbar().UpdateIcon();
				}

				private void UpdateDisplay()
				{
						CalculateOTC();
						Taskbar.GetTaskbar().UpdateIcon();
				}

				/// <summary>
				/// A reply that is not an integer, including the literal false set on a network
				/// error, falls back to a local step. An integer equal to the current index means
				/// the shown code has not been used yet. Any other integer becomes both the current
				/// and the highest index and is saved.
				/// </summary>
				private void SyncWithCore(bool constructorCalled = false)
				{
						var result = GetIndexFromCore();
						int index;

						if (!Int32.TryParse(result, out index))
						{
								// Using Sync Index, Getting Index via Core Failed ("false") or gave no number
								// Check if called from constructor or button press
								if (constructorCalled)
								{
										// At load the fallback steps and redisplays without
										// offering the PIN pad.
										IncreaseOTCNumberAndUpdateDisplay();
										return;
								}

								if (!ShowPINPad())
								{
										IncreaseOTCNumberAndUpdateDisplay();
								}
						}
						else
						{
								// Check for OTC Change (This is also done in Core, but may not be an Sync Index Client)
								if (settings.CurrentOtc == index)
								{
										// No OTC Change
										if (!constructorCalled)
										{
												MessageBox.Show("Current OTC has not been used");
										}
								}
								else
								{
										// OTC Change 
										// Increase Max OTC Reached to Current OTC
										settings.CurrentOtc = index;
										// MaxOtcReached takes the server's index even when that is
										// lower than before.
										settings.MaxOtcReached = index;
										settings.Update();
										// If Called via Constructor, return
										if (constructorCalled)
										{
												return;
										}

										// Otherwise, We need to update the OTC (through either the PIN or without)
										if (!ShowPINPad())
										{
												UpdateDisplay();
										}
								}
						}
				}

				/// <summary>
				/// Returns the response body as text, or false when the request fails with a
				/// WebException; lSynced shows whether the last request succeeded.
				/// </summary>
				private string GetIndexFromCore()
				{
						Mouse.OverrideCursor = Cursors.Wait;
						var result = "false";
						try
						{
								if (settings.AcceptSelfSignedCerts)
								{
										// Only a certificate whose chain cannot be trusted, as a self-signed one, is let through.
										ServicePointManager.ServerCertificateValidationCallback = (sender, certificate, chain, errors) =>
												errors == SslPolicyErrors.None || errors == SslPolicyErrors.RemoteCertificateChainErrors;
								}
								else
								{
										ServicePointManager.ServerCertificateValidationCallback = null;
								}
								// This protocol and the certificate callback are process-wide
								// ServicePointManager settings, so they also apply to later web
								// requests elsewhere in the process.
								ServicePointManager.SecurityProtocol = settings.TlsProtocol;

								using (var webResponse = WebRequest.Create(CreateSyncUrl()).GetResponse())
								using (var stream = webResponse.GetResponseStream())
								{
										if (stream != null)
										{
												using (var reader = new StreamReader(stream))
												{
														result = reader.ReadToEnd();
												}
										}
								}

								lSynced.Visibility = Visibility.Visible;
						}
						catch (WebException ex)
						{
								lSynced.Visibility = Visibility.Hidden;
								LoggerManager.GetLogger(Settings.Default.LoggingLevel).LogError("Error getting sync index.\n Exception : " + ex);
								result = "false"; // Error Getting Server Index
						}
						Mouse.OverrideCursor = Cursors.Arrow;
						return result;
				}

				/// <summary>
				/// Appends /TokenIndex?username= and the URL-encoded username to the base address
				/// from settings.
				/// </summary>
				private string CreateSyncUrl()
				{
						var sb = settings.SwivelUrl;
						sb.Append("/TokenIndex");
						sb.Append("?username=");
						sb.Append(WebUtility.UrlEncode(settings.Username));
						return sb.ToString();
				}

				private void WindowClosing(object sender, CancelEventArgs e)
				{
						// Save Window Position to use during next OTC cycle
						Settings.Default.OTC_Form_Position_Left = Left;
						Settings.Default.OTC_Form_Position_Top = Top;
						Settings.Default.Save();
						// Clearing the singleton lets the next ShowItself call open a fresh
						// window.
						OtcForm = null;
				}

				private void BtnCopyClick(object sender, RoutedEventArgs e)
				{
						if (!string.IsNullOrEmpty(currentOTC))
						{
								Clipboard.SetText(currentOTC);
						}
				}

				/// <summary>
				/// Returns false when the PIN pad does not apply: always when Pinless, when the
				/// PromptForPin policy is off, or when the policy is user-editable and the user has
				/// not enabled the pad; a non-editable policy forces it. Even then it opens only if
				/// PinpadForEachOtc is set. Opening it closes this window and returns true, so
				/// callers skip their own update.
				/// </summary>
				private bool ShowPINPad()
				{
						if (settings.Pinless)
						{
								return false;
						}

						if (!pinPadPolicy || pinPadEditable)
						{
								if (!pinPadPolicy || !pinPadEditable || !settings.PinPadEnabled)
								{
										return false;
								}
						}
						if (!showPinPadEachOTC)
						{
								return false;
						}

						PinPad.ShowItself();
						Close();
						return true;
				}

				public static void ShowItself()
				{
						if (OtcForm != null)
						{
								return;
						}
						OtcForm = new OTCForm { Left = Settings.Default.OTC_Form_Position_Left, Top = Settings.Default.OTC_Form_Position_Top };
						OtcForm.Show();
				}

				/// <summary>
				/// A call made while a window is open is ignored, so the PIN given here is dropped
				/// and the open window keeps its own.
				/// </summary>
				public static void ShowItself(string pinIn)
				{
						if (OtcForm != null)
						{
								return;
						}

						OtcForm = new OTCForm(pinIn) { Left = Settings.Default.OTC_Form_Position_Left, Top = Settings.Default.OTC_Form_Position_Top };
						OtcForm.Show();
				}


		}
}
