using System.Windows;
using Alnenix.Utilities;

namespace PlayBoxConfigurationUtility
{
    /// <summary>
    /// Interaction logic for PasswordPrompt.xaml: asks for the saved password before the utility unlocks;
    /// Cancel (IsCancel) closes it with DialogResult false
    /// </summary>
    public partial class PasswordPrompt : Window
    {
        public PasswordPrompt()
        {
            InitializeComponent();
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = General.VerifyPassword(passBoxPassword.Password, General.GetRegVal<string>(@"Software\Alnenix\" + MainWindow._AppName + "\\PlayBoxOpts", "Password"));
        }
    }
}
