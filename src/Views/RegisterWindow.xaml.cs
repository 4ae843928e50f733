/*
 * Account creation window that validates the input, hashes the password with BCrypt and stores the
 * new User through a context built from the saved settings. In first-admin mode, opened by
 * SettingsWindow when the database has no users, the account is created as an administrator and
 * the login window follows. Otherwise the window simply closes after saving.
 */
using FilmBibliothek.Models;
using FilmBibliothek.Services;
using Microsoft.Win32;
using System;
using System.Windows;

namespace FilmBibliothek.Views
{
    public partial class RegisterWindow : Window
    {
        /// <summary>
        /// Set once in the constructor; it drives both the window title and the new user's IsAdmin
        /// flag.
        /// </summary>
        private bool _isFirstAdmin;

        public RegisterWindow(bool isFirstAdmin = false)
        {
            InitializeComponent();
            _isFirstAdmin = isFirstAdmin;

            if (_isFirstAdmin)
            {
                this.Title = "Erster Start - Administrator anlegen";
            }
        }

        private void btnRegister_Click(object sender, RoutedEventArgs e)
        {
            // Only username and password are required; first name, last name, gender and email may
            // be empty.
            if (string.IsNullOrWhiteSpace(txtUsername.Text) ||
                string.IsNullOrWhiteSpace(txtPassword.Password))
            {
                MessageBox.Show("Bitte fülle mindestens den Benutzernamen und das Passwort aus.",
                                "Fehlende Eingaben", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // Sicheren BCrypt-Hash erstellen
            string passwordHash = BCrypt.Net.BCrypt.HashPassword(txtPassword.Password);

            // Only the hash goes onto the entity; the plain password is not stored.
            User newUser = new User
            {
                Username = txtUsername.Text,
                PasswordHash = passwordHash,
                Geschlecht = cmbGeschlecht.Text,
                Vorname = txtVorname.Text,
                Nachname = txtNachname.Text,
                Email = txtEmail.Text,
                IsAdmin = _isFirstAdmin
            };

            // Datenbank-Operation absichern
            try
            {
                // The settings are loaded on each click. Without a settings file, the user is not
                // saved.
                var settings = SettingsManager.LoadSettings();
                if (settings == null)
                {
                    MessageBox.Show("Kritischer Fehler: Die Datenbankeinstellungen konnten nicht geladen werden.", "Fehler", MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }

                using (var context = new FilmDbContext(settings.GetConnectionString()))
                {
                    context.Users.Add(newUser);
                    context.SaveChanges();
                }

                MessageBox.Show("Benutzerkonto wurde erfolgreich angelegt!",
                                "Erfolg", MessageBoxButton.OK, MessageBoxImage.Information);

                // Beim ersten Start folgt die Anmeldung, bevor dieses Fenster schließt
                if (_isFirstAdmin)
                {
                    new LoginWindow().Show();
                }

                // Reached only after a successful save. On any exception the window stays open
                // with the entered data.
                this.Close();
            }
            catch (Exception ex)
            {
                MessageBox.Show("Fehler beim Speichern in der Datenbank:\n" + ex.Message,
                                "Datenbankfehler", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
    }
}
