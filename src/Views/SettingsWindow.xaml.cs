/*
 * First-run and connection setup window. Both buttons build a DatabaseSettings from the form. The
 * test button only checks whether the server can be reached. The save button creates the schema if
 * needed, stores the settings, and then opens either RegisterWindow in first-admin mode or
 * LoginWindow, depending on whether any user exists. The window closes only when that whole
 * sequence succeeds.
 */
using FilmBibliothek.Models;
using FilmBibliothek.Services;
using Microsoft.EntityFrameworkCore;
using System;
using System.Linq;
using System.Windows;

namespace FilmBibliothek.Views
{
    public partial class SettingsWindow : Window
    {
        public SettingsWindow()
        {
            InitializeComponent();
        }

        private void BtnTest_Click(object sender, RoutedEventArgs e)
        {
            // Built only from the current form values; a test stores nothing.
            var settings = new DatabaseSettings
            {
                Server = txtServer.Text,
                Database = txtDatabase.Text,
                Username = txtUsername.Text,
                Password = txtPassword.Password
            };

            string connStr = settings.GetConnectionString();

            try
            {
                using (var context = new FilmDbContext(connStr))
                {
                    // Failures that throw instead of returning false land in the catch below.
                    if (context.Database.CanConnect())
                    {
                        MessageBox.Show("Die Verbindung zur MySQL-Datenbank war erfolgreich!", "Verbindungstest", MessageBoxButton.OK, MessageBoxImage.Information);
                    }
                    else
                    {
                        MessageBox.Show("Verbindung fehlgeschlagen. Bitte überprüfe den Servernamen und die Zugangsdaten.", "Verbindungstest", MessageBoxButton.OK, MessageBoxImage.Warning);
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Netzwerk- oder Serverfehler:\n" + ex.Message, "Fehler beim Verbinden", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        // Aktion: "Einstellungen speichern & Weiter"
        private void BtnSave_Click(object sender, RoutedEventArgs e)
        {
            // Erstelle das Konfigurations-Objekt aus Texteingaben
            var settings = new DatabaseSettings
            {
                Server = txtServer.Text,
                Database = txtDatabase.Text,
                Username = txtUsername.Text,
                Password = txtPassword.Password
            };

            // Datenbank verbinden, um Fenster-Sequenzierung zu steuern
            try
            {
                using (var context = new FilmDbContext(settings.GetConnectionString()))
                {
                    // Legt Datenbank und Tabellen beim ersten Start an
                    context.Database.EnsureCreated();

                    // EnsureCreated above creates the database and tables only when they are
                    // missing and does not update an existing schema. This user check then decides
                    // which window follows.
                    bool usersExist = context.Users.Any();

                    // Speichere die Verbindung permanent in der AppData settings.json, erst wenn sie
                    // funktioniert; ein Fehler davor lässt das Fenster zur Korrektur offen.
                    SettingsManager.SaveSettings(settings);

                    // No users means a first start, so the next account registered becomes the
                    // administrator.
                    if (!usersExist)
                    {
                        // Gar keine Benutzer vorhanden -> Erststart-Modus
                        MessageBox.Show("Es existiert noch kein Benutzer in der Datenbank.\nBitte lege nun den ersten Benutzer (Administrator) an.",
                                        "Erster Start",
                                        MessageBoxButton.OK,
                                        MessageBoxImage.Information);

                        // Öffne Registrierungsfenster im Admin-Setup-Modus
                        RegisterWindow registerWindow = new RegisterWindow(isFirstAdmin: true);
                        // Shown non-modally; this window then closes, leaving the registration
                        // window to handle the next step.
                        registerWindow.Show();
                    }
                    else
                    {
                        // Es gibt bereits User -> Normaler Login
                        LoginWindow loginWindow = new LoginWindow();
                        loginWindow.Show();
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Netzwerk- oder Serverfehler:\n" + ex.Message, "Fehler beim Verbinden", MessageBoxButton.OK, MessageBoxImage.Error);
                // Returning here skips Close so the user can correct the fields. A failing
                // settings save also ends up here.
                return;
            }

            // Closes only after the follow-up window has been shown.
            this.Close(); // Schließe Einstellungsfenster
        }
    }
}
