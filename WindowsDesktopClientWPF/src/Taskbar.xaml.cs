using System;
using System.Windows;
using System.ComponentModel;
using System.Threading;
using System.Drawing;
using Hardcodet.Wpf.TaskbarNotification;
using WindowsDesktopClientWPF.Options;
using WindowsDesktopClientWPF.Properties;
using Utilities;

namespace WindowsDesktopClientWPF {
	
	/// <summary>
	/// Show a taskbar UI on the program's host OS. This form is a disabled form, by default. In this form, user access to all other forms open. Only one of this form can co-exist.
	/// --This form only show in WPF 
	/// </summary>
	public partial class Taskbar {
		#region Fields
		
		/// <summary>
		/// Disabled taskbar form, and only one of this form can co-exist.
		/// </summary>
		private static Taskbar taskbar;

		/// <summary>
		/// Whether the Options menu is shown, read from policies.
		/// </summary>
		private bool showSettings;

		/// <summary>
		/// PIN Pad policy, read from policies.
		/// </summary>
		private bool pinPadPolicy;

		/// <summary>
		/// Whether the PIN Pad policy is editable, read from policies.
		/// </summary>
		private bool pinPadEditable;

		/// <summary>
		/// Shared settings of the client.
		/// </summary>
		private readonly SwivelSettings settings = SwivelSettings.Instance;

		/// <summary>
		/// Support e-mail address, read from policies.
		/// </summary>
		private string emailPolicy = "";

		/// <summary>
		/// Support phone number, read from policies.
		/// </summary>
		private string phonePolicy = "";

		#endregion

		#region Properties

		/// <summary>
		/// Getter for instance of Taskbar.
		/// Constructs Taskbar if no instance exists.
		/// </summary>
		/// <returns>Taskbar instance.</returns>
		public static Taskbar GetTaskbar() {
			// The first call runs the constructor, which may also connect to the push server.
			return taskbar ?? (taskbar = new Taskbar());
		}

		#endregion

		#region Constructors

		/// <inheritdoc />
		/// <summary>
		/// Constructs Taskbar instance. Initialize Taskbar and setup necessary services.
		/// </summary>
		private Taskbar() {
			// Named elements such as notifyIcon exist only after InitializeComponent.
			InitializeComponent();

			//Set icon
			notifyIcon.Icon = Properties.Resources.Swivel_logo;

			//Apply provisioned settings and security string count.
			DisplayProvisionedSettings();


			//If push support is on, and username is inputted. Try connect to Push server.
			if (settings.PushSupport && !string.IsNullOrEmpty(settings.Username)) {
				// The connection is attempted only when push support is on and a username is set.
				Xmpp.Connect(settings.Username);
			}

			//Apply localized strings
			cmHelp.Header = Properties.Resources.Taskbar_CMS_Help;
			cmHelpAbout1.Header = Properties.Resources.Taskbar_CMS_Help_About;
			cmHelpPhone1.Header = Properties.Resources.Taskbar_CMS_Help_Phone;
			cmHelpEmail1.Header = Properties.Resources.Taskbar_CMS_Help_Email;
			cmOptions.Header = Properties.Resources.Taskbar_CMS_Options;
			cmServerSettings.Header = Properties.Resources.Taskbar_CMS_Options_ServerSettings;
			cmProvision.Header = Properties.Resources.Taskbar_CMS_Options_Provision;
			cmPolicySettings.Header = Properties.Resources.Taskbar_CMS_Options_Policies;
			cmOptionsHelp.Header = Properties.Resources.Taskbar_CMS_Help;
			cmHelpAbout2.Header = Properties.Resources.Taskbar_CMS_Help_About;
			cmHelpPhone2.Header = Properties.Resources.Taskbar_CMS_Help_Phone;
			cmHelpEmail2.Header = Properties.Resources.Taskbar_CMS_Help_Email;
			cmUpdateKeys.Header = Properties.Resources.Taskbar_CMS_UpdateStrings;
			cmOTC.Header = Properties.Resources.Taskbar_CMS_OTCForm;
			cmCloseMenu.Header = Properties.Resources.Taskbar_CMS_Close;
			cmExit.Header = Properties.Resources.Taskbar_CMS_Exit;
		}

		#endregion

		#region Methods

		#region Button Method

		/// <summary>
		/// Shut down program during exit request.
		/// </summary>
		private void CmExitClick(object sender, RoutedEventArgs e) {
			// Settings are saved and the tray icon disposed before shutdown, so the icon does not
			// stay behind in the notification area.
			Settings.Default.Save();
			notifyIcon.Dispose();
			Application.Current.Shutdown();
		}

		/// <summary>
		/// Use OTC method.
		/// </summary>
		private void CmOTCClick(object sender, RoutedEventArgs e) {
			OTCMethod();
		}

		public void OTCMethod() {
			// Before provisioning, no form opens and CurrentOtc is left unchanged.
			if (!settings.Provisioned) {
				return;
			}
			//Move current in-used string to max OTC amount
			//So now, OTC form can only look at fresh security strings.
			settings.CurrentOtc = settings.MaxOtcReached;
			settings.Update();

			//If Pinless is ON, Create and show an OTC form.
			if (settings.Pinless) {
				if (OTCForm.OtcForm == null) {
					OTCForm.ShowItself();
				}
			} else { //Else PinLess is OFF, Open Pin Pad form.
				//Case 1: PIN Pad Policy is ON and PIN Pad Policy is Editable is OFF.
				//Case 2: PIN Pad Policy is ON and PIN Pad Policy is Editable is ON, and PIN Pad Enable is ON.
				if (pinPadPolicy && !pinPadEditable || (pinPadPolicy && pinPadEditable && settings.PinPadEnabled)) {
					if (PinPad.PINPad == null) {
						PinPad.ShowItself();
					}
				} else {
					//Create and show an OTC form.
					if (OTCForm.OtcForm == null) {
						OTCForm.ShowItself();
					}
				}
			}
		}

		/// <summary>
		/// If it is have an OTC form and Pin Pad form is opened, Update Security String not allow. Else can update Security String.
		/// </summary>
		private void CmUpdateKeysClick(object sender, RoutedEventArgs e) {
			//If it is have an OTC form and Pin Pad form is opened. Display a pop-up, ask user to close them first. 
			if (OTCForm.OtcForm != null || PinPad.PINPad != null) {
				// Strings cannot be updated while an OTC form or PIN pad is open.
				MessageBox.Show(this, Properties.Resources.Taskbar_Error_CloseOTCForm);

				return;
			}
			
			//In Local Mode and OATH Mode therefore you can't update strings.
			if (settings.LocalMode || settings.UseOath) {
				// No update is tried in Local or OATH mode, even when provisioned.
				DisplayBalloon("Update not available", "You cannot update strings in Local Mode or OATH Mode", 6000);

				return;
			}
			
			//Confirm it is a provisioned account.
			if (settings.Provisioned) {
				//Display a balloon pop-up, to inform user system are processing the new Security String update.
				DisplayBalloon(Properties.Resources.Taskbar_Balloon_Updating_Start_Title, Properties.Resources.Taskbar_Balloon_Updating_Start_Body, 6000);

				//Update the security strings.
				WindowsDesktopClientWPF.Options.Provisioning.Instance.ProcessCoreStrings();

				//Apply provisioned settings and security string count.
				DisplayProvisionedSettings();

				//Apply Current Security String.
				UpdateIcon();

				//Display a balloon pop-up, to inform user system have completed the Security String update.
				DisplayBalloon(Properties.Resources.Taskbar_Balloon_Updating_Finish_Title, Properties.Resources.Taskbar_Balloon_Updating_Finish_Body, 6000);
			}
		}

		/// <summary>
		/// Display HelpForm and EmailHelpTab.
		/// </summary>
		private void CmHelpEmail1Click(object sender, RoutedEventArgs e) {
			// The help tab index: 0 About, 1 Phone, 2 Email.
			HelpForm.ShowItself(2);
		}

		/// <summary>
		/// Display HelpForm and PhoneHelpTab.
		/// </summary>
		private void CmHelpPhone1Click(object sender, RoutedEventArgs e) {
			HelpForm.ShowItself(1);
		}

		/// <summary>
		/// Display HelpForm and AboutHelpTab.
		/// </summary>
		private void CmHelpAbout1Click(object sender, RoutedEventArgs e) {
			HelpForm.ShowItself(0);
		}

		/// <summary>
		/// Create a PolicySettingsForm.
		/// </summary>
		private void CmPolicySettingsClick(object sender, RoutedEventArgs e) {
			PolicySettingsForm.ShowItself();
		}

		/// <summary>
		/// Create a ProvisionForm. 
		/// </summary>
		private void CmProvisionClick(object sender, RoutedEventArgs e) {
			ProvisionForm.ShowItself();
		}

		/// <summary>
		/// Create a ServerSettingsForm. 
		/// </summary>
		private void CmServerSettingsClick(object sender, RoutedEventArgs e) {
			ServerSettingsForm.ShowItself();
		}

		#endregion

		#region Icon

		/// <summary>
		/// Apply Current Security String to Icon.
		/// </summary>
		public void UpdateIcon() {
            // The shown count is StringCount - MaxOtcReached - 1. For example, 100 and 10 give
            // "89". If MaxOtcReached is at least StringCount, the count is negative, e.g. "-1".
            int count = settings.StringCount - settings.MaxOtcReached;
			count--;
			CreateIcon(count + "");
		}

		/// <summary>
		/// Adding "str" into the icon.
		/// </summary>
		/// <param name="str">Number of Current Security String.</param>
		private void CreateIcon(string str) {
			// The number is drawn on a fresh copy of the logo each time, so earlier numbers never
			// pile up.
			var bitmap = Properties.Resources.Swivel_logo.ToBitmap();
			var graphics = Graphics.FromImage(bitmap);

			var myFont = new Font("Arial Narrow", 18, System.Drawing.FontStyle.Regular);
			var myBrush = new SolidBrush(System.Drawing.Color.Black);

			graphics.DrawString(str,
			               myFont,
			               myBrush,
			               -4, -1);
			
			myFont.Dispose();
			myBrush.Dispose();
			graphics.Dispose();
			// Font, brush and graphics are disposed before this line. The icon is a copy that owns
			// its handle, so the bitmap's icon handle, the bitmap and the icon it replaces are freed.
			var iconHandle = bitmap.GetHicon();
			var oldIcon = notifyIcon.Icon;
			notifyIcon.Icon = (System.Drawing.Icon)System.Drawing.Icon.FromHandle(iconHandle).Clone();
			oldIcon?.Dispose();
			DestroyIcon(iconHandle);
			bitmap.Dispose();
		}

		[System.Runtime.InteropServices.DllImport("user32.dll")]
		private static extern bool DestroyIcon(IntPtr handle);

		#endregion

		#region Real Time Change on Policies Setting

		/// <summary>
		/// Setup Taskbar UI by check active or inactive of each MenuItem.
		/// </summary>
		public void DisplayProvisionedSettings() {
			//If in Provisioned state, show Options menu
			if (settings.Provisioned) {
				// The OTC and update entries appear only when provisioned. Policy-driven items
				// keep whatever state was last applied.
				cmOTC.Visibility = Visibility.Visible;
				cmUpdateKeys.Visibility = Visibility.Visible;
				
				//Apply Current Security String to Icon.
				UpdateIcon();

				//Read and process Policies, save them into 5 different bool/string variables
				ProcessPolicies();

				//Hide or Show MenuItem by Policies setting.
				ApplyPolicies();
			} else {
				//Hide options menu when the device has not been provisioned.
				cmOTC.Visibility = Visibility.Collapsed;
				cmUpdateKeys.Visibility = Visibility.Collapsed;
			}
		}

		/// <summary>
		/// Read and process Policies, save them into 5 different bool/string variables
		/// </summary>
		private void ProcessPolicies() {
			// These values are a snapshot. Later changes to settings take effect only when
			// DisplayProvisionedSettings runs again.
			showSettings = settings.ShowSettings;
			pinPadPolicy = settings.PromptForPin;
			pinPadEditable = settings.AllowPromptForPin;
			phonePolicy = settings.SupportPhoneNumber;
			emailPolicy = settings.SupportEmailAddress;
		}
		
		/// <summary>
		/// Hide or Show MenuItem by Policies setting.
		/// </summary>
		private void ApplyPolicies() {
			// All help entries are reset to visible first, so a policy that gains a phone or email
			// shows them again after an earlier collapse.
			cmHelpPhone1.Visibility = Visibility.Visible;
			cmHelpPhone2.Visibility = Visibility.Visible;
			cmHelpEmail1.Visibility = Visibility.Visible;
			cmHelpEmail2.Visibility = Visibility.Visible;

			// Help shows either as its own menu or inside Options, never both. The two copies of
			// each help item are kept in step below.
			if (showSettings) {
				cmOptions.Visibility = Visibility.Visible;
				cmOptionsHelp.Visibility = Visibility.Visible;
				cmHelp.Visibility = Visibility.Collapsed;
			} else {
				cmOptions.Visibility = Visibility.Collapsed;
				cmOptionsHelp.Visibility = Visibility.Collapsed;
				cmHelp.Visibility = Visibility.Visible;
			}

			if (string.IsNullOrEmpty(phonePolicy)) {
				cmHelpPhone1.Visibility = Visibility.Collapsed;
				cmHelpPhone2.Visibility = Visibility.Collapsed;
			}

			if (string.IsNullOrEmpty(emailPolicy)) {
				cmHelpEmail1.Visibility = Visibility.Collapsed;
				cmHelpEmail2.Visibility = Visibility.Collapsed;
			}
		}

		#endregion

		#region Notification Balloon

		/// <summary>
		/// Create a balloon pop-up in the right bottom corner on Host OS. It will last in xxxMS.
		/// </summary>
		/// <param name="title">Title of the Balloon .</param>
		/// <param name="message">Message of the Balloon .</param>
		/// <param name="time">Time in milliseconds before the balloon is hidden.</param>
		public void DisplayBalloon(string title, string message, int time) {
			//Creating BackgroundWorker, return to Taskbar when work is done.
			var displayWorker = new BackgroundWorker();
			// The balloon runs on a worker thread so its wait does not block the UI thread.
			displayWorker.DoWork += BalloonDoWork;
			// The array order (icon, title, message, time) must match the casts in BalloonDoWork.
			var args = new object[] {notifyIcon, title, message, time};
			//Running BackgroundWorker.
			displayWorker.RunWorkerAsync(args);
		}

		/// <summary>
		/// Creating BackgroundWorker, return to Taskbar when work is done.
		/// </summary>
		/// <param name="sender">BackgroundWorker parameter.</param>
		/// <param name="e">BackgroundWorker parameter.</param>
		private static void BalloonDoWork(object sender, DoWorkEventArgs e) {
			var args = (object[])e.Argument;
			var notify = (TaskbarIcon)args[0];

			notify.ShowBalloonTip((string)args[1], (string)args[2], BalloonIcon.Info);
			// The tip is hidden after the given milliseconds, e.g. 6000 gives 6 seconds.
			Thread.Sleep((int)args[3]);
			notify.HideBalloonTip();
		}

		/// <summary>
		/// Create a LocalSettingsForm.
		/// </summary>
		/// <param name="sender">Button sender.</param>
		/// <param name="e">Button arguments.</param>
		private void CmLocalSettingsClick(object sender, RoutedEventArgs e) {
			// The form gets the shared settings instance that this taskbar reads.
			LocalSettingsForm.ShowItself(settings);
		}
		#endregion
		#endregion
	}
}
