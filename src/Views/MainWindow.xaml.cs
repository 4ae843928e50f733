/*
 * Main library window that shows the current user's items from AppDataCache in a list view and a
 * grid view, filtered by a sidebar entry for medium, platform or wishlist, by category and by
 * search text. The sidebar labels are built from the cached media types and platforms as an icon,
 * a space and the name, and ApplyFilters splits them back apart at that space. A detail overlay
 * shows one item and lets the user change its category, medium, platform and notes. Each change,
 * and each category or item add or delete, is written to the database through a fresh
 * FilmDbContext before the cache is updated and the lists are refreshed. Guard flags keep the
 * overlay's combo box events from saving while ShowMovieOverlay fills the boxes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using FilmBibliothek.Models;
using FilmBibliothek.Services;

namespace FilmBibliothek.Views
{
    public partial class MainWindow : System.Windows.Window
    {
        /// <summary>
        /// Id of the item open in the detail overlay. Every overlay change handler returns while it
        /// is 0, so nothing is saved before an overlay has been opened.
        /// </summary>
        private int _currentOverlayMovieItemId = 0;
        /// <summary>
        /// Set while ShowMovieOverlay fills the category combo box, so
        /// cmbOverlayCategory_SelectionChanged does not save the item's own category back or show a
        /// toast.
        /// </summary>
        private bool _isUpdatingOverlayCategory = false;
        /// <summary>
        /// Guards both the medium and the platform combo box. Filling them in
        /// ShowMovieOverlay would otherwise trigger database updates and toasts.
        /// </summary>
        private bool _isUpdatingOverlayMedium = false;

        /// <summary>
        /// Setup that reads AppDataCache waits for the Loaded event rather than running here in the
        /// constructor.
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();
            Loaded += MainWindow_Loaded;
        }

        private void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            var user = AppDataCache.CurrentUser;
            

            // The admin menu entries are hidden only for a known non-admin user. With no current
            // user they stay as declared in the markup.
            if (user != null && !user.IsAdmin)
            {
                sepAdmin.Visibility = Visibility.Collapsed;
                menuAdminUsers.Visibility = Visibility.Collapsed;
                menuAdminMedia.Visibility = Visibility.Collapsed;
            }

            // Builds the sidebar and the category list and applies the initial, empty filter.
            RefreshMovieLists();
        }

        /// <summary>
        /// Rebuilds the sidebar labels from the cached media types and platforms, then the category
        /// list, then the shown items. It runs again after adding or deleting items and after the
        /// admin media dialog.
        /// </summary>
        private void RefreshMovieLists()
        {
            // The wishlist entry is always first. Every later label is icon, one space, name,
            // which is the shape ApplyFilters parses.
            var sidebarMedia = new List<string> { "✨ Wunschliste" };
            
            if (AppDataCache.MediaTypes != null)
            {
                foreach (var m in AppDataCache.MediaTypes)
                {
                    string icon = "🎬";
                    // The first matching rule wins, so "Blu-ray" gets 💿 and a name matching none
                    // of the rules keeps 🎬.
                    if (m.Name.Contains("DVD", StringComparison.OrdinalIgnoreCase) || m.Name.Contains("Blu", StringComparison.OrdinalIgnoreCase)) icon = "💿";
                    else if (m.Name.Contains("Festplatte", StringComparison.OrdinalIgnoreCase)) icon = "💾";
                    else if (m.Name.Contains("Stream", StringComparison.OrdinalIgnoreCase)) icon = "📡";
                    sidebarMedia.Add($"{icon} {m.Name}");
                }
            }

            if (AppDataCache.Platforms != null)
            {
                foreach (var p in AppDataCache.Platforms)
                {
                    string icon = "☁️";
                    // Platform names are matched case-sensitively here. For example, "Amazon
                    // Prime" becomes "🛒 Amazon Prime", while an unmatched name keeps ☁️.
                    if (p.Name.Contains("Google") || p.Name.Contains("YouTube")) icon = "▶️"; 
                    else if (p.Name.Contains("Amazon")) icon = "🛒"; 
                    else if (p.Name.Contains("Andere")) icon = "🌐"; 
                    sidebarMedia.Add($"{icon} {p.Name}");
                }
            }

            // The handler is detached while the source is replaced, because a new ItemsSource can
            // clear the selection and fire SelectionChanged. ApplyFilters then runs once at the
            // end instead.
            lstMedia.SelectionChanged -= lstMedia_SelectionChanged;
            lstMedia.ItemsSource = sidebarMedia;
            lstMedia.SelectionChanged += lstMedia_SelectionChanged;
            
            UpdateCategoryList();
            ApplyFilters();
        }


        /// <summary>
        /// Merges the categories used by any item with the categories the user has stored, drops
        /// duplicates and sorts them. A category stays listed as long as some item carries it, even
        /// if it has no stored row.
        /// </summary>
        private void UpdateCategoryList()
        {
            var categories = new List<string>(
                AppDataCache.UserMovieItems.Select(m => m.CustomCategory).Where(c => !string.IsNullOrWhiteSpace(c))
            );
            
            categories.AddRange(AppDataCache.UserCategories.Select(c => c.Name));
            categories = categories.Distinct().OrderBy(c => c).ToList();

            lstCategories.SelectionChanged -= lstCategories_SelectionChanged;
            // Clearing the source first makes the list rebind even if the same kind of list is
            // assigned again. The handler is detached for the same reason as in RefreshMovieLists.
            lstCategories.ItemsSource = null;
            lstCategories.ItemsSource = categories;
            lstCategories.SelectionChanged += lstCategories_SelectionChanged;
        }

        /// <summary>
        /// Narrows the cached items step by step: category, then sidebar entry, then search text.
        /// It sorts by title and hands the same list to both views, so switching views shows
        /// identical content.
        /// </summary>
        private void ApplyFilters()
        {
            if (AppDataCache.UserMovieItems == null) return;
            var filteredItems = AppDataCache.UserMovieItems.AsEnumerable();

            // The category match is exact. With no selection, all categories pass.
            if (lstCategories.SelectedItem is string cat)
                filteredItems = filteredItems.Where(m => m.CustomCategory == cat);

            var selectedMedia = lstMedia.SelectedItem as string;
            if (selectedMedia != null)
            {
                // The branches are checked in order: wishlist, then media labels with the stream
                // icon compared as a whole label, then platform icons, and finally any other
                // medium.
                if (selectedMedia.Contains("✨ Wunschliste"))
                    filteredItems = filteredItems.Where(m => m.IsWishlist == true);
                else if (selectedMedia.Contains("📡 Stream"))
                    filteredItems = filteredItems.Where(m => m.MediaType != null && "📡 " + m.MediaType.Name == selectedMedia);
                else if (selectedMedia.Contains("☁️") || selectedMedia.Contains("▶️") || selectedMedia.Contains("🛒") || selectedMedia.Contains("🌐"))
                {
                    // Takes everything after the first space. For example, "🛒 Amazon Prime" gives
                    // "Amazon Prime", so names that contain spaces stay whole.
                    string providerName = selectedMedia.Substring(selectedMedia.IndexOf(" ") + 1).Trim();
                    filteredItems = filteredItems.Where(m => m.Platform != null && m.Platform.Name == providerName);
                }
                else
                {
                    // The same split as for platforms. For example, "💿 Blu-ray" gives "Blu-ray",
                    // which is compared with the item's media type name.
                    string mediumName = selectedMedia.Substring(selectedMedia.IndexOf(" ") + 1).Trim();
                    filteredItems = filteredItems.Where(m => m.MediaType != null && m.MediaType.Name == mediumName);
                }
            }

            // Suche filtert ab 3 Zeichen die Liste nach Titel, Originaltitel, Besetzung und Regie
            string search = txtSearch.Text.Trim();
            // Searches shorter than three characters are ignored here, so one or two typed letters
            // leave the list unfiltered by text.
            if (search.Length >= 3)
            {
                filteredItems = filteredItems.Where(m =>
                    (m.Movie?.Title != null && m.Movie.Title.Contains(search, StringComparison.OrdinalIgnoreCase)) ||
                    (m.Movie?.OriginalTitle != null && m.Movie.OriginalTitle.Contains(search, StringComparison.OrdinalIgnoreCase)) ||
                    (m.Movie?.Cast != null && m.Movie.Cast.Contains(search, StringComparison.OrdinalIgnoreCase)) ||
                    (m.Movie?.Director != null && m.Movie.Director.Contains(search, StringComparison.OrdinalIgnoreCase))
                );
            }

            // Items without a movie or title sort as an empty string, so they come first.
            var finalFilteredList = filteredItems.OrderBy(m => m.Movie?.Title ?? "").ToList();

            viewList.ItemsSource = finalFilteredList;
            viewGrid.ItemsSource = finalFilteredList;
        }


        /// <summary>
        /// Shows the toast panel with the message and hides it 4000 ms later. Callers do not await
        /// it, because it is async void.
        /// </summary>
        private async void ShowToast(string message)
        {
            lblToastMessage.Text = message;
            pnlToast.Visibility = Visibility.Visible;
            await System.Threading.Tasks.Task.Delay(4000);
            pnlToast.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Debounces typing. Each keystroke captures the trimmed text and waits 250 ms, and only
        /// the handler whose captured text still matches the box goes on.
        /// </summary>
        private async void txtSearch_TextChanged(object sender, TextChangedEventArgs e)
        {
            string searchTerm = txtSearch.Text.Trim();
            await System.Threading.Tasks.Task.Delay(250);
            // For example, if "Mat" and then "Matr" are typed within 250 ms, the "Mat" handler
            // sees "Matr" and returns, and only the "Matr" handler can refresh.
            if (searchTerm != txtSearch.Text.Trim()) return;

            // Gibt das Ergebnis der Suche sofort an die Listen weiter (ab 3 Zeichen oder leer)
            if (searchTerm.Length >= 3 || searchTerm.Length == 0)
            {
                // With one or two characters the list keeps its previous state. An empty box
                // refreshes, so clearing the search shows everything again.
                ApplyFilters();
            }
        }
        /// <summary>
        /// Resets all three filters. The selection and text changes fire their own handlers, and
        /// the final call makes sure the list reflects all resets at once.
        /// </summary>
        private void btnAllMovies_Click(object sender, RoutedEventArgs e)
        {
            lstMedia.SelectedItem = null;
            lstCategories.SelectedItem = null;
            txtSearch.Text = "";
            ApplyFilters();
        }
        private void lstMedia_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ApplyFilters();
        }

        private void lstCategories_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ApplyFilters();
        }

        private void btnAddCategory_Click(object sender, RoutedEventArgs e)
        {
            // Blank input does nothing. A name that already exists, compared case-sensitively
            // against the cache, is not stored again but the box is still cleared.
            string newCat = txtNewCategory.Text.Trim();
            if (!string.IsNullOrEmpty(newCat))
            {
                bool exists = AppDataCache.UserCategories.Any(c => c.Name == newCat);
                if (!exists)
                {
                    var settings = SettingsManager.LoadSettings();
                    if (settings != null)
                    {
                        try
                        {
                            // The row is saved first and added to the cache only after SaveChanges
                            // succeeds. On an error the method returns before the list is rebuilt
                            // or the box is cleared.
                            using var context = new FilmDbContext(settings.GetConnectionString());
                            var dbCategory = new UserCategory { Name = newCat, UserId = AppDataCache.CurrentUser!.Id };
                            context.UserCategories.Add(dbCategory);
                            context.SaveChanges();
                            AppDataCache.UserCategories.Add(dbCategory);
                        }
                        catch (Exception ex) { MessageBox.Show("Fehler beim Speichern:\n" + ex.Message); return; }
                    }
                    // When no settings load, nothing is stored and only the list is rebuilt from
                    // the current cache.
                    UpdateCategoryList();
                }
                txtNewCategory.Text = "";
            }
        }
        private void btnDeleteCategory_Click(object sender, RoutedEventArgs e)
        {
            // Works only on the category selected in the sidebar list.
            if (lstCategories.SelectedItem is string selectedCat)
            {
                var res = MessageBox.Show($"Möchtest du die Kategorie '{selectedCat}' wirklich löschen?\nAlle Filme, die dieser Kategorie zugeordnet waren, werden auf 'Allgemein' zurückgesetzt.", "Kategorie löschen", MessageBoxButton.YesNo, MessageBoxImage.Warning);
                if (res == MessageBoxResult.Yes)
                {
                    var settings = SettingsManager.LoadSettings();
                    if (settings == null) return;
                    
                    try
                    {
                        using (var context = new FilmDbContext(settings.GetConnectionString()))
                        {
                            // Removes the user's stored category row, if one exists, and moves the
                            // user's items in that category to "Allgemein". Both changes go out in
                            // a single SaveChanges.
                            var dbCat = context.UserCategories.FirstOrDefault(c => c.UserId == AppDataCache.CurrentUser!.Id && c.Name == selectedCat);
                            if (dbCat != null) context.UserCategories.Remove(dbCat);

                            var itemsInCat = context.MovieItems.Where(m => m.UserId == AppDataCache.CurrentUser!.Id && m.CustomCategory == selectedCat).ToList();
                            foreach (var item in itemsInCat) item.CustomCategory = "Allgemein";
                            
                            context.SaveChanges();
                        }
                        
                        // The cache is changed only after the database save succeeded, mirroring
                        // the same reassignment and removal. "Allgemein" then shows up in the
                        // category list because items now carry it.
                        var itemsInMemory = AppDataCache.UserMovieItems.Where(m => m.CustomCategory == selectedCat).ToList();
                        foreach (var item in itemsInMemory) item.CustomCategory = "Allgemein";
                        
                        var catToRemove = AppDataCache.UserCategories.FirstOrDefault(c => c.Name == selectedCat);
                        if (catToRemove != null) AppDataCache.UserCategories.Remove(catToRemove);

                        UpdateCategoryList();
                        ApplyFilters();
                    }
                    catch (Exception ex) { MessageBox.Show("Fehler beim Löschen:\n" + ex.Message); }
                }
            }
        }
        /// <summary>
        /// Shuts the whole application down, not just this window.
        /// </summary>
        private void menuExit_Click(object sender, RoutedEventArgs e) => Application.Current.Shutdown();
        private void btnToolbarNew_Click(object sender, RoutedEventArgs e)
        {
            var win = new AddMovieWindow { Owner = this };
            if (win.ShowDialog() == true)
            {
                // SavedCount comes from the add dialog. The lists are rebuilt only when at least
                // one title was saved.
                int count = win.SavedCount;
                if (count > 0)
                {
                    ShowToast($"{count} Titel erfolgreich zur Bibliothek hinzugefügt!");
                    RefreshMovieLists();
                }
            }
        }

        /// <summary>
        /// Both views are bound to the same list, so switching only toggles which one is visible.
        /// </summary>
        private void menuViewList_Click(object sender, RoutedEventArgs e)
        {
            viewList.Visibility = Visibility.Visible;
            viewGrid.Visibility = Visibility.Collapsed;
        }

        private void menuViewGrid_Click(object sender, RoutedEventArgs e)
        {
            viewGrid.Visibility = Visibility.Visible;
            viewList.Visibility = Visibility.Collapsed;
        }

        private void menuChangePassword_Click(object sender, RoutedEventArgs e)
        {
            var win = new ChangePasswordWindow { Owner = this };
            win.ShowDialog();
        }

        private void menuLogout_Click(object sender, RoutedEventArgs e)
        {
            // Clears the user and every cached collection so the next login starts with no data
            // from this session, then opens the login window before closing this one.
            AppDataCache.CurrentUser = null;
            AppDataCache.UserMovieItems.Clear();
            AppDataCache.Movies.Clear();
            AppDataCache.MediaTypes.Clear();
            AppDataCache.Platforms.Clear();
            AppDataCache.UserCategories.Clear();

            var loginWin = new LoginWindow();
            loginWin.Show();
            this.Close();
        }

        private void menuAdminUsers_Click(object sender, RoutedEventArgs e)
        {
            var win = new AdminUsersWindow { Owner = this };
            win.ShowDialog();
        }
        private void menuAdminMedia_Click(object sender, RoutedEventArgs e)
        {
            var win = new AdminMediaWindow { Owner = this };
            win.ShowDialog();

            // Medientypen und Plattformen neu laden, damit Seitenleiste, Overlay und "Neu" die
            // Änderungen zeigen; die Einträge bekommen dabei ihr MediaType und Platform neu.
            var settings = SettingsManager.LoadSettings();
            // Without settings the cache is not reloaded and the sidebar keeps its old entries.
            if (settings == null) return;

            using (var context = new FilmDbContext(settings.GetConnectionString()))
            {
                AppDataCache.InitializeCache(context);
            }
            RefreshMovieLists();
        }
        private void btnEditMovie_Click(object sender, RoutedEventArgs e)
        {
            // The button sits in the row, so its DataContext is that row's item.
            if ((sender as FrameworkElement)?.DataContext is MovieItem selectedItem) ShowMovieOverlay(selectedItem);
        }
        /// <summary>
        /// Takes the selection from whichever view is visible, because each view keeps its own
        /// selection.
        /// </summary>
        private void ctxCopy_Click(object sender, RoutedEventArgs e)
        {
            MovieItem? selectedItem = viewList.Visibility == System.Windows.Visibility.Visible
                ? viewList.SelectedItem as MovieItem
                : viewGrid.SelectedItem as MovieItem;

            // Does nothing when no item is selected or the item has no movie.
            if (selectedItem?.Movie == null) return;

            Clipboard.SetText(selectedItem.Movie.Title);
            ShowToast("Titel in die Zwischenablage kopiert!");
        }
        // Klick auf eine bereits ausgewählte Zeile hebt die Auswahl wieder auf
        private void DataGridRow_PreviewMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Walks the visual tree from the clicked element up to the row. If a Button lies on
            // the way, the click is left alone, so the edit button still works on a selected row.
            if (sender is DataGridRow row && row.IsSelected)
            {
                var depObj = e.OriginalSource as System.Windows.DependencyObject;
                while (depObj != null && !(depObj is DataGridRow))
                {
                    if (depObj is Button) return;
                    depObj = System.Windows.Media.VisualTreeHelper.GetParent(depObj);
                }
                row.IsSelected = false;
                // Marking the event handled keeps the DataGrid from selecting the row again after
                // it was deselected.
                e.Handled = true;
            }
        }
        /// <summary>
        /// Opens the overlay for the grid's current selection. A double click on empty space with
        /// nothing selected does nothing.
        /// </summary>
        private void viewGrid_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (viewGrid.SelectedItem is MovieItem selectedItem) ShowMovieOverlay(selectedItem);
        }

        /// <summary>
        /// Fills the detail overlay for one item and records its id for the change handlers. The
        /// combo boxes are filled with both guard flags set, so their SelectionChanged events do
        /// not write back.
        /// </summary>
        private void ShowMovieOverlay(MovieItem selectedItem)
        {
            // Set first, because every later save targets this id.
            _currentOverlayMovieItemId = selectedItem.Id;
            
            lblOverlayTitle.Text = selectedItem.Movie?.Title ?? "Unbekannter Titel";
            // Missing movie data falls back to placeholder texts, for example "N/A" for an unknown
            // year.
            lblOverlayYear.Text = selectedItem.Movie?.ReleaseYear?.ToString() ?? "N/A";
            lblOverlayRuntime.Text = selectedItem.Movie?.RuntimeInMinutes != null ? $"{selectedItem.Movie.RuntimeInMinutes} min" : "Laufzeit unbekannt";
            lblOverlayDirector.Text = selectedItem.Movie?.Director ?? "Unbekannt";
            lblOverlayCast.Text = selectedItem.Movie?.Cast ?? "Unbekannt";
            lblOverlayDescription.Text = !string.IsNullOrWhiteSpace(selectedItem.Movie?.Description) ? selectedItem.Movie.Description : "Keine Beschreibung vorhanden.";

            // Serien-Anzeige durchschalten
            if (selectedItem.Movie != null && selectedItem.Movie.IsSeries)
            {
                pnlOverlaySeriesInfo.Visibility = Visibility.Visible;
                lblOverlayTotalSeasons.Text = selectedItem.Movie.TotalSeasons?.ToString() ?? "Unbekannt";
                // An empty owned-seasons value is shown as "Alle".
                lblOverlayOwnedSeasons.Text = !string.IsNullOrWhiteSpace(selectedItem.OwnedSeasons) ? selectedItem.OwnedSeasons : "Alle";
            }
            else
            {
                pnlOverlaySeriesInfo.Visibility = Visibility.Collapsed;
            }

            // Notiz Felder aktualisieren
            txtOverlayNotes.Text = selectedItem.Notes ?? "";
            // Hides the "saved" label that may still be showing for a previously opened item.
            lblNotesSaved.Visibility = Visibility.Collapsed;

            // Cover Image laden
            if (!string.IsNullOrEmpty(selectedItem.Movie?.CoverUrl))
            {
                // An invalid cover URL throws while the Uri or image is created, and the cover is
                // then cleared instead.
                try { imgOverlayCover.Source = new BitmapImage(new Uri(selectedItem.Movie.CoverUrl)); }
                catch { imgOverlayCover.Source = null; }
            }
            else
            {
                imgOverlayCover.Source = null;
            }

            // Einstellungen für Kategorie, Medium & Anbieter
            _isUpdatingOverlayCategory = true;
            _isUpdatingOverlayMedium = true;

            // The combo box shares the sidebar's category list. Selecting the item's category by
            // value leaves nothing selected if that value is not in the list.
            cmbOverlayCategory.ItemsSource = lstCategories.ItemsSource;
            cmbOverlayCategory.SelectedItem = selectedItem.CustomCategory;

            var mediumOptions = new List<MediaOption>();
            // Index 0 is the wishlist option with no media type, which the medium handler turns
            // into IsWishlist = true.
            mediumOptions.Add(new MediaOption { DisplayName = "✨ Wunschliste", MediaType = null });
            if (AppDataCache.MediaTypes != null)
            {
                foreach (var m in AppDataCache.MediaTypes)
                {
                    string icon = "🎬";
                    if (m.Name.Contains("DVD", StringComparison.OrdinalIgnoreCase) || m.Name.Contains("Blu", StringComparison.OrdinalIgnoreCase)) icon = "💿";
                    else if (m.Name.Contains("Festplatte", StringComparison.OrdinalIgnoreCase)) icon = "💾";
                    else if (m.Name.Contains("Stream", StringComparison.OrdinalIgnoreCase)) icon = "📡";
                    mediumOptions.Add(new MediaOption { DisplayName = $"{icon} {m.Name}", MediaType = m });
                }
            }
            cmbOverlayMedium.ItemsSource = mediumOptions;
            cmbOverlayMedium.DisplayMemberPath = "DisplayName";

            // Wishlist items select index 0. Other items match by MediaTypeId, and with no match
            // the selection stays empty.
            if (selectedItem.IsWishlist)
            {
                cmbOverlayMedium.SelectedIndex = 0; 
            }
            else
            {
                var match = mediumOptions.FirstOrDefault(m => m.MediaType?.Id == selectedItem.MediaTypeId);
                cmbOverlayMedium.SelectedItem = match;
            }

            var providerOptions = new List<PlatformOption>();
            if (AppDataCache.Platforms != null)
            {
                foreach (var p in AppDataCache.Platforms)
                {
                    string icon = "☁️";
                    if (p.Name.Contains("Google", StringComparison.OrdinalIgnoreCase) || p.Name.Contains("YouTube", StringComparison.OrdinalIgnoreCase)) icon = "▶️";
                    else if (p.Name.Contains("Amazon", StringComparison.OrdinalIgnoreCase)) icon = "🛒";
                    else if (p.Name.Contains("Anderer", StringComparison.OrdinalIgnoreCase)) icon = "🌐";
                    providerOptions.Add(new PlatformOption { DisplayName = $"{icon} {p.Name}", Platform = p });
                }
            }
            cmbOverlayPlatform.ItemsSource = providerOptions;
            cmbOverlayPlatform.DisplayMemberPath = "DisplayName";

            // The platform box is shown only for items that already have a platform. A PlatformId
            // with no cached match shows the box with nothing selected.
            if (selectedItem.PlatformId != null)
            {
                var provMatch = providerOptions.FirstOrDefault(p => p.Platform?.Id == selectedItem.PlatformId);
                cmbOverlayPlatform.SelectedItem = provMatch;
                cmbOverlayPlatform.Visibility = Visibility.Visible;
            }
            else
            {
                cmbOverlayPlatform.Visibility = Visibility.Collapsed;
            }

            // The flags are cleared only after all three boxes are filled and selected, so the
            // user's later changes do save.
            _isUpdatingOverlayMedium = false;
            _isUpdatingOverlayCategory = false;

            overlayDetail.Visibility = Visibility.Visible;
        }

        private void btnOverlayBack_Click(object sender, RoutedEventArgs e)
        {
            overlayDetail.Visibility = Visibility.Collapsed;
        }

        private void cmbOverlayCategory_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Ignores events raised while ShowMovieOverlay fills the box and any event before an
            // overlay has been opened.
            if (_isUpdatingOverlayCategory || _currentOverlayMovieItemId == 0) return;
            
            if (cmbOverlayCategory.SelectedItem is string newCategory)
            {
                UpdateDatabaseField(dbItem => 
                {
                    dbItem.CustomCategory = newCategory;
                });
                ShowToast("Kategorie erfolgreich geändert!");
            }
        }

        private void cmbOverlayMedium_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (_isUpdatingOverlayMedium || _currentOverlayMovieItemId == 0) return;
            if (cmbOverlayMedium.SelectedItem is MediaOption opt)
            {
                // Choosing a medium whose name contains "Stream" shows the platform box. If no
                // platform is selected, the first one is preselected, which raises the platform
                // handler and saves that platform before the medium itself is saved.
                if (opt.MediaType != null && opt.MediaType.Name.Contains("Stream", StringComparison.OrdinalIgnoreCase))
                {
                    cmbOverlayPlatform.Visibility = Visibility.Visible;
                    if (cmbOverlayPlatform.SelectedItem == null && cmbOverlayPlatform.Items.Count > 0) 
                        cmbOverlayPlatform.SelectedIndex = 0;
                }
                else
                {
                    cmbOverlayPlatform.Visibility = Visibility.Collapsed;
                    // Clearing the platform selection raises the platform handler, but with no
                    // PlatformOption selected it saves nothing.
                    cmbOverlayPlatform.SelectedItem = null;
                }

                // No media type means wishlist. Non-stream media and the wishlist also drop the
                // platform, for example switching from "📡 Stream" to "💿 DVD" sets PlatformId to
                // null.
                UpdateDatabaseField(dbItem => 
                {
                    dbItem.IsWishlist = (opt.MediaType == null);
                    dbItem.MediaTypeId = opt.MediaType?.Id;
                    if (opt.MediaType == null || !opt.MediaType.Name.Contains("Stream", StringComparison.OrdinalIgnoreCase))
                    {
                        dbItem.PlatformId = null; 
                    }
                });
                ShowToast("Medium erfolgreich geändert!");
            }
        }

        /// <summary>
        /// Shares the medium guard flag, because ShowMovieOverlay fills both boxes under it.
        /// </summary>
        private void cmbOverlayPlatform_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (_isUpdatingOverlayMedium || _currentOverlayMovieItemId == 0) return;
            if (cmbOverlayPlatform.SelectedItem is PlatformOption opt)
            {
                UpdateDatabaseField(dbItem => 
                {
                    dbItem.PlatformId = opt.Platform?.Id;
                });
            }
        }

        /// <summary>
        /// Loads the overlay item's row in a fresh context, applies the change and saves. It then
        /// applies the same action to the cached item so both agree, and reapplies the filters. If
        /// the row is not found, nothing changes and the filters are not rerun.
        /// </summary>
        private void UpdateDatabaseField(Action<MovieItem> updateAction)
        {
            var settings = SettingsManager.LoadSettings();
            if (settings == null) return;

            using (var context = new FilmDbContext(settings.GetConnectionString()))
            {
                var dbItem = context.MovieItems.FirstOrDefault(mi => mi.Id == _currentOverlayMovieItemId);
                if (dbItem != null)
                {
                    // The action runs twice, once on the database row and once on the cached item,
                    // so it should only assign values.
                    updateAction(dbItem);
                    context.SaveChanges();

                    var memItem = AppDataCache.UserMovieItems.FirstOrDefault(mi => mi.Id == _currentOverlayMovieItemId);
                    if (memItem != null)
                    {
                        updateAction(memItem);
                        // The filters and icons read the navigations, so they follow the changed ids.
                        memItem.MediaType = AppDataCache.MediaTypes.FirstOrDefault(m => m.Id == memItem.MediaTypeId);
                        memItem.Platform = AppDataCache.Platforms.FirstOrDefault(p => p.Id == memItem.PlatformId);
                    }

                    // Reapplying the filters lets an item leave the current view when its new
                    // category or medium no longer matches the selection.
                    ApplyFilters();
                }
            }
        }

        private async void btnSaveNotes_Click(object sender, RoutedEventArgs e)
        {
            // No overlay opened yet means there is no item to save notes for.
            if (_currentOverlayMovieItemId == 0) return;

            var settings = SettingsManager.LoadSettings();
            if (settings == null) return;

            using (var context = new FilmDbContext(settings.GetConnectionString()))
            {
                var dbItem = context.MovieItems.FirstOrDefault(mi => mi.Id == _currentOverlayMovieItemId);
                if (dbItem != null)
                {
                    dbItem.Notes = txtOverlayNotes.Text;
                    context.SaveChanges();
                    
                    var memItem = AppDataCache.UserMovieItems.FirstOrDefault(mi => mi.Id == _currentOverlayMovieItemId);
                    // The cached item takes the saved value, so reopening the overlay shows the
                    // new notes without reloading.
                    if (memItem != null) memItem.Notes = dbItem.Notes;

                    // The "saved" label is shown for 2000 ms after a successful save.
                    lblNotesSaved.Visibility = Visibility.Visible;
                    await System.Threading.Tasks.Task.Delay(2000);
                    lblNotesSaved.Visibility = Visibility.Collapsed;
                }
            }
        }
        private void ctxChangeCategory_Click(object sender, RoutedEventArgs e)
        {
            MovieItem? selectedItem = viewList.Visibility == System.Windows.Visibility.Visible
                ? viewList.SelectedItem as MovieItem
                : viewGrid.SelectedItem as MovieItem;

            if (selectedItem != null)
            {
                // The dialog receives the cached item and handles the change itself. This window
                // only refreshes when the dialog returns true, because a new category may need to
                // appear in the list.
                var win = new ChangeCategoryWindow(selectedItem) { Owner = this };
                if (win.ShowDialog() == true)
                {
                    UpdateCategoryList();
                    ApplyFilters();
                    ShowToast("Kategorie erfolgreich geändert!");
                }
            }
        }

        private void ctxDelete_Click(object sender, RoutedEventArgs e)
        {
            MovieItem? selectedItem = viewList.Visibility == System.Windows.Visibility.Visible
                ? viewList.SelectedItem as MovieItem
                : viewGrid.SelectedItem as MovieItem;

            if (selectedItem == null) return;

            var res = MessageBox.Show($"Bist du sicher, dass du '{selectedItem.Movie?.Title}' aus deiner Bibliothek löschen möchtest?", "Film löschen", MessageBoxButton.YesNo, MessageBoxImage.Question);
            
            if (res == MessageBoxResult.Yes)
            {
                var settings = SettingsManager.LoadSettings();
                if (settings == null) return;
                
                try
                {
                    using (var context = new FilmDbContext(settings.GetConnectionString()))
                    {
                        // The cached instance is passed to a new context, and EF Core marks an
                        // untracked entity passed to Remove as deleted. The cache entry is removed
                        // only after SaveChanges succeeds.
                        context.MovieItems.Remove(selectedItem);
                        context.SaveChanges();
                        
                        AppDataCache.UserMovieItems.Remove(selectedItem);
                        
                        // Aktualisiert die Listen komplett neu
                        RefreshMovieLists();
                        
                        // Closes the overlay if it shows the deleted item, so its handlers stop
                        // targeting a row that no longer exists.
                        if (overlayDetail.Visibility == Visibility.Visible && _currentOverlayMovieItemId == selectedItem.Id)
                        {
                            overlayDetail.Visibility = Visibility.Collapsed;
                        }
                    }
                }
                catch (Exception ex) { MessageBox.Show("Fehler beim Löschen:\n" + ex.Message); }
            }
        }
    }
}
