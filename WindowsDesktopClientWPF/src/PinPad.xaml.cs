using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;
using System.Windows.Input;
using System.ComponentModel;
using System.Text.RegularExpressions;
using WindowsDesktopClientWPF.Properties;

namespace WindowsDesktopClientWPF {
	/// <summary>
	/// PIN Pad form, used to enter the PIN before the OTC form is shown.
	/// </summary>
	public partial class PinPad {

		#region Fields

		#endregion

		#region Properties

		/// <summary>
		/// Alive PIN Pad form, only one of this form can be alive.
		/// </summary>
		public static PinPad PINPad { get; private set; }

		#endregion

		#region Constructors

		/// <summary>
		/// The constructor is private, so ShowItself is the only way to create a pad, and at most
		/// one pad is alive through PINPad.
		/// </summary>
		private PinPad() {
			InitializeComponent();
			
			//Apply Localised strings
			Title = Properties.Resources.PinPadForm_Title;
			btnSubmit.Content = Properties.Resources.PinPadForm_Button_Submit;
		}

		#endregion

		#region Methods

		/// <summary>
		/// Close PIN Pad form, and mark it as a not alive form.
		/// </summary>
		private void WindowClosing(object sender, CancelEventArgs e) {
			// The position is saved on close so ShowItself can reopen the pad at the same spot.
			Settings.Default.PINPad_Form_Position_Left = Left;
			Settings.Default.PINPad_Form_Position_Top = Top;
			Settings.Default.Save();

			// Clearing PINPad lets ShowItself create a new pad later. It also stops Taskbar from
			// refusing a string update because a pad is open.
			PINPad = null;
		}
		
		/// <summary>
		/// Submit the PIN number, create and open a new OTC form, close PIN Pad form.
		/// </summary>
		private void BtnSubmitClick(object sender, RoutedEventArgs e) {
			//Check for a valid PIN. It should be at least 4 digits long.

			if (txtPin.Password.Length >= 4) {
				//Create a new OTC form, unless an OTC form already exists.
				if(OTCForm.OtcForm == null){
					// The PIN is handed to the OTC form here. If an OTC form is already open, the
					// PIN is dropped and the pad still closes.
					OTCForm.ShowItself(txtPin.Password);
				}
				//Close PIN Pad form, and mark it as a not alive form.
				Close();
			}
		}

		#region Button Presses

		/// <summary>
		/// Add 1 to PIN.
		/// </summary>
		private void BtnPinpad1Click(object sender, RoutedEventArgs e) {
			AddToPin("1");

			// Every input handler ends by moving focus to the submit button, so focus stays there
			// after each press.
			FocusManager.SetFocusedElement(this, btnSubmit);
		}

		/// <summary>
		/// Add 2 to PIN.
		/// </summary>
		private void BtnPinpad2Click(object sender, RoutedEventArgs e) {
			AddToPin("2");

			FocusManager.SetFocusedElement(this, btnSubmit);
		}

		/// <summary>
		/// Add 3 to PIN.
		/// </summary>
		private void BtnPinpad3Click(object sender, RoutedEventArgs e) {
			AddToPin("3");

			FocusManager.SetFocusedElement(this, btnSubmit);
		}

		/// <summary>
		/// Add 4 to PIN.
		/// </summary>
		private void BtnPinpad4Click(object sender, RoutedEventArgs e) {
			AddToPin("4");

			FocusManager.SetFocusedElement(this, btnSubmit);
		}

		/// <summary>
		/// Add 5 to PIN.
		/// </summary>
		private void BtnPinpad5Click(object sender, RoutedEventArgs e) {
			AddToPin("5");

			FocusManager.SetFocusedElement(this, btnSubmit);
		}

		/// <summary>
		/// Add 6 to PIN.
		/// </summary>
		private void BtnPinpad6Click(object sender, RoutedEventArgs e) {
			AddToPin("6");

			FocusManager.SetFocusedElement(this, btnSubmit);
		}
		
		/// <summary>
		/// Add 7 to PIN.
		/// </summary>
		private void BtnPinpad7Click(object sender, RoutedEventArgs e) {
			AddToPin("7");

			FocusManager.SetFocusedElement(this, btnSubmit);
		}

		/// <summary>
		/// Add 8 to PIN.
		/// </summary>
		private void BtnPinpad8Click(object sender, RoutedEventArgs e) {
			AddToPin("8");

			FocusManager.SetFocusedElement(this, btnSubmit);
		}

		/// <summary>
		/// Add 9 to PIN.
		/// </summary>
		private void BtnPinpad9Click(object sender, RoutedEventArgs e) {
			AddToPin("9");

			FocusManager.SetFocusedElement(this, btnSubmit);
		}
		
		/// <summary>
		/// Clear all data in PIN.
		/// </summary>
		private void BtnPinpadClearClick(object sender, RoutedEventArgs e) {
			txtPin.Password = "";

			FocusManager.SetFocusedElement(this, btnSubmit);
		}

		/// <summary>
		/// Add 0 to PIN.
		/// </summary>
		private void BtnPinpad0Click(object sender, RoutedEventArgs e) {
			AddToPin("0");

			FocusManager.SetFocusedElement(this, btnSubmit);
		}
		
		/// <summary>
		/// Add clicked character to PIN.
		/// </summary>
		/// <param name="pinChar">Character to add.</param>
		private void AddToPin(string pinChar) {
			//A valid PIN should be at most 10 digits.
			if(txtPin.Password.Length < 10){
				// At 10 characters, further on-screen presses are ignored.
				txtPin.Password += pinChar;
				
				Focus();
			}
		}

		#endregion

		#region Hardware Input

		/// <summary>
		/// Check detected hardware key, and react accordingly. 
		/// </summary>
		private void WindowTextInput(object sender, TextCompositionEventArgs e) {
			//Check to see if the character detected is a number between 0-9.
			if(new Regex("^[0-9]+$").IsMatch(e.Text)){
				//Confirm the character detected is a number and add it to PIN, at most 10 digits as on screen.
				AddToPin(e.Text);
			}

			//Check to see if the character detected is a carriage return (a.k.a an ENTER key).
			if (e.Text == "\r") {
				// Enter clicks the submit button through its automation peer, so it takes the same
				// path as a click, including the 4-digit minimum.
				var peer = new ButtonAutomationPeer(btnSubmit);
				var invokeProv = peer.GetPattern(PatternInterface.Invoke) as IInvokeProvider;
				invokeProv?.Invoke();
			}

			//Check to see if the character detected is a BackSpace.
			if (e.Text == "\b") {
				//Confirm the character detected is a BackSpace. and that a character is present in the PIN.
				if (txtPin.Password.Length > 0) {
					//Remove one character from the PIN.
					txtPin.Password = txtPin.Password.Remove(txtPin.Password.Length - 1);
				}
			}

			// Only digits, Enter and Backspace change anything; other keys just move focus back to
			// the submit button.
			FocusManager.SetFocusedElement(this, btnSubmit);
		}

		#endregion

		#region Display

		/// <summary>
		/// Create and show a PIN Pad form.
		/// </summary>
		public static void ShowItself() {
			// A call while a pad is already alive does nothing.
			if (PINPad == null) {
				PINPad = new PinPad {
					//Place the PIN wherever it was last opened.
					Left = Settings.Default.PINPad_Form_Position_Left,
					Top = Settings.Default.PINPad_Form_Position_Top,
				};

				PINPad.Show();
			}
		}
		#endregion
		#endregion
	}
}
