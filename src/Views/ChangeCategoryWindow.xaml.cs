/*
 * Dialog that assigns a custom category to a single MovieItem. The choice list combines category
 * names already used on the user's cached movies with the user's UserCategories entries, plus
 * "Allgemein". On save a typed name wins over the combo box; a typed name not yet in
 * UserCategories is first inserted into the database and the cache, then the MovieItem is updated
 * in the database and in AppDataCache.UserMovieItems. DialogResult true tells the caller that the
 * category was written.
 */
using System;
using System.Linq;
using System.Windows;
using FilmBibliothek.Models;
using FilmBibliothek.Services;

namespace FilmBibliothek.Views
{
    public partial class ChangeCategoryWindow : Window
    {
        /// <summary>
        /// The item being edited; only its Id and current CustomCategory are read later.
        /// </summary>
        private MovieItem _movieItem;

        public ChangeCategoryWindow(MovieItem movieItem)
        {
            InitializeComponent();
            _movieItem = movieItem;
            // A null Movie leaves the label as just "Film: ".
            lblMovieTitle.Text = "Film: " + movieItem.Movie?.Title;
            LoadCategories();
        }

        private void LoadCategories()
        {
            // Liste der Kategorien zusammenstellen (Bestehende Namen + Tabelle für Standardkategorien)
            var categoryNames = AppDataCache.UserMovieItems
                .Select(m => m.CustomCategory)
                .Where(c => !string.IsNullOrWhiteSpace(c))
                .ToList();

            // Wir ergänzen die echten Standardkategorien aus der Datenbank-Tabelle
            categoryNames.AddRange(AppDataCache.UserCategories.Select(c => c.Name));

            // Duplikate entfernen und alphabetisch sortieren
            categoryNames = categoryNames.Distinct().OrderBy(c => c).ToList();

            // Inserting after sorting puts "Allgemein" first when missing; when already present it
            // keeps its sorted place.
            if (!categoryNames.Contains("Allgemein"))
                categoryNames.Insert(0, "Allgemein");

            cmbCategories.ItemsSource = categoryNames;
            // A CustomCategory that is not in the list, such as null, leaves the combo box with no
            // selection.
            cmbCategories.SelectedItem = _movieItem.CustomCategory;
        }

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            // Trim turns "  Krimi " into "Krimi" and a whitespace-only entry into an empty string,
            // which falls back to the combo box.
            string selectedCat = txtNewCategory.Text.Trim();

            // Wenn Textfeld leer ist, nutze den Wert aus der ComboBox oder setze "Allgemein"
            if (string.IsNullOrEmpty(selectedCat))
            {
                // With neither typed text nor a selection the category becomes "Allgemein".
                selectedCat = cmbCategories.SelectedItem?.ToString() ?? "Allgemein";
            }
            else
            {
                // NEUE KATEGORIE GENERIEREN: Wir prüfen, ob dieser Name noch nicht in der Tabelle existiert
                bool alreadyExists = AppDataCache.UserCategories.Any(c => c.Name == selectedCat);
                
                if (!alreadyExists)
                {
                    var settings = SettingsManager.LoadSettings();
                    // Without settings the insert is skipped, and the second settings load below
                    // then ends the handler without changes.
                    if (settings != null)
                    {
                        try
                        {
                            using (var context = new FilmDbContext(settings.GetConnectionString()))
                            {
                                var newCategory = new UserCategory
                                {
                                    Name = selectedCat,
                                    UserId = AppDataCache.CurrentUser.Id
                                };
                                context.UserCategories.Add(newCategory);
                                context.SaveChanges();

                                // Im lokalen Cache direkt registrieren
                                AppDataCache.UserCategories.Add(newCategory);
                            }
                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show("Fehler: " + ex.Message);
                            // Returning keeps the dialog open and leaves the movie's category
                            // untouched.
                            return;
                        }
                    }
                }
            }

            var settingsLoad = SettingsManager.LoadSettings();
            if (settingsLoad == null) return;

            try
            {
                using (var context = new FilmDbContext(settingsLoad.GetConnectionString()))
                {
                    // Loads the item again by id in this context instead of saving the passed-in
                    // object.
                    var itemToUpdate = context.MovieItems.FirstOrDefault(m => m.Id == _movieItem.Id);
                    if (itemToUpdate != null)
                    {
                        itemToUpdate.CustomCategory = selectedCat;
                        context.SaveChanges();

                        // The cached copy is changed only after the database write succeeded,
                        // keeping both in step.
                        var cachedItem = AppDataCache.UserMovieItems.FirstOrDefault(m => m.Id == _movieItem.Id);
                        if (cachedItem != null)
                        {
                            cachedItem.CustomCategory = selectedCat;
                        }
                    }
                }
                // Setting DialogResult on a window shown with ShowDialog returns true to the
                // caller.
                this.DialogResult = true;
                this.Close();
            }
            catch (Exception ex)
            {
                MessageBox.Show("Fehler: " + ex.Message);
            }
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            // False tells the caller that nothing was changed.
            this.DialogResult = false;
            this.Close();
        }
    }
}
