/*
 * At startup, opens the settings window when no stored database settings can be loaded, and
 * otherwise the login window; only one of them opens.
 */
using System.Windows;
using FilmBibliothek.Services;
using FilmBibliothek.Views;

namespace FilmBibliothek;

public partial class App : Application
{
    protected override void OnStartup(StartupEventArgs e)
    {
        base.OnStartup(e);

        // Ohne gespeicherte Datenbank-Einstellungen zuerst die Einstellungen anzeigen
        if (SettingsManager.LoadSettings() == null)
        {
            new SettingsWindow().Show();
            return;
        }

        new LoginWindow().Show();
    }
}
