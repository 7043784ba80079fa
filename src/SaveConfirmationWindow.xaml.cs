/*
 * Shows one of two messages. By default it is a saved-successfully notice with a single OK button;
 * when constructed with true, it asks whether to reset the nine buttons and offers yes and no,
 * with the answer returned through DialogResult. Before translation runs, the window recolours
 * itself from the static MainWindow.CorTema, deriving a darker background and button shade from
 * the accent.
 */
using System;
using System.Windows;
using System.Windows.Media;

namespace JALNEVEX
{
    public partial class SaveConfirmationWindow : Window
    {
        public SaveConfirmationWindow() : this(false) { }

        public SaveConfirmationWindow(bool modoConfirmacao)
        {
            InitializeComponent();
            AplicarTemaLocal(MainWindow.CorTema);
            LanguageManager.ApplyToWindow(this);

            if (modoConfirmacao)
            {
                MessageText.Text = LanguageManager.T("Resetar os 9 botões?", "Reset all 9 buttons?");
                YesButton.Content = LanguageManager.T("SIM", "YES");
                NoButton.Content = LanguageManager.T("NÃO", "NO");

                OkButton.Visibility = Visibility.Collapsed;
                YesButton.Visibility = Visibility.Visible;
                NoButton.Visibility = Visibility.Visible;

                // These handlers are attached only in confirmation mode. Yes returns true and No
                // returns false.
                YesButton.Click += (_, _) => { DialogResult = true; Close(); };
                NoButton.Click  += (_, _) => { DialogResult = false; Close(); };
            }
            else
            {
                MessageText.Text = LanguageManager.T("Configuração guardada com sucesso.", "Configuration saved successfully.");
                OkButton.Content = LanguageManager.T("OK", "OK");
                // In notice mode, OK returns true through OkButton_Click.
                OkButton.Click += OkButton_Click;
            }
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            Close();
        }

        private void AplicarTemaLocal(string cor)
        {
            // An empty colour falls back to the default blue. A string that cannot be parsed
            // throws inside the try and is swallowed, which leaves the resources from XAML.
            if (string.IsNullOrWhiteSpace(cor)) cor = "#00AFFF";

            try
            {
                Color accent = (Color)ColorConverter.ConvertFromString(cor);
                Resources["ThemeColor"] = accent;
                Resources["ElectricBlue"] = new SolidColorBrush(accent);

                // Each channel is scaled to 16%, clamped to a narrow dark range, and truncated by
                // the byte cast. For #00AFFF (0,175,255): R 0 rises to 3, G is 28, and B 40.8
                // becomes 40, giving (3,28,40).
                Color dark = Color.FromRgb(
                    (byte)Math.Max(3,  Math.Min(45, accent.R * 0.16)),
                    (byte)Math.Max(4,  Math.Min(45, accent.G * 0.16)),
                    (byte)Math.Max(7,  Math.Min(50, accent.B * 0.16)));

                // The same method at 25%: for #00AFFF, R 0 rises to 8, G 43.75 becomes 43, and B
                // 63.75 becomes 63, giving (8,43,63).
                Color btn = Color.FromRgb(
                    (byte)Math.Max(8,  Math.Min(65, accent.R * 0.25)),
                    (byte)Math.Max(9,  Math.Min(65, accent.G * 0.25)),
                    (byte)Math.Max(12, Math.Min(70, accent.B * 0.25)));

                Resources["ThemeDarkColor"] = dark;
                Resources["ThemeButtonColor"] = btn;
                Resources["ThemeDarkBackground"] = new SolidColorBrush(dark);
                Resources["ThemeButtonBackground"] = new SolidColorBrush(btn);
            }
            catch {}
        }
    }
}
