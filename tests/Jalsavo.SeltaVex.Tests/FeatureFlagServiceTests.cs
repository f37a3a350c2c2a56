/*
 * Checks that FeatureFlagService keeps flag states in a file inside a settings folder and that a
 * new instance rebuilds them from that file. Only names passed in as known flags are honoured.
 * Each test gets a Guid-named folder, and xUnit calls Dispose after every test to remove it.
 */
using Jalsavo.SeltaVex.Services.FeatureFlags;

namespace Jalsavo.SeltaVex.Tests;

public class FeatureFlagServiceTests : IDisposable
{
    private static readonly string[] _flags = ["Cie", "AiChat", "Ometrix"];
    private readonly string _settings = Path.Combine(Path.GetTempPath(), "feature-flags-" + Guid.NewGuid());

    public void Dispose()
    {
        if (Directory.Exists(_settings))
            Directory.Delete(_settings, true);
    }

    [Fact]
    public void A_switched_flag_is_saved_and_read_back_by_the_next_start()
    {
        var service = new FeatureFlagService(_settings, _flags);
        Assert.False(service.IsEnabled("Ometrix"));

        service.SetEnabled("Ometrix", true);
        service.SetEnabled("Cie", true);
        // Switching Cie on and then off checks that the saved file holds the last state, not the
        // first.
        service.SetEnabled("Cie", false);

        var restarted = new FeatureFlagService(_settings, _flags);
        // GetFeatures returns the known flags in the order they were given.
        Assert.Equal(_flags, restarted.GetFeatures());
        Assert.True(restarted.IsEnabled("Ometrix"));
        Assert.False(restarted.IsEnabled("Cie"));
    }

    [Fact]
    public void Unknown_flags_stay_off_whether_switched_or_found_in_the_file()
    {
        Directory.CreateDirectory(_settings);
        // The name comes from the service's own constant, so the test writes the file the service
        // reads. Retired is in the file but is not a known flag.
        File.WriteAllText(Path.Combine(_settings, FeatureFlagService.FileName), """{ "Retired": true, "AiChat": true }""");

        var service = new FeatureFlagService(_settings, _flags);
        service.SetEnabled("Bogus", true);

        Assert.True(service.IsEnabled("AiChat"));
        Assert.False(service.IsEnabled("Retired"));
        Assert.False(service.IsEnabled("Bogus"));
    }

    [Fact]
    public void A_damaged_file_leaves_every_flag_off()
    {
        Directory.CreateDirectory(_settings);
        // The file is not valid JSON, so the constructor must cope with it rather than throw.
        File.WriteAllText(Path.Combine(_settings, FeatureFlagService.FileName), "{ not json");

        var service = new FeatureFlagService(_settings, _flags);

        Assert.All(_flags, flag => Assert.False(service.IsEnabled(flag)));
    }
}
