/*
 * Lists all users from the database sorted by username, shows the selected user in an editable
 * detail panel, and saves, deletes or adds users. Each handler opens its own short-lived
 * FilmDbContext from the settings returned by SettingsManager, so no context lives across clicks.
 * _selectedUserId carries the selection from the selection handler to the save and delete
 * handlers, and every successful change ends with LoadUsers re-querying the list. The user in
 * AppDataCache.CurrentUser can neither change their own admin flag nor delete themselves, and
 * their cached record is replaced when they save their own entry.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using FilmBibliothek.Models;
using FilmBibliothek.Services;

namespace FilmBibliothek.Views
{
    public partial class AdminUsersWindow : Window
    {
        /// <summary>
        /// Id of the user in the detail panel; 0 means nothing selected, and both save and delete
        /// return early on it.
        /// </summary>
        private int _selectedUserId = 0;

        public AdminUsersWindow()
        {
            InitializeComponent();
            // Fills the list at construction, so it is populated before the window first appears.
            LoadUsers();
        }

        private void LoadUsers()
        {
            var settings = SettingsManager.LoadSettings();
            // Without settings the list stays unfilled and no message is shown.
            if (settings == null) return;

            using (var context = new FilmDbContext(settings.GetConnectionString()))
            {
                // ToList runs the query while the context is still open, so the bound list does
                // not depend on the context after the using block ends.
                lstUsers.ItemsSource = context.Users.OrderBy(u => u.Username).ToList();
            }
        }

        private void lstUsers_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The type pattern also rejects a null SelectedItem, which sends control to the else
            // branch and hides the panel.
            if (lstUsers.SelectedItem is User selectedUser)
            {
                _selectedUserId = selectedUser.Id;
                
                txtUsername.Text = selectedUser.Username;
                txtVorname.Text = selectedUser.Vorname;
                txtNachname.Text = selectedUser.Nachname;
                txtEmail.Text = selectedUser.Email;
                chkIsAdmin.IsChecked = selectedUser.IsAdmin;
                // Clearing the box keeps a password typed for the previous user from being applied
                // to this one on save.
                txtAdminNewPassword.Password = ""; // Passwort-Feld immer leeren

                // Correctly iterate over the ComboBoxItems in XAML
                cmbGeschlecht.SelectedItem = null;
                // The typed foreach casts every entry to ComboBoxItem, so the combo box items must
                // be declared as ComboBoxItem or the cast throws.
                foreach (ComboBoxItem item in cmbGeschlecht.Items)
                {
                    // Matching is by displayed text, so a stored Geschlecht that differs from the
                    // XAML item content leaves the selection cleared.
                    if (item.Content.ToString() == selectedUser.Geschlecht)
                    {
                        cmbGeschlecht.SelectedItem = item;
                        break;
                    }
                }

                // Schutzmaßnahme: Den eigenen Admin-Status und Löschbutton sperren
                bool isSelf = (selectedUser.Id == AppDataCache.CurrentUser.Id);
                // Disabling both controls for the signed-in user works together with the self
                // check in btnDeleteUser_Click.
                chkIsAdmin.IsEnabled = !isSelf;
                btnDeleteUser.IsEnabled = !isSelf;

                pnlDetails.Visibility = Visibility.Visible;
            }
            else
            {
                pnlDetails.Visibility = Visibility.Collapsed;
            }
        }

        private void btnSaveUser_Click(object sender, RoutedEventArgs e)
        {
            if (_selectedUserId == 0) return;

            var settings = SettingsManager.LoadSettings();
            if (settings == null) return;

            try
            {
                using (var context = new FilmDbContext(settings.GetConnectionString()))
                {
                    // The record is fetched again by id in this context, because the list entries
                    // were loaded by an already disposed context.
                    var userToUpdate = context.Users.FirstOrDefault(u => u.Id == _selectedUserId);
                    if (userToUpdate != null)
                    {
                        userToUpdate.Username = txtUsername.Text;
                        userToUpdate.Vorname = txtVorname.Text;
                        userToUpdate.Nachname = txtNachname.Text;
                        userToUpdate.Email = txtEmail.Text;
                        // An indeterminate (null) checkbox is stored as not admin.
                        userToUpdate.IsAdmin = chkIsAdmin.IsChecked ?? false;
                        
                        // Geschlecht über ToString() des ausgewählten ComboBoxItems holen
                        userToUpdate.Geschlecht = (cmbGeschlecht.SelectedItem as ComboBoxItem)?.Content.ToString();

                        // Nur wenn ein neues Passwort eingetippt wurde, setzen wir dieses
                        if (!string.IsNullOrWhiteSpace(txtAdminNewPassword.Password))
                        {
                            // A blank or whitespace-only entry keeps the existing hash; otherwise
                            // BCrypt produces a new salted hash.
                            userToUpdate.PasswordHash = BCrypt.Net.BCrypt.HashPassword(txtAdminNewPassword.Password);
                        }

                        context.SaveChanges();

                        // Falls es der eigene Account ist, den globalen Cache-Status sofort anpassen!
                        if (userToUpdate.Id == AppDataCache.CurrentUser.Id)
                        {
                            // Points the cache at the saved entity so changed name or admin rights
                            // apply to the running session at once.
                            AppDataCache.CurrentUser = userToUpdate;
                        }

                        MessageBox.Show("Benutzerdaten wurden erfolgreich aktualisiert.", "Gespeichert", MessageBoxButton.OK, MessageBoxImage.Information);
                        // Re-queries the list so it shows the saved values.
                        LoadUsers();
                        txtAdminNewPassword.Password = ""; // Passwort-Eingabe leeren
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure during lookup or SaveChanges lands here and is only reported.
                MessageBox.Show("Fehler beim Speichern:\n" + ex.Message, "Datenbankfehler", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void btnDeleteUser_Click(object sender, RoutedEventArgs e)
        {
            // No selected user, nothing to delete.
            if (_selectedUserId == 0) return;

            // *** SICHERHEITS-CHECK: Sich selbst löschen ist verboten! ***
            if (_selectedUserId == AppDataCache.CurrentUser.Id) return;

            // Only a Yes answer continues; any other choice leaves the user untouched.
            if (MessageBox.Show($"Möchtest du den Benutzer '{txtUsername.Text}' und seine gesamte persönliche Bibliothek wirklich endgültig löschen?", "Benutzer löschen", MessageBoxButton.YesNo, MessageBoxImage.Error) == MessageBoxResult.Yes)
            {
                var settings = SettingsManager.LoadSettings();
                if (settings == null) return;

                try
                {
                    using (var context = new FilmDbContext(settings.GetConnectionString()))
                    {
                        var userToDelete = context.Users.FirstOrDefault(u => u.Id == _selectedUserId);
                        if (userToDelete != null)
                        {
                            // Removal is staged and only written by the following SaveChanges.
                            context.Users.Remove(userToDelete);
                            context.SaveChanges();
                            MessageBox.Show("Benutzer wurde gelöscht.", "Erfolg", MessageBoxButton.OK, MessageBoxImage.Information);
                            LoadUsers();
                        }
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Fehler beim Löschen:\n" + ex.Message, "Datenbankfehler", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }


            /// <summary>
            /// RegisterWindow is opened as a modal child with this window as owner.
            /// </summary>
            private void btnAddUser_Click(object sender, RoutedEventArgs e)
    {
        // Wir öffnen das RegisterWindow als Dialog
        var registerWin = new RegisterWindow(false) 
        { 
            Owner = this 
        };
        
        // ShowDialog blocks until the dialog closes.
        registerWin.ShowDialog();
        // Runs whatever the dialog result was, so a newly registered user appears in the list.
        LoadUsers(); // Aktualisiert die Benutzerliste links
    }

    }
}
