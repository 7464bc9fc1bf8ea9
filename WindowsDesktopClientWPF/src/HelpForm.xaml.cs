/*
 * Shows a single help window with About, Phone and Email tabs, filled from the assembly's name and
 * version and from the support phone number and e-mail address in SwivelSettings. ShowItself
 * creates the window on its first call, placed at the position saved in the user settings, or
 * reuses the open one; either way it then selects the requested tab and activates the window.
 * WindowClosing saves the position and clears the static instance.
 */
using System.ComponentModel;
using System.Reflection;
using Utilities;
using WindowsDesktopClientWPF.Properties;

namespace WindowsDesktopClientWPF
{
    /// <summary>
    /// Interaction logic for HelpForm.xaml
    /// </summary>
    public partial class HelpForm
    {
        public static HelpForm HelpFormInstance { get; private set; }
        private readonly SwivelSettings settings = SwivelSettings.Instance;

        /// <summary>
        /// Private, so ShowItself is the only way to get a window, which keeps at most one open at
        /// a time.
        /// </summary>
        private HelpForm()
        {
            InitializeComponent();

            Title = Properties.Resources.HelpForm_Title;
            tabAbout.Header = Properties.Resources.HelpForm_Tab_About;
            tabPhone.Header = Properties.Resources.HelpForm_Tab_Phone;
            tabEmail.Header = Properties.Resources.HelpForm_Tab_Email;

            var assembly = Assembly.GetExecutingAssembly().GetName();
            lAbout.Text = assembly.Name + " " + assembly.Version;
            txtPhone.Text = settings.SupportPhoneNumber;
            txtEmail.Text = settings.SupportEmailAddress;
        }

        private void WindowClosing(object sender, CancelEventArgs e)
        {
            Settings.Default.Help_Form_Position_Left = Left;
            Settings.Default.Help_Form_Position_Top = Top;
            Settings.Default.Save();
            // Cleared so that a later ShowItself builds a new window instead of using the closed
            // one.
            HelpFormInstance = null;
        }

        /// <summary>
        /// Opens the help window, or brings the open one forward, at the tab asked for.
        /// </summary>
        /// <param name="tab">The help tab index: 0 About, 1 Phone, 2 Email.</param>
        public static void ShowItself(int tab)
        {
            if (HelpFormInstance == null)
            {
                HelpFormInstance = new HelpForm();

                HelpFormInstance.Left = Settings.Default.Help_Form_Position_Left;
                HelpFormInstance.Top = Settings.Default.Help_Form_Position_Top;

                HelpFormInstance.Show();
            }

            HelpFormInstance.tabHelp.SelectedIndex = tab;
            HelpFormInstance.Activate();
        }
    }
}
