/*
 * Lets the user pick one of a fixed set of accent colours. Each click passes a hex string to
 * Aplicar, which stores it in the static MainWindow.CorTema, asks the owning main window to
 * retheme itself, and then closes. SaveConfirmationWindow and TuyaMessageWindow read that static
 * value when they build their own colours.
 */
using System.Windows;

namespace JALNEVEX
{
    public partial class ThemeWindow : Window
    {
        /// <summary>
        /// Takes the main window's dark background so the DynamicResource resolves.
        /// LanguageManager.Apply runs on Loaded, once, and the handler detaches itself so a reload
        /// does not reapply it.
        /// </summary>
        public ThemeWindow()
        {
            InitializeComponent();
            var main = Application.Current.MainWindow;
            if (main != null && main.Resources.Contains("ThemeDarkBackground"))
                Resources["ThemeDarkBackground"] = main.Resources["ThemeDarkBackground"];
            Loaded += ThemeWindow_Loaded;
        }

        private void ThemeWindow_Loaded(object sender, RoutedEventArgs e)
        {
            Loaded -= ThemeWindow_Loaded;
            LanguageManager.Apply(this);
        }

        /// <summary>
        /// The handlers differ only in the #RRGGBB string they pass on, which is the form
        /// ColorConverter parses.
        /// </summary>
        private void Azul_Click(object sender, RoutedEventArgs e) => Aplicar("#00AFFF");
        private void Cyan_Click(object sender, RoutedEventArgs e) => Aplicar("#00E5FF");
        private void Roxo_Click(object sender, RoutedEventArgs e) => Aplicar("#9B59FF");
        private void Magenta_Click(object sender, RoutedEventArgs e) => Aplicar("#FF2BD6");
        private void Rosa_Click(object sender, RoutedEventArgs e) => Aplicar("#FF4F9A");
        private void Vermelho_Click(object sender, RoutedEventArgs e) => Aplicar("#FF3440");
        private void Laranja_Click(object sender, RoutedEventArgs e) => Aplicar("#FF8A00");
        private void Amarelo_Click(object sender, RoutedEventArgs e) => Aplicar("#FFD400");
        private void Verde_Click(object sender, RoutedEventArgs e) => Aplicar("#00E676");
        private void VerdeLima_Click(object sender, RoutedEventArgs e) => Aplicar("#A8FF00");
        private void Turquesa_Click(object sender, RoutedEventArgs e) => Aplicar("#00FFC6");
        private void Ice_Click(object sender, RoutedEventArgs e) => Aplicar("#DDEBFF");

        private void Aplicar(string cor)
        {
            // Nothing is stored unless the window was opened with a MainWindow as Owner. The
            // window closes either way, so without that owner a click just dismisses it.
            if (Owner is MainWindow main)
            {
                // The static is written first, so it and the main window's theme end up with the
                // same colour.
                MainWindow.CorTema = cor;
                main.AplicarTema(cor);
            }
            Close();
        }
    }
}
