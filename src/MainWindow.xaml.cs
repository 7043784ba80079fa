/*
 * Main window of a nine-button pad that loads the button configuration from JSON in the roaming
 * application data folder, fills it up to nine defaults, applies theme and language, and then
 * draws names, icons and status colours. If a Smart Life session is active when the window loads,
 * it polls device states every 15 seconds and copies each device's "switch_1" boolean into the
 * matching button. Clicking a button toggles its device through the active session and then saves.
 * The settings, theme and reset dialogs are modal, and after each one closes the window updates
 * the shared Botoes list and redraws. The refresh methods index Botoes 0 to 8 directly, so the
 * list must hold at least nine entries before any of them runs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Controls;
using System.Windows.Threading;

namespace JALNEVEX;

public partial class MainWindow : Window
{
    /// <summary>
    /// Static, so the value lasts for the whole process. Tema_Click reapplies whatever it holds
    /// once the theme dialog closes, and AplicarTema stores a string here only after it parses as a
    /// colour.
    /// </summary>
    public static string CorTema = "#00AFFF";

    /// <summary>
    /// Slot order matters: index 0 drives Button1, and index 8 drives Button9.
    /// </summary>
    public List<SmartButtonConfig> Botoes { get; set; } = new();

    /// <summary>
    /// Both the constructor and GuardarConfiguracao create this file's folder before using it.
    /// </summary>
    private readonly string ConfigPath = Path.Combine(

        Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),

        "IXVIVIA-TECH SMARTLIFE PAD",

        "config.json");

    public MainWindow()
    {
        InitializeComponent();
        LanguageManager.Apply(this);

        Directory.CreateDirectory(

            Path.GetDirectoryName(ConfigPath)!);

        // A missing file leaves the list empty and a parse failure replaces it with an empty one;
        // an empty or short list is filled up to nine with the defaults, which are saved at once.
        CarregarConfiguracao();
        if (Botoes.Count < 9)
        {
            CriarConfiguracaoPadrao();
            GuardarConfiguracao();
        }

        // Uses the static colour, so a colour chosen earlier in the process carries over to this
        // window.
        AplicarTema(CorTema);

        AtualizarNomesBotoes();
        AplicarIdiomaInterface();
        AtualizarIconesBotoes();
        AtualizarEstadosBotoes();

        // Polling is tied to Loaded. If no session is active at that moment, no timer starts here,
        // but configuring a button later can start one.
        Loaded += MainWindow_Loaded;
    }

    private async void MainWindow_Loaded(object sender, RoutedEventArgs e)
    {
        if (!SmartLifeEmailLoginService.HasActiveSession)
        {
            return;
        }

        // The first poll is awaited before the timer starts, so the indicators don't wait 15
        // seconds for their first cloud update.
        await AtualizarEstadosTuyaAsync();
        IniciarAtualizacaoTuya();
    }

    private void IniciarAtualizacaoTuya()
    {
        // Stopping the previous timer before replacing it keeps a second timer from polling
        // alongside it when ConfigurarBotoes_Click calls this again.
        _tuyaStatusTimer?.Stop();
        _tuyaStatusTimer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(15) };
        _tuyaStatusTimer.Tick += async (s, e) => await AtualizarEstadosTuyaAsync();
        _tuyaStatusTimer.Start();
    }

    private DispatcherTimer? _tuyaStatusTimer;

    /// <summary>
    /// Guards against re-entry: a tick that arrives while a poll is still awaiting the cloud
    /// returns at once instead of starting a second request.
    /// </summary>
    private bool _atualizacaoTuyaEmCurso;

    private async Task AtualizarEstadosTuyaAsync()
    {
        if (_atualizacaoTuyaEmCurso || !SmartLifeEmailLoginService.HasActiveSession)
        {
            return;
        }

        _atualizacaoTuyaEmCurso = true;
        try
        {
            var dispositivos = await SmartLifeEmailLoginService.ActiveSession!.GetDevicesAsync();
            // A case-insensitive index lets configured IDs match whatever the case. Blank IDs are
            // skipped, and if an ID repeats, the later device wins.
            var porId = new Dictionary<string, SmartLifeDevice>(StringComparer.OrdinalIgnoreCase);
            foreach (var dispositivo in dispositivos)
            {
                if (!string.IsNullOrWhiteSpace(dispositivo.Id))
                {
                    porId[dispositivo.Id] = dispositivo;
                }
            }

            foreach (var botao in Botoes)
            {
                // A button changes only when its ID matches and the device reports switch_1 as a
                // real boolean. A string such as "true" or a missing key leaves the previous state
                // in place.
                if (!string.IsNullOrWhiteSpace(botao.DispositivoSmartLife)
                    && porId.TryGetValue(botao.DispositivoSmartLife, out var dispositivo)
                    && dispositivo.Status.TryGetValue("switch_1", out var valor)
                    && valor is bool ligado)
                {
                    botao.Estado = ligado;
                }
            }

            // Redraws all nine indicators even when nothing changed. Polled states are not saved
            // to disk here.
            AtualizarEstadosBotoes();
        }
        catch
        {
            // Keep the last known state until the next successful poll or reconnect.
        }
        finally
        {
            // Clearing the flag in finally means a failed request doesn't block every later poll.
            _atualizacaoTuyaEmCurso = false;
        }
    }

    /// <summary>
    /// Returns false when the file could not be written.
    /// </summary>
    private bool GuardarConfiguracao()
    {
        try
        {
            // Creates the folder again in case it was removed after startup. WriteAllText then
            // replaces the whole file.
            Directory.CreateDirectory(Path.GetDirectoryName(ConfigPath)!);

            string json = JsonSerializer.Serialize(
                Botoes,

                new JsonSerializerOptions
                {
                    WriteIndented = true
                });

            File.WriteAllText(ConfigPath, json);
            return true;
        }
        catch
        {
            // All write and serialization errors collapse into false. Only GuardarConfig_Click
            // reports it; every other save ignores the result.
            return false;
        }
    }

    private void CarregarConfiguracao()
    {
        try
        {
            // When there is no file, Botoes keeps its current value, which is the empty initial
            // list on first run.
            if (File.Exists(ConfigPath))
            {
                string json = File.ReadAllText(ConfigPath);

                // A file that contains the JSON literal null gives a null result, which becomes an
                // empty list.
                Botoes = JsonSerializer.Deserialize<List<SmartButtonConfig>>(json)
                         ?? new List<SmartButtonConfig>();

                // Extra entries beyond nine are dropped; fewer than nine are kept, and the
                // constructor fills the missing slots with defaults.
                if (Botoes.Count > 9)
                {
                    Botoes = Botoes.GetRange(0, 9);
                }
            }
        }
        catch
        {
            // Any read or parse error throws away every entry, so the constructor rebuilds all
            // nine defaults and saves them over the bad file.
            Botoes = new List<SmartButtonConfig>();
        }
    }

    /// <summary>
    /// Fills the slots after the existing entries up to nine, so Reset clears the list first to
    /// get nine defaults.
    /// </summary>
    private void CriarConfiguracaoPadrao()
    {
        // Numbers continue from the current count. With 6 entries, i runs 7, 8, 9 and adds "BOTÃO
        // 7" to "BOTÃO 9"; with 9 or more entries, nothing is added.
        for (int i = Botoes.Count + 1; i <= 9; i++)
        {
            Botoes.Add(new SmartButtonConfig
            {
                Nome = LanguageManager.T("BOTÃO " + i),
                Tipo = "Luz",
                DispositivoSmartLife = "",
                Icone = "light.png",
                Estado = false
            });
        }
    }

    /// <summary>
    /// Throws ArgumentOutOfRangeException if Botoes has fewer than nine entries.
    /// </summary>
    private void AtualizarNomesBotoes()
    {
        AtualizarNomeBotao(Button1Name, Botoes[0].Nome);
        AtualizarNomeBotao(Button2Name, Botoes[1].Nome);
        AtualizarNomeBotao(Button3Name, Botoes[2].Nome);
        AtualizarNomeBotao(Button4Name, Botoes[3].Nome);
        AtualizarNomeBotao(Button5Name, Botoes[4].Nome);
        AtualizarNomeBotao(Button6Name, Botoes[5].Nome);
        AtualizarNomeBotao(Button7Name, Botoes[6].Nome);
        AtualizarNomeBotao(Button8Name, Botoes[7].Nome);
        AtualizarNomeBotao(Button9Name, Botoes[8].Nome);
    }

    /// <summary>Reduces the font only when a translated label would otherwise be clipped.</summary>
    private static void AtualizarNomeBotao(TextBlock textoBotao, string nome)
    {
        string textoTraduzido = LanguageManager.T(nome);
        textoBotao.Text = textoTraduzido;
        // The threshold counts trimmed characters but shows the untrimmed text. For example, "SALA
        // DE ESTAR" has 13 characters and gets size 8, while "COZINHA" has 7 and gets size 10.
        textoBotao.FontSize = textoTraduzido.Trim().Length > 10 ? 8 : 10;
    }

    private void AplicarIdiomaInterface()
    {
        // The fixed labels use the two-argument form of LanguageManager.T with Portuguese and
        // English text. The button names are then redone as well.
        GuardarText.Text = LanguageManager.T("GUARDAR", "SAVE");
        ConfigurarText.Text = LanguageManager.T("CONFIGURAÇÕES", "SETTINGS");
        ResetText.Text = LanguageManager.T("RESET", "RESET");
        AtualizarNomesBotoes();
    }

    private void AtualizarIconesBotoes()
    {
        AtualizarIconeBotao(Button1, Botoes[0]);
        AtualizarIconeBotao(Button2, Botoes[1]);
        AtualizarIconeBotao(Button3, Botoes[2]);
        AtualizarIconeBotao(Button4, Botoes[3]);
        AtualizarIconeBotao(Button5, Botoes[4]);
        AtualizarIconeBotao(Button6, Botoes[5]);
        AtualizarIconeBotao(Button7, Botoes[6]);
        AtualizarIconeBotao(Button8, Botoes[7]);
        AtualizarIconeBotao(Button9, Botoes[8]);
    }
    private static void AtualizarIconeBotao(
    Button botaoVisual,
    SmartButtonConfig configuracao)
    {
        // The icon depends only on Tipo: "Tomada" in any case gives the plug, and any other value,
        // including null, gives the light.
        string icone = string.Equals(configuracao.Tipo, "Tomada", StringComparison.OrdinalIgnoreCase)
            ? "plug.png"
            : "light.png";

        // Buttons whose content is not a Grid, or whose Grid holds no Image, keep their current
        // picture.
        if (botaoVisual.Content is Grid grid)
        {
            var imagem = EncontrarImagem(grid);

            if (imagem != null)
            {
                // The pack URI resolves a resource at the root of the application assembly.
                imagem.Source = new BitmapImage(
                    new Uri(
                        "pack://application:,,,/" + icone));
            }
        }
    }
    /// <summary>
    /// Depth-first, pre-order search that checks each child before its descendants and moves to the
    /// next sibling only after that. It returns the first Image found, or null.
    /// </summary>
    private static Image? EncontrarImagem(DependencyObject elemento)
    {
        int total = VisualTreeHelper.GetChildrenCount(elemento);

        for (int i = 0; i < total; i++)
        {
            var filho = VisualTreeHelper.GetChild(elemento, i);

            if (filho is Image imagem)
            {
                return imagem;
            }

            var filhoImagem = EncontrarImagem(filho);

            if (filhoImagem != null)
            {
                return filhoImagem;
            }
        }

        return null;
    }
    private BitmapImage CriarImagem(string nome)
    {
        return new BitmapImage(
            new Uri("pack://application:,,,/" + nome));
    }

    private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
        // DragMove must be called while the left button is down, which this check guarantees.
        if (e.ChangedButton == MouseButton.Left)
        {
            DragMove();
        }
    }
    private void Tema_Click(object sender, RoutedEventArgs e)
    {
        var ecraTemas = new ThemeWindow
        {
            Owner = this,
            WindowStartupLocation = WindowStartupLocation.CenterOwner
        };

        ecraTemas.ShowDialog();

        // Reapplies the colour every time the dialog closes, whether or not it changed.
        AplicarTema(CorTema);
    }
    public void AplicarTema(string cor)
    {
        // A blank colour falls back to the default blue.
        if (string.IsNullOrWhiteSpace(cor))
        {
            cor = "#00AFFF";
        }

        try
        {
            // An unrecognised colour string throws and lands in the empty catch, which leaves the
            // current resources and CorTema unchanged.
            Color corBase = (Color)ColorConverter.ConvertFromString(cor)!;
            CorTema = cor;

            Resources["ThemeColor"] = corBase;
            Resources["ElectricBlue"] = new SolidColorBrush(corBase);

            // The background is about 16% of each channel, and the button fill below is 25%, each
            // clamped so the result stays dark but not black. The byte cast truncates: for #00AFFF
            // (0, 175, 255), the background is (3, 28, 40) and the button is (8, 43, 63).
            Color background = Color.FromRgb(
                (byte)Math.Max(3, Math.Min(45, corBase.R * 0.16)),
                (byte)Math.Max(4, Math.Min(45, corBase.G * 0.16)),
                (byte)Math.Max(7, Math.Min(50, corBase.B * 0.16)));
            Color button = Color.FromRgb(
                (byte)Math.Max(8, Math.Min(65, corBase.R * 0.25)),
                (byte)Math.Max(9, Math.Min(65, corBase.G * 0.25)),
                (byte)Math.Max(12, Math.Min(70, corBase.B * 0.25)));

            Resources["ThemeDarkBackground"] = new SolidColorBrush(background);
            Resources["ThemeButtonBackground"] = new SolidColorBrush(button);
        }
        catch
        {
        }
    }

    private void CloseButton_Click(object sender, RoutedEventArgs e)
    {
        // Stops polling before closing so no tick runs against a closing window.
        _tuyaStatusTimer?.Stop();
        Close();
    }

    private void GuardarConfig_Click(
    object sender,
    RoutedEventArgs e)
    {
        // On a failed write the user sees an error dialog and no confirmation.
        if (!GuardarConfiguracao())
        {
            var aviso = new TuyaMessageWindow(LanguageManager.T("Não foi possível guardar a configuração.", "The configuration could not be saved."))
            {
                Owner = this,
                WindowStartupLocation = WindowStartupLocation.CenterOwner
            };
            aviso.ShowDialog();
            return;
        }

        var popupGuardado = new SaveConfirmationWindow
        {
            Owner = this,
            WindowStartupLocation = WindowStartupLocation.CenterOwner
        };

        popupGuardado.ShowDialog();
    }

    private void Reset_Click(
    object sender,
    RoutedEventArgs e)
    {
        // A true result from this dialog confirms the reset; any other result changes nothing.
        SaveConfirmationWindow resetWindow = new(true)
        {
            Owner = this,
            WindowStartupLocation = WindowStartupLocation.CenterOwner
        };

        bool? resultado = resetWindow.ShowDialog();

        if (resultado == true)
        {
            // Clearing first lets CriarConfiguracaoPadrao rebuild all nine slots instead of adding
            // none.
            Botoes.Clear();

            CriarConfiguracaoPadrao();

            AtualizarNomesBotoes();
            AplicarIdiomaInterface();
            AtualizarIconesBotoes();
            // Every indicator returns to off until the next poll, because the defaults set Estado
            // to false. The timer, if one is running, keeps going.
            AtualizarEstadosBotoes();

            GuardarConfiguracao();
        }
    }

    private void ConfigurarBotoes_Click(
    object sender,
    RoutedEventArgs e)
    {
        var janelaConfiguracao = new ButtonConfigWindow(Botoes)
        {
            Owner = this
        };

        bool? resultado = janelaConfiguracao.ShowDialog();

        if (resultado == true)
        {
            // SelectedButton is 1-based; a value outside 1 to 9 throws away the dialog's results.
            int indice = janelaConfiguracao.SelectedButton - 1;

            if (indice >= 0 && indice < 9)
            {
                Botoes[indice].Nome = janelaConfiguracao.ButtonNameResult;
                Botoes[indice].Tipo = janelaConfiguracao.DeviceTypeResult;
                Botoes[indice].DispositivoSmartLife = janelaConfiguracao.SmartLifeIDResult;
                Botoes[indice].Icone = janelaConfiguracao.IconResult;
                AtualizarNomesBotoes();
                AplicarIdiomaInterface();
                AtualizarIconesBotoes();
                GuardarConfiguracao();

                if (SmartLifeEmailLoginService.HasActiveSession)
                {
                    // Runs without awaiting and catches its own errors. Restarting the timer makes
                    // sure polling runs even when no session existed at load.
                    _ = AtualizarEstadoBotaoTuyaAsync(Botoes[indice]);
                    IniciarAtualizacaoTuya();
                }
            }
        }
    }

    private async Task AtualizarEstadoBotaoTuyaAsync(SmartButtonConfig botao)
    {
        if (string.IsNullOrWhiteSpace(botao.DispositivoSmartLife) || !SmartLifeEmailLoginService.HasActiveSession)
        {
            return;
        }

        try
        {
            var dispositivos = await SmartLifeEmailLoginService.ActiveSession!.GetDevicesAsync();
            // Takes the first device whose ID matches ignoring case. The whole device list is
            // fetched just to read this one device.
            SmartLifeDevice? device = dispositivos.Find(d => string.Equals(d.Id, botao.DispositivoSmartLife, StringComparison.OrdinalIgnoreCase));

            // Uses the same rule as the poll: only a boolean switch_1 updates the button, and only
            // then are the indicators redrawn.
            if (device != null && device.Status.TryGetValue("switch_1", out var value) && value is bool on)
            {
                botao.Estado = on;
                AtualizarEstadosBotoes();
            }
        }
        catch
        {
            // Keep the manually saved configuration when the cloud state cannot be loaded.
        }
    }

    private void AtualizarEstadosBotoes()
    {
        Button1Status.Background = Botoes[0].Estado ? Brushes.LimeGreen : Brushes.Red;
        Button2Status.Background = Botoes[1].Estado ? Brushes.LimeGreen : Brushes.Red;
        Button3Status.Background = Botoes[2].Estado ? Brushes.LimeGreen : Brushes.Red;
        Button4Status.Background = Botoes[3].Estado ? Brushes.LimeGreen : Brushes.Red;
        Button5Status.Background = Botoes[4].Estado ? Brushes.LimeGreen : Brushes.Red;
        Button6Status.Background = Botoes[5].Estado ? Brushes.LimeGreen : Brushes.Red;
        Button7Status.Background = Botoes[6].Estado ? Brushes.LimeGreen : Brushes.Red;
        Button8Status.Background = Botoes[7].Estado ? Brushes.LimeGreen : Brushes.Red;
        Button9Status.Background = Botoes[8].Estado ? Brushes.LimeGreen : Brushes.Red;
    }

    private async Task AlternarEstadoBotao(int numero)
    {
        // Converts the 1-based button number to a list index.
        int indice = numero - 1;

        if (indice < 0 || indice >= Botoes.Count)
            return;

        SmartButtonConfig botao = Botoes[indice];

        if (string.IsNullOrWhiteSpace(botao.DispositivoSmartLife))
        {
            // Checked before the session, so an unconfigured button gives this message even when
            // signed out.
            var aviso = new TuyaMessageWindow(LanguageManager.T("Este botão ainda não tem um dispositivo Smart Life configurado."))
            {
                Owner = this,
                WindowStartupLocation = WindowStartupLocation.CenterOwner
            };
            aviso.ShowDialog();
            return;
        }

        if (!SmartLifeEmailLoginService.HasActiveSession)
        {
            var aviso = new TuyaMessageWindow(LanguageManager.T(
                "Faz primeiro o login Smart Life por email e palavra-passe.",
                "Please sign in to Smart Life using email and password first."))
            {
                Owner = this,
                WindowStartupLocation = WindowStartupLocation.CenterOwner
            };
            aviso.ShowDialog();
            return;
        }

        try
        {
            var devices = await SmartLifeEmailLoginService.ActiveSession!.GetDevicesAsync();
            SmartLifeDevice? selectedDevice = devices.Find(d => string.Equals(d.Id, botao.DispositivoSmartLife, StringComparison.OrdinalIgnoreCase));

            // Only a device reported as offline stops here. A device missing from the list still
            // goes on to the switch command.
            if (selectedDevice != null && !selectedDevice.Online)
            {
                var warning = new TuyaMessageWindow(LanguageManager.T(
                    "O dispositivo " + botao.Nome + " está OFFLINE.\nLigue o dispositivo e tente novamente.",
                    "The device " + botao.Nome + " is OFFLINE.\nTurn on the device and try again."))
                {
                    Owner = this,
                    WindowStartupLocation = WindowStartupLocation.CenterOwner
                };
                warning.ShowDialog();
                return;
            }

            // The new value inverts the cached Estado, not the device's reported status. Estado
            // changes only after SetSwitchAsync completes without throwing, so a failed command
            // leaves state and file untouched.
            bool novoEstado = !botao.Estado;
            await SmartLifeEmailLoginService.ActiveSession!.SetSwitchAsync(botao.DispositivoSmartLife, novoEstado);
            botao.Estado = novoEstado;
            AtualizarEstadosBotoes();
            GuardarConfiguracao();
        }
        catch (Exception ex)
        {
            // Only the fixed prefix is translated; the exception text is appended as is.
            var aviso = new TuyaMessageWindow(LanguageManager.T(
                "Não foi possível controlar o dispositivo Smart Life.\n\n") + ex.Message)
            {
                Owner = this,
                WindowStartupLocation = WindowStartupLocation.CenterOwner
            };
            aviso.ShowDialog();
        }
    }

    /// <summary>
    /// Each handler passes its 1-based slot number. Clicks are not blocked while a toggle is
    /// pending, so a second click made before the first finishes computes the same new state.
    /// </summary>
    private async void Button1_Click(object sender, RoutedEventArgs e) => await AlternarEstadoBotao(1);
    private async void Button2_Click(object sender, RoutedEventArgs e) => await AlternarEstadoBotao(2);
    private async void Button3_Click(object sender, RoutedEventArgs e) => await AlternarEstadoBotao(3);
    private async void Button4_Click(object sender, RoutedEventArgs e) => await AlternarEstadoBotao(4);
    private async void Button5_Click(object sender, RoutedEventArgs e) => await AlternarEstadoBotao(5);
    private async void Button6_Click(object sender, RoutedEventArgs e) => await AlternarEstadoBotao(6);
    private async void Button7_Click(object sender, RoutedEventArgs e) => await AlternarEstadoBotao(7);
    private async void Button8_Click(object sender, RoutedEventArgs e) => await AlternarEstadoBotao(8);
    private async void Button9_Click(object sender, RoutedEventArgs e) => await AlternarEstadoBotao(9);
}
