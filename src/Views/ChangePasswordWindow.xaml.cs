/*
 * Lets the signed-in user change their own password. It requires all three fields, requires the
 * two new entries to match, then loads the user fresh from the database and checks the old
 * password against the stored BCrypt hash. Only after SaveChanges succeeds is the new hash copied
 * into AppDataCache.CurrentUser.
 */
using System;
using System.Linq;
using System.Windows;
using BCrypt.Net;
using FilmBibliothek.Services;

namespace FilmBibliothek.Views
{
    public partial class ChangePasswordWindow : Window
    {
        public ChangePasswordWindow()
        {
            InitializeComponent();
            txtOldPassword.Focus();
        }

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            string oldPassword = txtOldPassword.Password;
            string newPassword = txtNewPassword.Password;
            string repeatPassword = txtRepeatPassword.Password;

            // Validierungen
            if (string.IsNullOrWhiteSpace(oldPassword) || string.IsNullOrWhiteSpace(newPassword) || string.IsNullOrWhiteSpace(repeatPassword))
            {
                MessageBox.Show("Bitte fülle alle Felder aus.", "Fehlende Eingaben", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // Exact comparison, so entries differing only in case or spacing are rejected.
            if (newPassword != repeatPassword)
            {
                MessageBox.Show("Die neuen Passwörter stimmen nicht überein.", "Fehler", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // Datenbankverbindung prüfen
            var settings = SettingsManager.LoadSettings();
            // Without settings the window stays open with no message.
            if (settings == null) return;

            try
            {
                using (var context = new FilmDbContext(settings.GetConnectionString()))
                {
                    // Aktuellen Benutzer aus der DB ziehen
                    var user = context.Users.FirstOrDefault(u => u.Id == AppDataCache.CurrentUser.Id);

                    // Prüfe, ob das eingetippte ALTE Passwort stimmt
                    if (user == null || !BCrypt.Net.BCrypt.Verify(oldPassword, user.PasswordHash))
                    {
                        // A missing user and a wrong old password produce the same message.
                        MessageBox.Show("Das alte Passwort ist nicht korrekt.", "Fehler", MessageBoxButton.OK, MessageBoxImage.Error);
                        return;
                    }

                    // Neues Passwort in der Datenbank setzen
                    user.PasswordHash = BCrypt.Net.BCrypt.HashPassword(newPassword);
                    // Any failure here is caught below, so the cache below keeps the old hash.
                    context.SaveChanges();

                    // Auch im globalen Cache aktualisieren (falls nötig)
                    AppDataCache.CurrentUser.PasswordHash = user.PasswordHash;

                    MessageBox.Show("Dein Passwort wurde erfolgreich geändert!", "Erfolg", MessageBoxButton.OK, MessageBoxImage.Information);
                    // The window closes only on success; every error path leaves it open for
                    // another try.
                    this.Close();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Fehler beim Speichern:\n" + ex.Message, "Datenbankfehler", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
