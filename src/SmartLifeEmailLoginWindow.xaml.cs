using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Windows;

namespace JALNEVEX
{
    public partial class SmartLifeEmailLoginWindow : Window
    {
        /// <summary>
        /// Email and password, encrypted for the current Windows user; only there while the
        /// checkbox was ticked at the last successful login.
        /// </summary>
        private static readonly string CredenciaisPath = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
            "IXVIVIA-TECH SMARTLIFE PAD",
            "smartlife-login.dat");

        /// <summary>
        /// Takes the owner's theme resources as ButtonConfigWindow does, and fills in the kept
        /// credentials; the language is applied once on Loaded, as in ThemeWindow.
        /// </summary>
        public SmartLifeEmailLoginWindow()
        {
            InitializeComponent();

            var main = Application.Current.MainWindow;
            foreach (string chave in new[] { "ThemeColor", "ElectricBlue", "ThemeDarkBackground", "ThemeButtonBackground" })
            {
                if (main != null && main.Resources.Contains(chave))
                    Resources[chave] = main.Resources[chave];
            }

            CarregarCredenciais();
            Loaded += SmartLifeEmailLoginWindow_Loaded;
        }

        private void SmartLifeEmailLoginWindow_Loaded(object sender, RoutedEventArgs e)
        {
            Loaded -= SmartLifeEmailLoginWindow_Loaded;
            LanguageManager.Apply(this);
        }

        /// <summary>An unreadable file, e.g. from another Windows user, leaves the boxes empty.</summary>
        private void CarregarCredenciais()
        {
            try
            {
                if (!File.Exists(CredenciaisPath))
                    return;

                byte[] dados = ProtectedData.Unprotect(File.ReadAllBytes(CredenciaisPath), null, DataProtectionScope.CurrentUser);
                string[] partes = Encoding.UTF8.GetString(dados).Split('\n', 2);

                EmailBox.Text = partes[0];
                PasswordBox.Password = partes.Length > 1 ? partes[1] : "";
                GuardarCredenciaisCheck.IsChecked = true;
            }
            catch
            {
            }
        }

        private void GuardarCredenciais(string email, string password)
        {
            if (GuardarCredenciaisCheck.IsChecked == true)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(CredenciaisPath)!);
                File.WriteAllBytes(CredenciaisPath, ProtectedData.Protect(
                    Encoding.UTF8.GetBytes(email + "\n" + password), null, DataProtectionScope.CurrentUser));
            }
            else if (File.Exists(CredenciaisPath))
            {
                File.Delete(CredenciaisPath);
            }
        }

        /// <summary>
        /// A failure shows the cloud's message and keeps the window open for another try.
        /// </summary>
        private async void IniciarSessao_Click(object sender, RoutedEventArgs e)
        {
            string email = EmailBox.Text.Trim();
            string password = PasswordBox.Password;

            if (email.Length == 0 || password.Length == 0)
            {
                StatusText.Text = LanguageManager.T("Introduz o email e a palavra-passe.");
                return;
            }

            StatusText.Text = LanguageManager.T("A iniciar sessão na Smart Life...");

            try
            {
                await SmartLifeEmailLoginService.LoginAsync(email, password);
                GuardarCredenciais(email, password);

                DialogResult = true;
                Close();
            }
            catch (Exception ex)
            {
                StatusText.Text = LanguageManager.T("Não foi possível concluir o login/listar dispositivos: ") + ex.Message;
            }
        }
    }
}
