/*
 * Edits the server, port, context, SSL and self-signed certificate settings held by
 * SwivelSettings, in one window at a time. ShowItself creates the form at its saved position only
 * when none is open. The constructor copies the current values into the fields. Save requires
 * server and port to be filled, writes every field back, calls Update and closes. Cancel closes
 * without writing anything. However the window closes, WindowClosing saves its position and clears
 * the instance so the next ShowItself builds a fresh form.
 */
using System.ComponentModel;
using System.Windows;
using WindowsDesktopClientWPF.Properties;

namespace WindowsDesktopClientWPF.Options
{
    /// <summary>
    /// Interaction logic for ServerSettingsForm.xaml: the connection values that a site id
    /// otherwise fills in.
    /// </summary>
    public partial class ServerSettingsForm
    {
        public static ServerSettingsForm ServerSettingsFormInstance { get; private set; }
        private readonly Utilities.SwivelSettings settings = Utilities.SwivelSettings.Instance;

        private ServerSettingsForm()
        {
            InitializeComponent();

            Title = Properties.Resources.ServerSettingsForm_Title;
            lServer.Text = Properties.Resources.ServerSettingsForm_Label_Server;
            lPort.Text = Properties.Resources.ServerSettingsForm_Label_Port;
            lContext.Text = Properties.Resources.ServerSettingsForm_Label_Context;
            cbSSL.Content = Properties.Resources.ServerSettingsForm_CheckBox_SSL;
            cbAcceptSelfSignedCerts.Content = Properties.Resources.ServerSettingsForm_CheckBox_AcceptSelfSignedCerts;
            btnSave.Content = Properties.Resources.ServerSettingsForm_Button_Save;
            btnCancel.Content = Properties.Resources.ServerSettingsForm_Button_Cancel;

            txtServer.Text = settings.Server;
            txtPort.Text = settings.Port;
            txtContext.Text = settings.Context;
            cbSSL.IsChecked = settings.SSL;
            cbAcceptSelfSignedCerts.IsChecked = settings.AcceptSelfSignedCerts;
        }

        private void BtnSaveClick(object sender, RoutedEventArgs e)
        {
            // Only emptiness is checked: a port that is not a number, or a server of only spaces,
            // still passes.
            if (string.IsNullOrEmpty(txtServer.Text) || string.IsNullOrEmpty(txtPort.Text))
            {
                MessageBox.Show(Properties.Resources.ServerSettingsForm_Error_Missing);
                return;
            }

            settings.Server = txtServer.Text;
            settings.Port = txtPort.Text;
            settings.Context = txtContext.Text;
            // IsChecked is a nullable bool, so comparing with true turns both unchecked and
            // indeterminate into false.
            settings.SSL = cbSSL.IsChecked == true;
            settings.AcceptSelfSignedCerts = cbAcceptSelfSignedCerts.IsChecked == true;
            // Update is called once, after all five values have been written.
            settings.Update();
            Close();
        }

        private void BtnCancelClick(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void WindowClosing(object sender, CancelEventArgs e)
        {
            Settings.Default.ServerSettings_Form_Position_Left = Left;
            Settings.Default.ServerSettings_Form_Position_Top = Top;
            Settings.Default.Save();
            ServerSettingsFormInstance = null;
        }

        public static void ShowItself()
        {
            // If the form is already open, the call does nothing and the window is not brought
            // forward.
            if (ServerSettingsFormInstance == null)
            {
                ServerSettingsFormInstance = new ServerSettingsForm();

                ServerSettingsFormInstance.Left = Settings.Default.ServerSettings_Form_Position_Left;
                ServerSettingsFormInstance.Top = Settings.Default.ServerSettings_Form_Position_Top;
                ServerSettingsFormInstance.Show();
            }
        }
    }
}
