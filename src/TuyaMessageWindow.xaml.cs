/*
 * Displays a message with a single OK button in the current accent theme. The text is split into
 * lines after CRLF and lone CR are normalised to LF. Lines that are only a spelling of the Smart
 * Life name are dropped, and the rest are rejoined with the platform newline. Colours come from
 * the static MainWindow.CorTema using the same 16% and 25% derivation as SaveConfirmationWindow.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace JALNEVEX
{
    public partial class TuyaMessageWindow : Window
    {
        public TuyaMessageWindow(string mensagem)
        {
            InitializeComponent();

            AplicarTemaLocal(MainWindow.CorTema);
            LanguageManager.ApplyToWindow(this);

            // A null message becomes empty, so the window then shows blank text.
            string filtered = mensagem ?? string.Empty;

            string[] sourceLines = filtered.Replace("\r\n", "\n").Replace('\r', '\n').Split('\n');
            var keptLines = new List<string>();

            foreach (string rawLine in sourceLines)
            {
                // The trimmed copy is used only for comparison. Kept lines are added untrimmed,
                // which preserves their indentation.
                string line = rawLine.Trim();

                // Remove linhas de "Smart Life." / "Smart Lite.".
                if (string.Equals(line, "Smart Life.", StringComparison.OrdinalIgnoreCase) ||
                    string.Equals(line, "Smart Lite.", StringComparison.OrdinalIgnoreCase) ||
                    string.Equals(line, "Smart Life", StringComparison.OrdinalIgnoreCase) ||
                    string.Equals(line, "Smart Lite", StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }

                keptLines.Add(rawLine);
            }

            // Trimming the joined text removes blank lines at both ends. For example,
            // "Error:\r\n\r\nSmart Life.\nTimeout" becomes the three lines "Error:", "" and
            // "Timeout".
            filtered = string.Join(Environment.NewLine, keptLines).Trim();

            MessageText.Text = filtered;
            OkButton.Content = LanguageManager.T("OK", "OK");

            OkButton.Click += OkButton_Click;
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            Close();
        }

        private void AplicarTemaLocal(string cor)
        {
            // Uses the same fallback colour and the same swallowed parse failure as
            // SaveConfirmationWindow.
            if (string.IsNullOrWhiteSpace(cor)) cor = "#00AFFF";

            try
            {
                Color accent = (Color)ColorConverter.ConvertFromString(cor);

                Resources["ThemeColor"] = accent;
                Resources["ElectricBlue"] = new SolidColorBrush(accent);

                // Worked with #FFD400 (255,212,0): 40.8 becomes 40, 33.92 becomes 33, and 0 rises
                // to 7, giving (40,33,7).
                Color dark = Color.FromRgb(
                    (byte)Math.Max(3,  Math.Min(45, accent.R * 0.16)),
                    (byte)Math.Max(4,  Math.Min(45, accent.G * 0.16)),
                    (byte)Math.Max(7,  Math.Min(50, accent.B * 0.16)));

                // The button shade for #FFD400: 63.75 becomes 63, 53 stays 53, and 0 rises to 12,
                // giving (63,53,12).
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
