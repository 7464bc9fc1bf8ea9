/*
 * Lets the user set the HTTP proxy used by the shared settings. The checkbox turns the proxy box
 * on or off. Save copies the box's text into the settings object, persists it and closes the
 * window. ShowItself keeps one window open through it at a time.
 */
using System.Windows;
using System.Windows.Controls;
using Utilities;

namespace WindowsDesktopClientWPF.Options
{
    /// <summary>
    /// Interaction logic for LocalSettingsForm.xaml
    /// </summary>
    public partial class LocalSettingsForm
    {
        /// <summary>
        /// Set only by ShowItself and cleared when that window closes, so the next call builds a
        /// fresh form.
        /// </summary>
        private static LocalSettingsForm _instance;

        private SwivelSettings _swivelSettings;

        public LocalSettingsForm(SwivelSettings settings)
        {
            InitializeComponent();
            _swivelSettings = settings;
            
        }

        private void ChkProxy_OnChecked(object sender, RoutedEventArgs e)
        {
            txtProxy.IsEnabled = true;
        }

        private void ChkProxy_OnUnchecked(object sender, RoutedEventArgs e)
        {
            txtProxy.IsEnabled = false;
            // Clearing the text means Save stores an empty proxy, which the request code treats as
            // no proxy at all.
            txtProxy.Text = "";
        }

        private void ButtonSave_OnClick(object sender, RoutedEventArgs e)
        {
            _swivelSettings.HttpProxy = txtProxy.Text;
            _swivelSettings.Update();

            Close();
        }

        private void BtnCancel_OnClick(object sender, RoutedEventArgs e)
        {
            Close();
        }

        public static void ShowItself(SwivelSettings swivelSettings)
        {
            if (_instance == null)
            {
                _instance = new LocalSettingsForm(swivelSettings);
                // Reset on close because a closed WPF window cannot be shown again, so it must not
                // be reused.
                _instance.Closed += (sender, e) => _instance = null;
            }
            _instance.Show();
        }

    }
}
