/*
 * Chooses between Portuguese and English for the UI and translates Portuguese strings into English
 * when English is active. Initialize takes the language from the first "--language=" argument;
 * failing that, it uses the first non-blank value read from six files: the executable's folder,
 * then the machine-wide and per-user application data folders, with .txt before .json in each.
 * Every chosen value is normalized to "en-US" or "pt-PT" and kept in the shared static Language. T
 * and ApplyToWindow read that state, so Initialize or SetLanguage must run before windows are
 * translated for the choice to show.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace JALNEVEX
{
    public static class LanguageManager
    {
        /// <summary>
        /// Per-user application data folder; its files are the last ones Initialize checks.
        /// </summary>
        private static readonly string AppFolder =
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "IXVIVIA-TECH SMARTLIFE PAD");

        private static readonly string AppDataLanguageFile = Path.Combine(AppFolder, "language.json");
        private static readonly string AppDataLanguageTextFile = Path.Combine(AppFolder, "language.txt");

        /// <summary>
        /// Machine-wide application data folder, checked after the executable's folder and before
        /// the per-user one.
        /// </summary>
        private static readonly string CommonFolder =
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "IXVIVIA-TECH SMARTLIFE PAD");

        private static readonly string CommonLanguageFile = Path.Combine(CommonFolder, "language.json");
        private static readonly string CommonLanguageTextFile = Path.Combine(CommonFolder, "language.txt");

        /// <summary>
        /// Files next to the running executable, checked first among the file sources.
        /// </summary>
        private static readonly string LocalLanguageFile = Path.Combine(AppContext.BaseDirectory, "language.json");
        private static readonly string LocalLanguageTextFile = Path.Combine(AppContext.BaseDirectory, "language.txt");

        /// <summary>
        /// Stays "pt-PT" until Initialize or SetLanguage runs; the shown setters only ever store
        /// "en-US" or "pt-PT".
        /// </summary>
        public static string Language { get; private set; } = "pt-PT";

        /// <summary>
        /// Compares exact codes only; this is enough because Language holds normalized values,
        /// while raw inputs go through IsEnglishValue.
        /// </summary>
        public static bool IsEnglish =>
            Language.Equals("en-US", StringComparison.OrdinalIgnoreCase) ||
            Language.Equals("en", StringComparison.OrdinalIgnoreCase);

        /// <summary>
        /// Keys are the Portuguese texts as written in the UI and in code, compared without regard
        /// to case. Some keys keep trailing "\n" or "\n\n"; T matches those as given, and the
        /// others also apart from surrounding whitespace.
        /// </summary>
        private static readonly Dictionary<string, (string pt, string en)> Texts =
            new(StringComparer.OrdinalIgnoreCase)
            {
                ["GUARDAR"] = ("GUARDAR", "SAVE"),
                ["CONFIGURAÇÕES"] = ("CONFIGURAÇÕES", "SETTINGS"),
                ["RESET"] = ("RESET", "RESET"),
                ["CONFIGURAR"] = ("CONFIGURAR", "CONFIGURE"),
                ["CANCELAR"] = ("CANCELAR", "CANCEL"),
                ["CONFIGURAR BOTÃO"] = ("CONFIGURAR BOTÃO", "CONFIGURE BUTTON"),
                ["LISTAR DISPOSITIVOS SMART LIFE"] = ("LISTAR DISPOSITIVOS SMART LIFE", "LIST SMART LIFE DEVICES"),
                ["A CARREGAR..."] = ("A CARREGAR...", "LOADING..."),
                ["ESCOLHER TEMA"] = ("ESCOLHER TEMA", "CHOOSE THEME"),
                ["AZUL ELÉTRICO"] = ("AZUL ELÉTRICO", "ELECTRIC BLUE"),
                ["CYAN"] = ("CYAN", "CYAN"),
                ["ROXO"] = ("ROXO", "PURPLE"),
                ["MAGENTA"] = ("MAGENTA", "MAGENTA"),
                ["ROSA"] = ("ROSA", "PINK"),
                ["VERMELHO"] = ("VERMELHO", "RED"),
                ["LARANJA"] = ("LARANJA", "ORANGE"),
                ["AMARELO"] = ("AMARELO", "YELLOW"),
                ["VERDE"] = ("VERDE", "GREEN"),
                ["VERDE LIMA"] = ("VERDE LIMA", "LIME GREEN"),
                ["TURQUESA"] = ("TURQUESA", "TURQUOISE"),
                ["ICE"] = ("ICE", "ICE"),
                ["TIPO"] = ("TIPO", "TYPE"),
                ["Luz"] = ("Luz", "Light"),
                ["Tomada"] = ("Tomada", "Outlet"),
                ["NOME"] = ("NOME", "NAME"),
                ["ID SMARTLIFE"] = ("ID SMARTLIFE", "SMART LIFE ID"),
                ["LIGADO"] = ("LIGADO", "ON"),
                ["BOTÃO 1"] = ("BOTÃO 1", "BUTTON 1"),
                ["BOTÃO 2"] = ("BOTÃO 2", "BUTTON 2"),
                ["BOTÃO 3"] = ("BOTÃO 3", "BUTTON 3"),
                ["BOTÃO 4"] = ("BOTÃO 4", "BUTTON 4"),
                ["BOTÃO 5"] = ("BOTÃO 5", "BUTTON 5"),
                ["BOTÃO 6"] = ("BOTÃO 6", "BUTTON 6"),
                ["BOTÃO 7"] = ("BOTÃO 7", "BUTTON 7"),
                ["BOTÃO 8"] = ("BOTÃO 8", "BUTTON 8"),
                ["BOTÃO 9"] = ("BOTÃO 9", "BUTTON 9"),
                ["Configuração Tuya / Smart Life"] = ("Configuração Tuya / Smart Life", "Tuya / Smart Life Configuration"),
                ["Access ID / Client ID"] = ("Access ID / Client ID", "Access ID / Client ID"),
                ["Access Secret / Client Secret"] = ("Access Secret / Client Secret", "Access Secret / Client Secret"),
                ["Introduz o Access ID / Client ID."] = ("Introduz o Access ID / Client ID.", "Enter the Access ID / Client ID."),
                ["Introduz o Access Secret / Client Secret."] = ("Introduz o Access Secret / Client Secret.", "Enter the Access Secret / Client Secret."),
                ["As credenciais Tuya foram guardadas com segurança neste computador."] = ("As credenciais Tuya foram guardadas com segurança neste computador.", "The Tuya credentials were securely saved on this computer."),
                ["Não foi possível guardar as credenciais.\n"] = ("Não foi possível guardar as credenciais.\n", "The credentials could not be saved.\n"),
                ["Configuração guardada."] = ("Configuração guardada.", "Configuration saved."),
                ["Resetar os 9 botões?"] = ("Resetar os 9 botões?", "Reset all 9 buttons?"),
                ["Este botão ainda não tem um dispositivo Smart Life configurado."] = ("Este botão ainda não tem um dispositivo Smart Life configurado.", "This button does not have a Smart Life device configured yet."),
                ["Não foi possível obter o estado atual do dispositivo Tuya."] = ("Não foi possível obter o estado atual do dispositivo Tuya.", "Could not get the current state of the Tuya device."),
                ["Não foi possível controlar o dispositivo Smart Life.\n\n"] = ("Não foi possível controlar o dispositivo Smart Life.\n\n", "Could not control the Smart Life device.\n\n"),
                ["A Tuya não devolveu dispositivos."] = ("A Tuya não devolveu dispositivos.", "Tuya did not return any devices."),
                ["Erro ao carregar dispositivos Tuya:\n\n"] = ("Erro ao carregar dispositivos Tuya:\n\n", "Error loading Tuya devices:\n\n"),
                ["Erro ao carregar dispositivos Tuya:"] = ("Erro ao carregar dispositivos Tuya:", "Error loading Tuya devices:"),
                ["As credenciais Tuya ainda não foram configuradas."] = ("As credenciais Tuya ainda não foram configuradas.", "The Tuya credentials have not been configured yet."),
                ["A Tuya não devolveu um access_token."] = ("A Tuya não devolveu um access_token.", "Tuya did not return an access token."),
                ["Escolha um botão primeiro"] = ("Escolha um botão primeiro", "Choose a button first"),
                ["O Device ID não pode estar vazio."] = ("O Device ID não pode estar vazio.", "The Device ID cannot be empty."),
                ["DISPOSITIVOS ENCONTRADOS"] = ("DISPOSITIVOS ENCONTRADOS", "DEVICES FOUND"),
                ["ONLINE"] = ("ONLINE", "ONLINE"),
                ["OFFLINE"] = ("OFFLINE", "OFFLINE"),
                ["LOGIN OK — {0} dispositivo(s) encontrado(s)."] = ("LOGIN OK — {0} dispositivo(s) encontrado(s).", "LOGIN OK — {0} device(s) found."),
                ["LOGIN OK"] = ("LOGIN OK", "LOGIN OK"),
                ["Login cancelado."] = ("Login cancelado.", "Login cancelled."),
                ["Erro no login Smart Life:"] = ("Erro no login Smart Life:", "Smart Life login error:"),
                ["SMART LIFE EMAIL LOGIN"] = ("LOGIN SMART LIFE", "SMART LIFE LOGIN"),
                ["LOGIN SMART LIFE POR EMAIL"] = ("LOGIN SMART LIFE", "SMART LIFE LOGIN"),
                ["LOGIN SMART LIFE"] = ("LOGIN SMART LIFE", "SMART LIFE LOGIN"),
                ["Email"] = ("Email", "Email"),
                ["Palavra-passe"] = ("Palavra-passe", "Password"),
                ["Guardar email e palavra-passe neste computador"] = ("Guardar email e palavra-passe neste computador", "Remember email and password on this computer"),
                ["INICIAR SESSÃO"] = ("INICIAR SESSÃO", "SIGN IN"),
                ["Introduz o email e a palavra-passe."] = ("Introduz o email e a palavra-passe.", "Enter your email and password."),
                ["A iniciar sessão na Smart Life..."] = ("A iniciar sessão na Smart Life...", "Signing in to Smart Life..."),
                ["Login concluído. A testar a lista de dispositivos..."] = ("Login concluído. A testar a lista de dispositivos...", "Login successful. Testing device list..."),
                ["Login concluído. {0} dispositivos encontrados."] = ("Login concluído. {0} dispositivos encontrados.", "Login successful. {0} devices found."),
                ["Não foi possível concluir o login/listar dispositivos: "] = ("Não foi possível concluir o login/listar dispositivos: ", "Could not complete login/list devices: ")
            };

        /// <summary>
        /// Precedence is command-line argument first, then files; if neither yields a value, the
        /// language falls back to Portuguese.
        /// </summary>
        public static void Initialize(string[]? args = null)
        {
            string? saved = null;

            if (args != null)
            {
                foreach (var arg in args)
                {
                    // The prefix is matched without regard to case and the first matching argument
                    // wins, so "--LANGUAGE= en-GB " yields "en-GB".
                    if (arg.StartsWith("--language=", StringComparison.OrdinalIgnoreCase))
                    {
                        saved = arg.Substring("--language=".Length).Trim();
                        break;
                    }
                }
            }

            // An argument such as "--language=" with nothing after it leaves saved blank, so the
            // files are still consulted.
            if (string.IsNullOrWhiteSpace(saved))
            {
                // Order sets priority: a file beside the executable overrides the machine-wide
                // one, which overrides the per-user one, and .txt beats .json within a folder.
                foreach (var file in new[]
                {
                    LocalLanguageTextFile,
                    LocalLanguageFile,
                    CommonLanguageTextFile,
                    CommonLanguageFile,
                    AppDataLanguageTextFile,
                    AppDataLanguageFile
                })
                {
                    saved = ReadLanguage(file);
                    if (!string.IsNullOrWhiteSpace(saved))
                        break;
                }
            }

            // Anything not recognized as English, including null or "fr-FR", becomes "pt-PT".
            Language = IsEnglishValue(saved) ? "en-US" : "pt-PT";
        }

        /// <summary>
        /// Applies the same normalization as Initialize but writes no file and does not retranslate
        /// windows already shown.
        /// </summary>
        public static void SetLanguage(string? language)
        {
            Language = IsEnglishValue(language) ? "en-US" : "pt-PT";
        }

        /// <summary>
        /// Accepts "en", "en-US" or any "en-" prefix in any case, so " EN-gb " is English while
        /// "english" is not.
        /// </summary>
        private static bool IsEnglishValue(string? value)
        {
            if (string.IsNullOrWhiteSpace(value))
                return false;

            var clean = value.Trim();
            return clean.Equals("en-US", StringComparison.OrdinalIgnoreCase) ||
                   clean.Equals("en", StringComparison.OrdinalIgnoreCase) ||
                   clean.StartsWith("en-", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Returns null for a missing, blank or unreadable file so the caller moves on to the next
        /// candidate.
        /// </summary>
        private static string? ReadLanguage(string file)
        {
            try
            {
                if (!File.Exists(file))
                    return null;

                var raw = File.ReadAllText(file).Trim();
                if (string.IsNullOrWhiteSpace(raw))
                    return null;

                // A non-.json file is taken whole, so a .txt holding just "en" is enough.
                if (!file.EndsWith(".json", StringComparison.OrdinalIgnoreCase))
                    return raw;

                // JsonElement property lookup is case-sensitive, hence the two spellings, tried in
                // this order. A root that is not an object, malformed JSON, or a non-string value
                // throws, and the empty catch turns that into null; a JSON null value also yields
                // null.
                using var doc = JsonDocument.Parse(raw);
                if (doc.RootElement.TryGetProperty("Language", out var lang))
                    return lang.GetString();
                if (doc.RootElement.TryGetProperty("language", out var lang2))
                    return lang2.GetString();
            }
            catch
            {
            }

            return null;
        }

        /// <summary>
        /// Picks between the caller's two strings by the current language without consulting Texts.
        /// </summary>
        public static string T(string portuguese, string english)
        {
            return IsEnglish ? english : portuguese;
        }

        public static string T(string text)
        {
            // The text is returned unchanged when Portuguese is active, when it is blank, and when
            // it has no entry. The text is looked up as given, so keys ending in newlines match,
            // then trimmed; an untranslated string keeps its original padding.
            if (!IsEnglish || string.IsNullOrWhiteSpace(text))
                return text;

            // For "Erro ao carregar dispositivos Tuya:\n\n" the first lookup hits the key that
            // keeps the newlines and returns text ending in "\n\n"; for "  guardar  " only the
            // trimmed, case-insensitive lookup hits, giving "SAVE". Format keys contain "{0}", so
            // callers must translate before formatting.
            if (Texts.TryGetValue(text, out var values) || Texts.TryGetValue(text.Trim(), out values))
                return values.en;

            return text;
        }

        /// <summary>
        /// Same as ApplyToWindow.
        /// </summary>
        public static void Apply(Window window)
        {
            ApplyToWindow(window);
        }

        /// <summary>
        /// Only moves texts toward English: with Portuguese active every T call returns its input,
        /// so an already translated window is not reverted.
        /// </summary>
        public static void ApplyToWindow(Window window)
        {
            if (window == null)
                return;

            // The title is a property of the window rather than an element in its visual tree, so
            // it is translated on its own.
            window.Title = T(window.Title);
            ApplyToElement(window);
        }

        /// <summary>
        /// Only plain string values are replaced; a Button whose Content is a panel keeps it, and
        /// any TextBlocks inside are reached through the recursion below. CheckBox does not derive
        /// from Button, so it needs its own check.
        /// </summary>
        private static void ApplyToElement(DependencyObject element)
        {
            if (element is TextBlock tb)
                tb.Text = T(tb.Text);

            if (element is Button btn &&
                btn.Content is string btnText)
                btn.Content = T(btnText);

            if (element is CheckBox chk &&
                chk.Content is string chkText)
                chk.Content = T(chkText);

            if (element is ComboBoxItem item &&
                item.Content is string itemText)
                item.Content = T(itemText);

            // Visits every descendant in the visual tree as it exists at call time, including
            // template parts. Running a second pass in English changes nothing, because each
            // English text in the table is either absent as a key or maps to itself.
            int count = VisualTreeHelper.GetChildrenCount(element);
            for (int i = 0; i < count; i++)
            {
                ApplyToElement(VisualTreeHelper.GetChild(element, i));
            }
        }
    }
}
