using System;
using System.IO;

namespace JALNEVEX
{
    /// <summary>
    /// Appends time-stamped lines to a log file beside config.json. Logging never stops the pad, so
    /// any failure is swallowed.
    /// </summary>
    public static class SmartLifeDiagnosticLog
    {
        private static readonly string LogPath = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
            "IXVIVIA-TECH SMARTLIFE PAD",
            "smartlife-diagnostic.log");

        public static void Write(string mensagem)
        {
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(LogPath)!);
                File.AppendAllText(LogPath, $"{DateTime.Now:yyyy-MM-dd HH:mm:ss} {mensagem}{Environment.NewLine}");
            }
            catch
            {
            }
        }
    }
}
