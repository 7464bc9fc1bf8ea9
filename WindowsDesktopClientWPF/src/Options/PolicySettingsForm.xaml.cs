/*
 * Shows three policy checkboxes filled from the settings singleton, and on closing writes back
 * only the PIN choice and the window position. ShowItself creates the form only when none is open
 * and places it at the last saved position. The closing handler clears the static instance, so the
 * next ShowItself builds a new form instead of reusing a closed one.
 */
using System.ComponentModel;
using System.Windows;
using WindowsDesktopClientWPF.Properties;

namespace WindowsDesktopClientWPF.Options
{
    /// <summary>
    /// Interaction logic for PolicySettingsForm.xaml
    /// </summary>
    public partial class PolicySettingsForm
    {
        public static PolicySettingsForm PolicySettingsFormInstance { get; private set; }
        private readonly Utilities.SwivelSettings settings = Utilities.SwivelSettings.Instance;

        private PolicySettingsForm()
        {
            InitializeComponent();

            Title = Properties.Resources.PolicySettingsForm_Title;
            lEnterPin.Text = Properties.Resources.PolicySettingsForm_CheckBox_EnterPin;
            lBrowseStrings.Text = Properties.Resources.PolicySettingsForm_CheckBox_BrowseStrings;
            lNotifications.Text = Properties.Resources.PolicySettingsForm_CheckBox_Notifications;

            cbEnterPin.IsChecked = settings.PinPadEnabled;
            cbNotifications.IsChecked = settings.PushSupport;
            cbBrowseStrings.IsChecked = settings.AllowUsersToBrowseStrings;
            // The PIN box can be changed only when policy allows a PIN prompt; the push and browse
            // boxes are for display only, since closing never reads them.
            cbEnterPin.IsEnabled = settings.AllowPromptForPin;
        }

        private void WindowClosing(object sender, CancelEventArgs e)
        {
            // Skipped when the box is disabled, so a PIN setting the user was not allowed to
            // change is never written back.
            if (cbEnterPin.IsEnabled)
            {
                // IsChecked is a nullable bool; the indeterminate null state counts as unchecked.
                settings.PinPadEnabled = cbEnterPin.IsChecked != null && cbEnterPin.IsChecked.Value;
                settings.Update();
            }

            Settings.Default.PolicySettings_Form_Position_Left = Left;
            Settings.Default.PolicySettings_Form_Position_Top = Top;
            Settings.Default.Save();
            // ShowItself opens a form only while this is null, so without clearing it here no
            // later call would show the window again.
            PolicySettingsFormInstance=null;
        }

        public static void ShowItself()
        {
            if (PolicySettingsFormInstance == null)
            {
                PolicySettingsFormInstance = new PolicySettingsForm();

                PolicySettingsFormInstance.Left = Settings.Default.PolicySettings_Form_Position_Left;
                PolicySettingsFormInstance.Top = Settings.Default.PolicySettings_Form_Position_Top;

                PolicySettingsFormInstance.Show();
            }
        }
    }
}
