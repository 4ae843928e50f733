/*
 * Checks MovieApiService search and details against fixed server data. Search returns films and
 * series but no people. Film details and series details take runtime and director from different
 * fields, and asking for an id as the wrong kind gives null.
 */
using System.Linq;
using System.Threading.Tasks;
using FilmBibliothek.Services;
using Xunit;

namespace FilmBibliothek.Tests
{
    /// <summary>
    /// Runs against the TMDb stand-in that tests/run.sh starts and names in TMDB_BASE_URL.
    /// </summary>
    public class MovieApiServiceTests
    {
        /// <summary>
        /// xUnit creates a new class instance for each test, so every test gets its own service.
        /// </summary>
        private readonly MovieApiService _api = new MovieApiService();

        [Fact]
        public async Task SearchReturnsFilmsAndSeriesButNoPeople()
        {
            var results = await _api.SearchMoviesAndSeriesAsync("berlin");

            Assert.Equal(new[] { "Babylon Berlin (tv)", "Der Himmel über Berlin (movie)" },
                results.Select(r => $"{r.DisplayTitle} ({r.MediaType})").OrderBy(t => t));
            // A whitespace-only query gives an empty result rather than an error.
            Assert.Empty(await _api.SearchMoviesAndSeriesAsync("  "));
        }

        [Fact]
        public async Task FilmDetailsTakeTheDirectorAndTheFirstFiveCast()
        {
            // The second argument chooses a film lookup (false) or a series lookup (true).
            var details = await _api.GetDetailsAsync("387", false);

            Assert.False(details.IsSeries);
            Assert.Equal("Das Boot", details.DisplayTitle);
            Assert.Equal("1981", details.Year);
            Assert.Equal("149 min", details.RuntimeString);
            Assert.Equal("Drama, Kriegsfilm, Abenteuer", details.GenreString);
            Assert.Equal("Wolfgang Petersen", details.DirectorString);
            // The director is excluded, and only the first five cast names are joined with ", ".
            Assert.Equal("Jürgen Prochnow, Herbert Grönemeyer, Klaus Wennemann, Hubertus Bengsch, Martin Semmelrogge", details.CastString);
        }

        [Fact]
        public async Task SeriesDetailsFallBackToEpisodeRuntimeAndExecutiveProducer()
        {
            var details = await _api.GetDetailsAsync("68421", true);

            Assert.True(details.IsSeries);
            Assert.Equal("Babylon Berlin", details.DisplayTitle);
            Assert.Equal("2017", details.Year);
            Assert.Equal(4, details.NumberOfSeasons);
            // With no film runtime, a series takes its runtime from the episode runtime, here 45,
            // and its director from an executive producer.
            Assert.Equal(45, details.FinalRuntime);
            Assert.Equal("Stefan Arndt", details.DirectorString);
        }

        [Fact]
        public async Task UnknownIdGivesNull()
        {
            // 70523 is a series, so there is no film of that id.
            Assert.Null(await _api.GetDetailsAsync("70523", false));
        }
    }
}
