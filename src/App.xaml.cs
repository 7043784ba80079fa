/*
 * Sets the interface language from the command-line arguments, runs the standard startup, then
 * logs that startup completed.
 */
using System.Windows;

namespace JALNEVEX;

public partial class App : Application
{
    protected override void OnStartup(StartupEventArgs e)
    {
        LanguageManager.Initialize(e.Args);
        base.OnStartup(e);
        SmartLifeDiagnosticLog.Write("Application started; diagnostic logging initialized.");
    }
}
