/*
 * Edits one of the smart-button slots passed to the constructor. The chosen slot's name, Smart
 * Life device ID, light-or-plug type and icon are copied into the form. The edited values leave
 * the window only through SelectedButton and the *Result properties, which are set when
 * Guardar_Click accepts the dialog. Device IDs can be picked from a list fetched through the
 * active email-login session, and choosing one writes its ID and display name into the form
 * fields. Theme brushes are copied from the main window, and text is translated through
 * LanguageManager.
 */
using System; using System.Threading.Tasks; using System.Windows; using System.Windows.Controls; using System.Windows.Media.Imaging; using System.Collections.Generic;

namespace JALNEVEX
{
    public partial class ButtonConfigWindow : Window
    {
        /// <summary>
        /// Slot configurations from the constructor. Index i matches combo entry i in
        /// ButtonSelector, while the slot number in SelectedButton is one-based, so index 0 is
        /// button 1.
        /// </summary>
        List<SmartButtonConfig> Botoes;

        /// <summary>
        /// Stays false while the constructor sets the initial combo indices. The SelectionChanged
        /// raised by ButtonSelector.SelectedIndex = 0 therefore only updates the label and leaves
        /// loading to CarregarBotao.
        /// </summary>
        bool _carregado = false;

        /// <summary>
        /// One-based slot number. It stays 0 until the selection changes or the user saves, because
        /// the constructor's initial load does not set it.
        /// </summary>
        public int SelectedButton { get; private set; }
        public string ButtonNameResult { get; private set; } = "";
        public string SmartLifeIDResult { get; private set; } = "";
        public string DeviceTypeResult { get; private set; } = "";
        /// <summary>
        /// Unlike the other results, this one is also written while editing, from the loaded slot
        /// and whenever the type changes. Guardar_Click therefore only fills it when it is still
        /// empty.
        /// </summary>
        public string IconResult { get; private set; } = "";

        public ButtonConfigWindow(List<SmartButtonConfig> botoes)
        {
            InitializeComponent();
            Botoes = botoes;
            AplicarTema();
            ButtonSelector.SelectedIndex = 0;
            DeviceType.SelectedIndex = 0;
            _carregado = true;
            // Runs after _carregado is set, so the first slot is loaded once, here, and not
            // through the selection handler.
            CarregarBotao();
            SelectedButtonDisplay.Text = LanguageManager.T("BOTÃO 1");
    
            Loaded += ButtonConfigWindow_Loaded;
        }

        // =========================================================
        // LOAD
        // =========================================================

        private void ButtonConfigWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // Detaching before applying makes the translation run once even if Loaded is raised
            // again.
            Loaded -= ButtonConfigWindow_Loaded;
            LanguageManager.Apply(this);
        }

        private void AplicarTema()
        {
            // Without a main window, the XAML's own resource values stay in effect. Each key is
            // copied only if the main window defines it, so a missing key also keeps the local
            // value.
            if (Application.Current.MainWindow == null)
                return;

            var main = Application.Current.MainWindow;

            if (main.Resources.Contains("ThemeColor"))
                Resources["ThemeColor"] = main.Resources["ThemeColor"];

            if (main.Resources.Contains("ElectricBlue"))
                Resources["ElectricBlue"] = main.Resources["ElectricBlue"];

            if (main.Resources.Contains("ThemeDarkBackground"))
                Resources["ThemeDarkBackground"] = main.Resources["ThemeDarkBackground"];

            if (main.Resources.Contains("ThemeButtonBackground"))
                Resources["ThemeButtonBackground"] = main.Resources["ThemeButtonBackground"];
        }

        // =========================================================
        // BOTÃO
        // =========================================================

        void CarregarBotao()
        {
            int index = ButtonSelector.SelectedIndex;
            // An out-of-range index, such as -1 with nothing selected or a list shorter than the
            // combo, leaves the form unchanged.
            if (index < 0 || index >= Botoes.Count)
                return;

            var b = Botoes[index];

            ButtonName.Text = b.Nome;
            SmartLifeID.Text = b.DispositivoSmartLife;

            // Only the exact string "Tomada" selects the plug entry; any other type, including
            // null, shows as light. Changing the index can raise DeviceType_SelectionChanged,
            // which sets IconResult to the stock icon, so the slot's icon must be assigned after
            // this line to win.
            DeviceType.SelectedIndex = b.Tipo == "Tomada" ? 1 : 0;

            IconResult = b.Icone;
            // The preview follows the type, not IconResult, so a slot with another icon name still
            // previews the light or plug image.
            AtualizarIcone(b.Tipo);
            AtualizarTextoBotao();
            AtualizarTextoTipo();
        }

        private void ButtonSelector_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            int selected = ButtonSelector.SelectedIndex;
            if (selected >= 0)
                SelectedButtonDisplay.Text = LanguageManager.T($"BOTÃO {selected + 1}");
        
            if (!_carregado)
                return;

            // MainWindow always passes nine slots, one for each combo entry.
            if (selected < 0 || selected >= Botoes.Count)
                return;
   
            // Kept one-based, the same as the value Guardar_Click writes.
            SelectedButton = selected + 1;

            var b = Botoes[selected];

            ButtonName.Text = b.Nome;
            SmartLifeID.Text = b.DispositivoSmartLife;

            // As in CarregarBotao, the slot's icon is assigned after the type index so it
            // overrides the stock icon set by DeviceType_SelectionChanged.
            DeviceType.SelectedIndex = b.Tipo == "Tomada" ? 1 : 0;

            IconResult = b.Icone;
            AtualizarIcone(b.Tipo);
            // AtualizarTextoBotao is not called here because the label was already set at the top
            // of this handler.
            AtualizarTextoTipo();
        }

        // =========================================================
        // TIPO
        // =========================================================

        void AtualizarTextoBotao()
        {
            int selected = ButtonSelector.SelectedIndex;
            if (selected < 0) return;

            SelectedButtonDisplay.Text = LanguageManager.T($"BOTÃO {selected + 1}");
        }

        private void DeviceType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Picking a type by hand replaces any stored icon with the stock image for that type.
            // An index of -1 changes nothing.
            if (DeviceType.SelectedIndex == 0)
            {
                IconResult = "light.png";
                AtualizarIcone("Luz");
                AtualizarTextoTipo();
            }
            else if (DeviceType.SelectedIndex == 1)
            {
                IconResult = "plug.png";
                AtualizarIcone("Tomada");
                AtualizarTextoTipo();
            }
        }

        void AtualizarTextoTipo()
        {
            if (DeviceType.SelectedIndex == 0)
                SelectedDeviceTypeDisplay.Text = LanguageManager.T("Luz");
            else if (DeviceType.SelectedIndex == 1)
                SelectedDeviceTypeDisplay.Text = LanguageManager.T("Tomada");
        }

        // =========================================================
        // ÍCONE
        // =========================================================

        void AtualizarIcone(string tipo)
        {
            // Images come from the application's resources through pack URIs. Anything but
            // "Tomada", including null, gets the light image.
            if (tipo == "Tomada")
                PreviewIcon.Source = new BitmapImage(new Uri("pack://application:,,,/plug.png"));
            else
                PreviewIcon.Source = new BitmapImage(new Uri("pack://application:,,,/light.png"));
        }

        // =========================================================
        // SMART LIFE - EMAIL LOGIN
        // =========================================================

        private async void SmartLifeEmailLoginButton_Click(object sender, RoutedEventArgs e)
        {
            var emailLogin = new SmartLifeEmailLoginWindow
            {
                Owner = this,
                WindowStartupLocation = WindowStartupLocation.CenterOwner
            };

            // Devices are fetched only if the login dialog reports success. The list is then
            // filled but left closed, because openDropdown stays false.
            bool? ok = emailLogin.ShowDialog();

            if (ok == true)
            {
                await CarregarDispositivosSmartLifeAsync();
            }
        }

        private async void CarregarDispositivos_Click(object sender, RoutedEventArgs e)
        {
            // O utilizador pediu explicitamente para carregar.
            // Só aqui é que pode abrir a lista.
            await CarregarDispositivosSmartLifeAsync(openDropdown: true);
        }

        private async Task CarregarDispositivosSmartLifeAsync(bool openDropdown = false)
        {
            // The button stays disabled for the whole call. The finally block restores it,
            // including on the early return when no session exists and after any exception.
            CarregarDispositivosButton.IsEnabled = false;
            CarregarDispositivosButton.Content = LanguageManager.T("A CARREGAR...", "LOADING...");

            try
            {
                List<SmartLifeDevice> devices;

                // A session must already exist from the email login. The null-forgiving access
                // relies on HasActiveSession having been true just before it.
                if (SmartLifeEmailLoginService.HasActiveSession)
                {
                    devices = await SmartLifeEmailLoginService.ActiveSession!
                        .GetDevicesAsync();
                }
                else
                {
                    new TuyaMessageWindow(LanguageManager.T("Faz primeiro o LOGIN SMART LIFE por email.", "Please sign in to Smart Life using email first."))
                {
                    Owner = this,
                    WindowStartupLocation = WindowStartupLocation.CenterOwner
                }.ShowDialog();
                    return;
                }

                // Clearing first keeps repeated loads from duplicating entries. Clearing can raise
                // TuyaDeviceSelector_SelectionChanged with no device selected, and that handler
                // ignores it.
                TuyaDeviceSelector.Items.Clear();

                foreach (var d in devices)
            {
                TuyaDeviceSelector.Items.Add(d);
            }

                SmartLifeDiagnosticLog.Write(
                    $"Device list UI: received={devices.Count}; shown={TuyaDeviceSelector.Items.Count}; hiddenByUserNameFilter=0");

                if (TuyaDeviceSelector.Items.Count > 0)
                {
                // Preselects the device whose Id equals the current SmartLifeID text, ignoring
                // case and surrounding spaces, so " abc " matches Id "ABC". With no match the
                // index stays -1 and nothing is selected.
                string currentId = SmartLifeID.Text?.Trim() ?? string.Empty;
                int selectedIndex = -1;

                for (int i = 0; i < TuyaDeviceSelector.Items.Count; i++)
                {
                    if (TuyaDeviceSelector.Items[i] is SmartLifeDevice d &&
                        string.Equals(d.Id, currentId, StringComparison.OrdinalIgnoreCase))
                    {
                        selectedIndex = i;
                        break;
                    }
                }

                // Setting a matching index raises TuyaDeviceSelector_SelectionChanged. That
                // handler rewrites SmartLifeID with the device's own casing and can replace
                // ButtonName with its DisplayName.
                TuyaDeviceSelector.SelectedIndex = selectedIndex;

                    if (openDropdown)
                    {
                        TuyaDeviceSelector.IsDropDownOpen = true;
                     TuyaDeviceSelector.Focus();
                }
                }
                else
                {
            // Reached when the session returned an empty list, so devices.Count in this message is
            // 0.
            new TuyaMessageWindow(LanguageManager.T($"A Smart Life devolveu {devices.Count} dispositivo(s), mas nenhum passou pelos filtros atuais.", $"Smart Life returned {devices.Count} device(s), but none passed the existing filters."))
            {
                Owner = this,
                WindowStartupLocation = WindowStartupLocation.CenterOwner
            }.ShowDialog();
                }
            }
            catch (Exception ex)
            {
            // Any failure from the session call or the list updates is shown with its message
            // instead of leaving the async void click handlers.
            new TuyaMessageWindow(LanguageManager.T("Erro ao carregar dispositivos Smart Life:", "Error loading Smart Life devices:") + "\r\n\r\n" + ex.Message)
            {
                Owner = this,
                WindowStartupLocation = WindowStartupLocation.CenterOwner
            }.ShowDialog();
            }
            finally
            {
                CarregarDispositivosButton.IsEnabled = true;
                CarregarDispositivosButton.Content = LanguageManager.T("LISTAR DISPOSITIVOS SMART LIFE", "LIST SMART LIFE DEVICES");
            }
        }

        private void TuyaDeviceSelector_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Selecionar um dispositivo não deve reabrir a lista.
            // Só aplicamos o item clicado.
            if (TuyaDeviceSelector.SelectedItem is SmartLifeDevice d)
            {
                // Only an actual device object is applied, so a null selection, such as after
                // Items.Clear, leaves the fields alone. A blank DisplayName keeps the name already
                // typed.
                SmartLifeID.Text = d.Id;

                if (!string.IsNullOrWhiteSpace(d.DisplayName))
                {
                    ButtonName.Text = d.DisplayName;
                }

                TuyaDeviceSelector.IsDropDownOpen = false;
            }
        }

        // =========================================================
        // GUARDAR
        // =========================================================

        private void Guardar_Click(object sender, RoutedEventArgs e)
        {
            // With no slot chosen, nothing is written and the dialog stays open.
            if (ButtonSelector.SelectedIndex < 0)
            {
                MessageBox.Show(LanguageManager.T("Escolha um botão primeiro"));
                return;
            }

            SelectedButton = ButtonSelector.SelectedIndex + 1;
            ButtonNameResult = ButtonName.Text;
            SmartLifeIDResult = SmartLifeID.Text;
            // Index 1 saves as plug; index 0 and -1 both save as light.
            DeviceTypeResult = DeviceType.SelectedIndex == 1 ? "Tomada" : "Luz";

            if (string.IsNullOrEmpty(IconResult))
            {
                IconResult = DeviceTypeResult == "Tomada" ? "plug.png" : "light.png";
            }

            // Setting DialogResult to true tells a ShowDialog caller that the *Result properties
            // were committed. Cancelar_Click sets it to false instead.
            DialogResult = true;
            Close();
        }

        private void Cancelar_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }
    }
}
