/*
 * Lets an administrator add, rename and delete media types and platforms through one shared name
 * field and two lists. Each button builds a lambda that SaveChange runs in a new context built
 * from the saved settings. After a successful save, the field is cleared and both lists are
 * reloaded, so the list items always come from a context that is already closed. The selection
 * handlers keep at most one list selected, and that selection decides what rename and delete act
 * on. If no settings are saved, nothing loads or saves.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using FilmBibliothek.Models;
using FilmBibliothek.Services;

namespace FilmBibliothek.Views
{
    /// <summary>
    /// Media types and platforms are shared by all users; the main window reloads its cache after
    /// this dialog closes.
    /// </summary>
    public partial class AdminMediaWindow : Window
    {
        public AdminMediaWindow()
        {
            InitializeComponent();
            LoadMedia();
        }

        /// <summary>
        /// Reads both tables, sorted by name, into new lists and then disposes the context, so
        /// later edits find the row again by Id rather than changing these items.
        /// </summary>
        private void LoadMedia()
        {
            var settings = SettingsManager.LoadSettings();
            if (settings == null) return;

            using (var context = new FilmDbContext(settings.GetConnectionString()))
            {
                lstMediaTypes.ItemsSource = context.MediaTypes.OrderBy(m => m.Name).ToList();
                lstPlatforms.ItemsSource = context.Platforms.OrderBy(p => p.Name).ToList();
            }
        }

        // Nur ein Eintrag aus beiden Listen ist ausgewählt; sein Name kommt ins Namensfeld
        private void lstMediaTypes_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (lstMediaTypes.SelectedItem is MediaType mediaType)
            {
                // Clearing the other list raises its SelectionChanged with no selected item, which
                // that handler's type test ignores, so the name field keeps this entry's name.
                lstPlatforms.SelectedItem = null;
                txtName.Text = mediaType.Name;
            }
        }

        private void lstPlatforms_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (lstPlatforms.SelectedItem is Platform platform)
            {
                lstMediaTypes.SelectedItem = null;
                txtName.Text = platform.Name;
            }
        }

        private void btnAddMediaType_Click(object sender, RoutedEventArgs e)
        {
            string name = txtName.Text.Trim();
            if (string.IsNullOrEmpty(name)) return;

            // Whitespace-only input is ignored, and no duplicate check is made here; any database
            // error on save is shown by SaveChange.
            SaveChange(context => context.MediaTypes.Add(new MediaType { Name = name }));
        }

        private void btnAddPlatform_Click(object sender, RoutedEventArgs e)
        {
            string name = txtName.Text.Trim();
            if (string.IsNullOrEmpty(name)) return;

            SaveChange(context => context.Platforms.Add(new Platform { Name = name }));
        }

        private void btnRename_Click(object sender, RoutedEventArgs e)
        {
            string name = txtName.Text.Trim();
            if (string.IsNullOrEmpty(name)) return;

            // A media type selection is checked first; with nothing selected in either list, the
            // click does nothing. The row is fetched again by Id in the new context, and its
            // rename is saved there.
            if (lstMediaTypes.SelectedItem is MediaType mediaType)
                SaveChange(context => context.MediaTypes.First(m => m.Id == mediaType.Id).Name = name);
            else if (lstPlatforms.SelectedItem is Platform platform)
                SaveChange(context => context.Platforms.First(p => p.Id == platform.Id).Name = name);
        }

        private void btnDelete_Click(object sender, RoutedEventArgs e)
        {
            // Used only for the confirmation text; null means neither list has a selection.
            string? name = (lstMediaTypes.SelectedItem as MediaType)?.Name ?? (lstPlatforms.SelectedItem as Platform)?.Name;
            if (name == null) return;

            if (MessageBox.Show($"Möchtest du '{name}' wirklich löschen?", "Eintrag löschen", MessageBoxButton.YesNo, MessageBoxImage.Warning) != MessageBoxResult.Yes) return;

            // The database refuses to delete an entry that library items still use; that error
            // is shown by SaveChange.
            if (lstMediaTypes.SelectedItem is MediaType mediaType)
                SaveChange(context => context.MediaTypes.Remove(context.MediaTypes.First(m => m.Id == mediaType.Id)));
            else if (lstPlatforms.SelectedItem is Platform platform)
                SaveChange(context => context.Platforms.Remove(context.Platforms.First(p => p.Id == platform.Id)));
        }

        /// <summary>
        /// Applies one change in a fresh context, saves it and reloads both lists.
        /// </summary>
        private void SaveChange(Action<FilmDbContext> change)
        {
            var settings = SettingsManager.LoadSettings();
            if (settings == null) return;

            try
            {
                // The change and the save share one short-lived context. If either throws,
                // including First finding no row with that Id, the field keeps its text and the
                // lists are not reloaded.
                using (var context = new FilmDbContext(settings.GetConnectionString()))
                {
                    change(context);
                    context.SaveChanges();
                }
                txtName.Text = "";
                LoadMedia();
            }
            catch (Exception ex)
            {
                // Only the exception's own message is shown; the dialog stays open so the entry
                // can be corrected.
                MessageBox.Show("Fehler beim Speichern:\n" + ex.Message, "Datenbankfehler", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
    }
}
