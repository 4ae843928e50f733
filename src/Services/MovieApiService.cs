/*
 * Client for the TMDB web API, offering a multi search for films and series and a detail lookup
 * that appends credits in the same request. Both methods return an empty list or null on failure
 * instead of throwing, so callers must check the result.
 */
using FilmBibliothek.Models;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text.Json;
using System.Threading.Tasks;

namespace FilmBibliothek.Services
{
    public class MovieApiService
    {
        private readonly HttpClient _httpClient;
        private const string API_KEY = "YOUR_TMDB_API_KEY";
        /// <summary>
        /// Read once when the type initialises; the TMDB_BASE_URL environment variable overrides
        /// the public endpoint.
        /// </summary>
        private static readonly string BASE_URL = Environment.GetEnvironmentVariable("TMDB_BASE_URL") ?? "https://api.themoviedb.org/3";
        private const string LANGUAGE = "de-DE";

        public MovieApiService()
        {
            _httpClient = new HttpClient();
        }

        public async Task<List<MovieSearchResult>> SearchMoviesAndSeriesAsync(string query)
        {
            // Blank input returns an empty list without sending a request.
            if (string.IsNullOrWhiteSpace(query)) return new List<MovieSearchResult>();

            string url = $"{BASE_URL}/search/multi?api_key={API_KEY}&query={Uri.EscapeDataString(query)}&language={LANGUAGE}";

            try
            {
                var response = await _httpClient.GetStringAsync(url);
                var searchDataResponse = JsonSerializer.Deserialize<TmdbSearchResponse>(response);

                // Filtert Personen aus (media_type: person) und lässt nur movie und tv zurück
                if (searchDataResponse?.Results != null)
                {
                    return searchDataResponse.Results
                        .FindAll(r => r.MediaType == "movie" || r.MediaType == "tv");
                }
            }
            catch
            {

            }

            // Reached after any exception, including network and JSON errors, and when the
            // response has no results list.
            return new List<MovieSearchResult>();
        }

        public async Task<MovieDetails> GetDetailsAsync(string tmdbId, bool isSeries)
        {
            if (string.IsNullOrWhiteSpace(tmdbId)) return null!;

            string typePath = isSeries ? "tv" : "movie";
            // typePath selects the tv or movie endpoint. append_to_response=credits fills
            // MovieDetails.Credits, which the cast and director strings read from.
            string url = $"{BASE_URL}/{typePath}/{tmdbId}?api_key={API_KEY}&language={LANGUAGE}&append_to_response=credits";

            try
            {
                var response = await _httpClient.GetStringAsync(url);
                var details = JsonSerializer.Deserialize<MovieDetails>(response);
                if (details != null)
                {
                    // The response does not state its own type, so the requested flag is copied
                    // onto the result.
                    details.IsSeries = isSeries;
                }
                return details!;
            }
            catch
            {
                return null!;
            }
        }
    }
}
