/*
 * Lets the user search movies and series through MovieApiService, preview one result's details,
 * collect several titles in a selection list and save them together to the database with one
 * shared category, medium, platform and owned-seasons text. Control runs from Enter in txtSearch
 * to the result list, whose selection loads details into _currentPreviewMovie, to the add button,
 * which copies that preview into SelectedMovies, and last to the save button. The dropdowns are
 * filled from AppDataCache, and saving writes new categories, list entries and movies back into
 * the same cache so it matches the database. On success the window sets DialogResult to true, and
 * SavedCount tells the caller how many new list entries were written.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using FilmBibliothek.Models;
using FilmBibliothek.Services;

using Microsoft.EntityFrameworkCore;

namespace FilmBibliothek.Views;

// Hilfsklassen für die DropDown-Menüs
public class MediaOption
{
    public string DisplayName { get; set; }
    /// <summary>
    /// A null MediaType marks the wish-list choice; btnSaveAll_Click turns it into IsWishlist =
    /// true with no MediaTypeId.
    /// </summary>
    public MediaType? MediaType { get; set; }
}

public class PlatformOption
{
    public string DisplayName { get; set; }
    /// <summary>
    /// Read on save only while the platform dropdown is visible, which cmbMedium_SelectionChanged
    /// allows only for a streaming medium.
    /// </summary>
    public Platform? Platform { get; set; }
}

public partial class AddMovieWindow : Window
{
    private readonly MovieApiService _apiService;
    /// <summary>
    /// Details of the result shown in the preview, set only after a successful load; after a failed
    /// load it keeps its old value, but the add button stays disabled.
    /// </summary>
    private MovieDetails? _currentPreviewMovie;

    /// <summary>
    /// Counts only MovieItem rows newly created for the current user; titles already in the user's
    /// list are skipped and not counted.
    /// </summary>
    public int SavedCount { get; private set; } = 0;

    /// <summary>
    /// Bound to lstSelectedMovies; duplicates by Id and type are kept out in btnAddToList_Click.
    /// </summary>
    public ObservableCollection<MovieDetails> SelectedMovies { get; set; } = new();

    public AddMovieWindow()
    {
        InitializeComponent();
        _apiService = new MovieApiService();
        lstSelectedMovies.ItemsSource = SelectedMovies;
        LoadOptions();
        txtSearch.Focus();
    }

    /// <summary>
    /// Fills the three dropdowns from AppDataCache and selects the first entry of each, so the
    /// category starts at the alphabetically first name unless "Allgemein" had to be inserted at
    /// the front.
    /// </summary>
    private void LoadOptions()
    {
        // 1. Verwendete Kategorien laden
        var usedCats = AppDataCache.UserMovieItems
                                   .Select(m => m.CustomCategory)
                                   .Where(c => !string.IsNullOrWhiteSpace(c))
                                   .ToList();

        // Categories come from names already used on the user's items and from the stored
        // UserCategories; both are merged and deduplicated next.
        usedCats.AddRange(AppDataCache.UserCategories.Select(c => c.Name));

        // Distinct uses plain string equality, so names that differ only in case stay separate
        // entries; OrderBy sorts them with the current culture.
        var allCategories = usedCats.Distinct().OrderBy(c => c).ToList();
        if (!allCategories.Contains("Allgemein"))
        {
            // Guarantees the default category exists, e.g. [Action, Drama] becomes [Allgemein,
            // Action, Drama]; when it already exists it keeps its sorted position.
            allCategories.Insert(0, "Allgemein");
        }

        cmbCategory.ItemsSource = allCategories;
        cmbCategory.SelectedIndex = 0;

        // 2. SCHÖNE Medientypen generieren (mit Emojis)
        var mediaOptions = new List<MediaOption>
        {
            new MediaOption { DisplayName = "✨ Wunschliste", MediaType = null }
        };

        if (AppDataCache.MediaTypes != null)
        {
            foreach (var mt in AppDataCache.MediaTypes)
            {
                string icon = "🎬"; // Standard-Emoji
                // Icons are chosen by case-insensitive substring with the first match winning, so
                // a name containing both "DVD" and "Stream" still gets the disc icon.
                if (mt.Name.Contains("DVD", StringComparison.OrdinalIgnoreCase) ||
                    mt.Name.Contains("Blu", StringComparison.OrdinalIgnoreCase))
                {
                    icon = "💿";
                }
                else if (mt.Name.Contains("Festplatte", StringComparison.OrdinalIgnoreCase))
                {
                    icon = "💾";
                }
                else if (mt.Name.Contains("Stream", StringComparison.OrdinalIgnoreCase))
                {
                    icon = "📡";
                }

                mediaOptions.Add(new MediaOption
                {
                    DisplayName = $"{icon} {mt.Name}",
                    MediaType = mt
                });
            }
        }

        cmbMedium.ItemsSource = mediaOptions;
        cmbMedium.DisplayMemberPath = "DisplayName";
        // Index 0 is the wish-list entry, so a new batch is saved as wish-list items unless
        // another medium is picked.
        cmbMedium.SelectedIndex = 0;

        // 3. Plattformen ebenfalls schön machen
        var platformOptions = new List<PlatformOption>();
        // Without cached platforms the list stays empty, no PlatformOption can be selected, and
        // platformId stays null on save.
        if (AppDataCache.Platforms != null)
        {
            foreach (var p in AppDataCache.Platforms)
            {
                string icon = "☁️";
                // Same first-match substring rule as the media icons, with the cloud icon as
                // fallback.
                if (p.Name.Contains("Google", StringComparison.OrdinalIgnoreCase) ||
                    p.Name.Contains("YouTube", StringComparison.OrdinalIgnoreCase))
                {
                    icon = "▶️";
                }
                else if (p.Name.Contains("Amazon", StringComparison.OrdinalIgnoreCase))
                {
                    icon = "🛒";
                }
                else if (p.Name.Contains("Anderer", StringComparison.OrdinalIgnoreCase))
                {
                    icon = "🌐";
                }

                platformOptions.Add(new PlatformOption
                {
                    DisplayName = $"{icon} {p.Name}",
                    Platform = p
                });
            }
        }

        cmbPlatform.ItemsSource = platformOptions;
        cmbPlatform.DisplayMemberPath = "DisplayName";
        cmbPlatform.SelectedIndex = 0;
    }

    /// <summary>
    /// Shows the platform dropdown only for a media type whose name contains "Stream", ignoring
    /// case; the wish-list entry and every other medium hide it. Since btnSaveAll_Click reads the
    /// platform only while it is visible, hiding it also drops the platform from the save.
    /// </summary>
    private void cmbMedium_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        // Fix gegen Designer-Crash
        if (lblPlatform == null || cmbPlatform == null)
        {
            return;
        }

        if (cmbMedium.SelectedItem is MediaOption selected &&
            selected.MediaType != null &&
            selected.MediaType.Name.Contains("Stream", StringComparison.OrdinalIgnoreCase))
        {
            lblPlatform.Visibility = Visibility.Visible;
            cmbPlatform.Visibility = Visibility.Visible;
        }
        else
        {
            lblPlatform.Visibility = Visibility.Collapsed;
            cmbPlatform.Visibility = Visibility.Collapsed;
        }
    }

    // --- SUCHE ---
    private async void txtSearch_KeyDown(object sender, KeyEventArgs e)
    {
        if (e.Key == Key.Enter)
        {
            var searchTerm = txtSearch.Text;
            if (string.IsNullOrWhiteSpace(searchTerm))
            {
                return;
            }

            // Disabling the box during the request keeps Enter from starting a second overlapping
            // search; old results are cleared so they are not mistaken for the new ones.
            txtSearch.IsEnabled = false;
            lblStatus.Visibility = Visibility.Visible;
            lstResults.ItemsSource = null;

            var movies = await _apiService.SearchMoviesAndSeriesAsync(searchTerm);

            txtSearch.IsEnabled = true;
            lblStatus.Visibility = Visibility.Collapsed;
            txtSearch.Focus();
            txtSearch.SelectAll(); // Text markieren, falls man gleich was Neues tippt

            lstResults.ItemsSource = movies;
        }
    }

    // --- VORSCHAU & LISTE FÜLLEN ---
    private async void lstResults_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        // Each selection change starts its own detail request; a slower earlier request that
        // finishes after another selection is dropped.
        if (lstResults.SelectedItem is MovieSearchResult selectedResult)
        {
            // Hiding the preview and disabling the add button while loading keeps the previously
            // previewed title from being added under the new selection.
            lblEmptyState.Text = "Lade Details...";
            lblEmptyState.Visibility = Visibility.Visible;
            pnlPreview.Visibility = Visibility.Collapsed;
            btnAddToList.IsEnabled = false;

            // Both the id and the series flag are passed, because films and series are looked up
            // separately and can share an id.
            var details = await _apiService.GetDetailsAsync(selectedResult.IdString, selectedResult.IsSeries);
            if (lstResults.SelectedItem != selectedResult) return;

            // On null the preview stays hidden and the add button disabled, leaving only the error
            // text visible.
            if (details != null)
            {
                lblPreviewTitle.Text = details.DisplayTitle + (details.IsSeries ? " (Serie)" : " (Film)");

                // Staffelanzahl im Preview anzeigen
                if (details.IsSeries)
                {
                    lblPreviewSeasons.Text = $"{details.NumberOfSeasons} Staffel(n) insgesamt";
                    lblPreviewSeasons.Visibility = Visibility.Visible;
                }
                else
                {
                    lblPreviewSeasons.Visibility = Visibility.Collapsed;
                }

                lblPreviewYear.Text = details.Year;
                lblPreviewRuntime.Text = details.RuntimeString;
                lblPreviewGenre.Text = details.GenreString;

                // Fallback, falls kein deutscher Plot in TMDb hinterlegt ist
                lblPreviewPlot.Text = !string.IsNullOrWhiteSpace(details.Plot)
                    ? details.Plot
                    : "Keine deutsche Handlung verfügbar.";

                if (!string.IsNullOrEmpty(details.PosterUrl))
                {
                    imgPreviewCover.Source = new BitmapImage(new Uri(details.PosterUrl));
                }
                else
                {
                    imgPreviewCover.Source = null;
                }

                lblEmptyState.Visibility = Visibility.Collapsed;
                pnlPreview.Visibility = Visibility.Visible;

                // Stored only once the preview shows these details, so what gets added always
                // matches what the user sees.
                _currentPreviewMovie = details;
                btnAddToList.IsEnabled = true;
            }
            else
            {
                lblEmptyState.Text = "Fehler beim Laden der Details.";
            }
        }
    }

    private void btnAddToList_Click(object sender, RoutedEventArgs e)
    {
        // Duplicates are rejected by Id and type, so the same title cannot appear twice in the selection.
        if (_currentPreviewMovie != null && !SelectedMovies.Any(m => m.Id == _currentPreviewMovie.Id && m.IsSeries == _currentPreviewMovie.IsSeries))
        {
            SelectedMovies.Add(_currentPreviewMovie);

            // Zeige Staffel-Eingabe, sobald mindestens eine Serie in der Liste ist
            if (SelectedMovies.Any(m => m.IsSeries))
            {
                // One seasons box serves the whole batch: its text is saved as OwnedSeasons for
                // every series in it, while films get an empty string.
                lblSeasons.Visibility = Visibility.Visible;
                txtOwnedSeasons.Visibility = Visibility.Visible;
            }
        }
    }

    private void btnRemoveFromList_Click(object sender, RoutedEventArgs e)
    {
        if (sender is Button btn && btn.Tag is int movieId)
        {
            // The row's own entry, since a film and a series can share an Id.
            var movieToRemove = btn.DataContext as MovieDetails;
            if (movieToRemove != null)
            {
                SelectedMovies.Remove(movieToRemove);
            }

            // Staffel-Eingabe ausblenden, wenn am Ende keine Serie mehr übrig ist
            if (!SelectedMovies.Any(m => m.IsSeries))
            {
                lblSeasons.Visibility = Visibility.Collapsed;
                txtOwnedSeasons.Visibility = Visibility.Collapsed;
            }
        }
    }

    // --- MASSEN-SPEICHERN ---
    private void btnSaveAll_Click(object sender, RoutedEventArgs e)
    {
        if (SelectedMovies.Count == 0)
        {
            MessageBox.Show("Du hast keine Filme zur Auswahl hinzugefügt.",
                            "Hinweis",
                            MessageBoxButton.OK,
                            MessageBoxImage.Information);
            return;
        }

        var selectedMediumOption = cmbMedium.SelectedItem as MediaOption;
        // Text is read instead of SelectedItem, so whatever the box shows, trimmed, becomes the
        // category for every title in the batch.
        string selectedCategory = cmbCategory.Text.Trim();
        if (string.IsNullOrEmpty(selectedCategory))
        {
            selectedCategory = "Allgemein";
        }

        int? platformId = null;
        // The platform only counts while its dropdown is visible, i.e. for a streaming medium;
        // otherwise platformId stays null.
        if (cmbPlatform.Visibility == Visibility.Visible && cmbPlatform.SelectedItem is PlatformOption selectedPlatformOption)
        {
            platformId = selectedPlatformOption.Platform?.Id;
        }

        // Settings are reloaded to build the connection; if none load, nothing is saved and the
        // window stays open without a message.
        var currentConfig = SettingsManager.LoadSettings();
        if (currentConfig == null)
        {
            return;
        }

        try
        {
            // One context serves the whole batch and is disposed when the method leaves, also when
            // an exception is thrown.
            using var context = new FilmDbContext(currentConfig.GetConnectionString());

            // A new category is saved once, before the movie loop, and added to the cache so later
            // batches find it. The comparison is case-sensitive, so "drama" next to a cached
            // "Drama" creates a second category.
            if (!AppDataCache.UserCategories.Any(c => c.Name == selectedCategory))
            {
                var newCat = new UserCategory { Name = selectedCategory, UserId = AppDataCache.CurrentUser.Id };
                context.UserCategories.Add(newCat);
                context.SaveChanges();
                AppDataCache.UserCategories.Add(newCat);
            }

            foreach (var movieDetails in SelectedMovies)
            {
                string tmdbIdStr = movieDetails.Id.ToString();

                // Movies are shared across users and looked up by TMDb Id stored as text and by
                // type, since films and series have separate ids, so an existing row is reused
                // instead of duplicated.
                var dbMovie = context.Movies.FirstOrDefault(m => m.TmdbId == tmdbIdStr && m.IsSeries == movieDetails.IsSeries);

                if (dbMovie == null)
                {
                    // The year arrives as text; anything that is not a whole number, such as an
                    // empty string, leaves ReleaseYear null.
                    int? parsedYear = null;
                    if (int.TryParse(movieDetails.Year, out int yr))
                    {
                        parsedYear = yr;
                    }

                    dbMovie = new Movie
                    {
                        TmdbId = tmdbIdStr,
                        Title = movieDetails.DisplayTitle,
                        OriginalTitle = movieDetails.DisplayTitle,
                        ReleaseYear = parsedYear,
                        RuntimeInMinutes = movieDetails.FinalRuntime,
                        Description = !string.IsNullOrWhiteSpace(movieDetails.Plot) ? movieDetails.Plot : "Keine Beschreibung verfügbar.",
                        Genres = movieDetails.GenreString ?? "N/A",
                        Director = movieDetails.DirectorString ?? "Unbekannt",
                        Cast = movieDetails.CastString ?? "Unbekannt",
                        Rating = null,
                        CoverUrl = movieDetails.PosterUrl ?? "",
                        BackdropUrl = "", // Kein Backdrop als Fallback

                        // WICHTIG: Serie & Staffeln speichern
                        IsSeries = movieDetails.IsSeries,
                        TotalSeasons = movieDetails.NumberOfSeasons
                    };
                    context.Movies.Add(dbMovie);
                    // Saving at once gives dbMovie its database Id, which the MovieItem below
                    // needs as MovieId.
                    context.SaveChanges();
                }

                // The user's list is checked by MovieId alone, so a title already listed under any
                // medium or category is skipped and keeps its old settings.
                bool alreadyInList = context.MovieItems.Any(mi => mi.UserId == AppDataCache.CurrentUser.Id && mi.MovieId == dbMovie.Id);

                if (!alreadyInList)
                {
                    // The batch-wide choices apply to every title: the wish-list entry or no
                    // selection gives IsWishlist true and a null MediaTypeId.
                    var newMovieItem = new MovieItem
                    {
                        UserId = AppDataCache.CurrentUser.Id,
                        MovieId = dbMovie.Id,
                        IsWishlist = selectedMediumOption?.MediaType == null,
                        CustomCategory = selectedCategory,
                        MediaTypeId = selectedMediumOption?.MediaType?.Id,
                        PlatformId = platformId,
                        Notes = "",

                        // WICHTIG: Besitz der Staffeln speichern
                        OwnedSeasons = movieDetails.IsSeries ? txtOwnedSeasons.Text.Trim() : ""
                    };

                    context.MovieItems.Add(newMovieItem);
                    // Each item is saved on its own, so when a later title fails, the ones before
                    // it are already in the database and cache.
                    context.SaveChanges();
                    SavedCount++;

                    // Reloaded with its Movie, MediaType and Platform navigations so the cached
                    // item carries the related data and not just foreign keys.
                    var savedMovieInDb = context.MovieItems
                        .Include(mi => mi.Movie)
                        .Include(mi => mi.MediaType)
                        .Include(mi => mi.Platform)
                        .FirstOrDefault(mi => mi.Id == newMovieItem.Id);

                    if (savedMovieInDb != null)
                    {
                        AppDataCache.UserMovieItems.Add(savedMovieInDb);
                    }

                    // Added to the movie cache only when missing, since a reused database row may
                    // already be cached.
                    if (!AppDataCache.Movies.Any(m => m.Id == dbMovie.Id))
                    {
                        AppDataCache.Movies.Add(dbMovie);
                    }
                }
            }

            // Setting DialogResult reports success to the code that opened the window with
            // ShowDialog.
            DialogResult = true;
            Close();
        }
        catch (Exception ex)
        {
            // On failure the window stays open with the selection intact, so the user can retry;
            // entries already saved are skipped then by the alreadyInList check.
            MessageBox.Show($"Fehler beim Speichern:\n{ex.Message}", "Datenbankfehler", MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }
}
