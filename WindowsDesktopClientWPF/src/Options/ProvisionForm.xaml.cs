/*
 * Collects a username and provisioning code and passes them to the Provisioning singleton,
 * blocking the UI thread during the call. Afterwards the form stays open unless the settings
 * report the device as provisioned. ShowItself keeps at most one instance, placed at the saved
 * position. The closing handler saves the position and clears the instance. When the window loads,
 * the stored username is filled in.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using WindowsDesktopClientWPF.Properties;

namespace WindowsDesktopClientWPF.Options
{
    /// <summary>
    /// Interaction logic for ProvisionForm.xaml
    /// </summary>
    public partial class ProvisionForm
    {
        public static ProvisionForm ProvisionFormInstance { get; private set; }

        private ProvisionForm()
        {
            InitializeComponent();

            Title = Properties.Resources.ProvisionForm_Title;
            lUsername.Text = Properties.Resources.ProvisionForm_Label_Username;
            lProvisionCode.Text = Properties.Resources.ProvisionForm_Label_ProvisionCode;

            btnProvision.Content = Properties.Resources.ProvisionForm_Button_Provision;
            btnCancel.Content = Properties.Resources.ProvisionForm_Button_Cancel;
        }

        private void BtnProvisionClick(object sender, RoutedEventArgs e)
        {
            // Wait cursor for the blocking network call; every path out of this method resets it
            // to the arrow.
            Mouse.OverrideCursor = Cursors.Wait;

            string provisionCode = txtProvisionCode.Text;
            string username = txtUsername.Text;

            // Both fields are required; an empty one stops here before any request is built or
            // sent.
            if (String.IsNullOrEmpty(username) || String.IsNullOrEmpty(provisionCode))
            {
                MessageBox.Show(Properties.Resources.Provisionform_Error_Missing);
                Mouse.OverrideCursor = Cursors.Arrow;
                return;
            }

            // Both buttons are disabled during the call and re-enabled in finally, so an exception
            // thrown by Provision still leaves the form usable.
            btnProvision.IsEnabled = false;
            btnCancel.IsEnabled = false;
            try
            {
                Provisioning.Instance.Provision(username, provisionCode);
            }
            finally
            {
                btnProvision.IsEnabled = true;
                btnCancel.IsEnabled = true;
                Mouse.OverrideCursor = Cursors.Arrow;
            }
            // Refreshed after a failure as well, because Provision sets Provisioned to false when
            // the server refuses.
            Taskbar.GetTaskbar().DisplayProvisionedSettings();
            // A failed provisioning keeps the form open with what the user typed.
            if (Utilities.SwivelSettings.Instance.Provisioned)
            {
                Close();
            }
        }
        private void BtnCancelClick(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void WindowClosing(object sender, CancelEventArgs e)
        {
            Settings.Default.Provision_Form_Position_Left = Left;
            Settings.Default.Provision_Form_Position_Top = Top;
            Settings.Default.Save();
            ProvisionFormInstance = null;
        }

        public static void ShowItself()
        {
            if (ProvisionFormInstance == null)
            {
                ProvisionFormInstance = new ProvisionForm();

                ProvisionFormInstance.Left = Settings.Default.Provision_Form_Position_Left;
                ProvisionFormInstance.Top = Settings.Default.Provision_Form_Position_Top;
                ProvisionFormInstance.Show();
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Runs after the constructor, so the stored username replaces whatever the box held
            // when the window opened.
            txtUsername.Text = Utilities.SwivelSettings.Instance.Username;
        }
    }
}
