/*
 * Checks a username and password against the Users table and, on success, fills AppDataCache and
 * opens MainWindow. The database lookup, BCrypt check and cache initialisation run on a
 * thread-pool task while a loading panel replaces the form, so the window stays responsive. After
 * the await, control returns to the UI thread, which either opens the main window or restores the
 * form.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using BCrypt.Net; 
using FilmBibliothek.Services;

namespace FilmBibliothek.Views
{
    public partial class LoginWindow : Window
    {
        public LoginWindow()
        {
            InitializeComponent();
            txtUsername.Focus();
        }

        /// <summary>
        /// async void suits an event handler; the try block below catches failures from the awaited
        /// task.
        /// </summary>
        private async void btnLogin_Click(object sender, RoutedEventArgs e)
        {
            string username = txtUsername.Text;
            string password = txtPassword.Password;

            if (string.IsNullOrWhiteSpace(username) || string.IsNullOrWhiteSpace(password))
            {
                MessageBox.Show("Bitte fülle alle Felder aus.", "Fehler", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // Formular ausblenden, Ladeanimation einblenden
            pnlLogin.Visibility = Visibility.Collapsed;
            // The form is hidden before the slow work starts and restored on every failure path.
            pnlLoading.Visibility = Visibility.Visible;

            var settings = SettingsManager.LoadSettings();

            try 
            {
                bool loginSuccess = false;

                // The context is created and disposed inside the task, so it is used only on that
                // thread.
                await Task.Run(() =>
                {
                    using (var context = new FilmDbContext(settings.GetConnectionString()))
                    {
                        var user = context.Users.FirstOrDefault(u => u.Username == username);
                        // An unknown username and a wrong password both leave loginSuccess false
                        // and get the same message.
                        if (user != null && BCrypt.Net.BCrypt.Verify(password, user.PasswordHash))
                        {
                            AppDataCache.CurrentUser = user;
                            AppDataCache.InitializeCache(context);
                            // Captured local written inside the task and read after the await.
                            loginSuccess = true;
                        }
                    }
                });

                if (loginSuccess)
                {
                    var mainWindow = new MainWindow();
                    mainWindow.Show();
                    // The main window is shown before this one closes.
                    this.Close();
                }
                else
                {
                    MessageBox.Show("Benutzername oder Passwort falsch.", "Anmeldefehler", MessageBoxButton.OK, MessageBoxImage.Error);
                    
                    // Ladephase zurücksetzen für erneuten Login-Versuch
                    pnlLoading.Visibility = Visibility.Collapsed;
                    pnlLogin.Visibility = Visibility.Visible;
                    // Only the password is cleared; the username stays for the next attempt.
                    txtPassword.Password = "";
                    txtPassword.Focus();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Fehler bei der Anmeldung:\n" + ex.Message, "Fehler", MessageBoxButton.OK, MessageBoxImage.Error);
                // Unlike a failed check, an exception keeps the typed password in the box.
                pnlLoading.Visibility = Visibility.Collapsed;
                pnlLogin.Visibility = Visibility.Visible;
            }
        }
    }
}
