using System.Text.Json;
using Beacon.Core;
using Xunit;

namespace Beacon.Tests.Core;

public sealed class HudPlacementTests
{
    // A 1920x1040 primary work area with a 2560x1400 monitor to its right.
    private static readonly MonitorWorkArea[] Monitors =
        [new("A", 0, 0, 1920, 1040, IsPrimary: true), new("B", 1920, 0, 2560, 1400)];

    /// <summary>The settings store a caller hands in: keeps the saved settings as JSON, as a file would.</summary>
    private sealed class JsonHudSettingsStore : IViewerHudSettingsStore
    {
        /// <summary>
        /// Deserializing "{}" yields the default settings, so a load before any save behaves like a
        /// fresh store.
        /// </summary>
        private string json = "{}";
        public Task<ViewerHudSettings> LoadAsync(CancellationToken cancellationToken = default) =>
            Task.FromResult(JsonSerializer.Deserialize<ViewerHudSettings>(json)!);
        public Task SaveAsync(ViewerHudSettings settings, CancellationToken cancellationToken = default)
        {
            // Saving goes through JSON, so only properties that survive serialization come back on
            // load.
            json = JsonSerializer.Serialize(settings);
            return Task.CompletedTask;
        }
    }

    /// <summary>
    /// Row 1 shows the monitor id is matched ignoring case: 4004 = 1920 + 2560 - 380 - 96, because
    /// safe mode turns the 24 margin on B into 96. Row 2 shows an unknown monitor falls back to
    /// primary A and is flagged recovered: 770 = (1920 - 380) / 2 and 777.6 = 1040 - 200 - 62.4.
    /// With safe mode off, the margins are used as given.
    /// </summary>
    [Theory]
    [InlineData(OverlayAnchor.TopRight, "b", 24, 24, true, 4004, 72, "B", false)]
    [InlineData(OverlayAnchor.BottomCenter, "gone", 24, 24, true, 770, 777.6, "A", true)]
    [InlineData(OverlayAnchor.TopLeft, "A", 10, 0, true, 96, 62.4, "A", false)]
    [InlineData(OverlayAnchor.TopLeft, "A", 10, 0, false, 10, 0, "A", false)]
    public void OverlayPlacement_anchors_the_card_inside_the_chosen_monitor(OverlayAnchor anchor, string monitor, double h, double v,
        bool safe, double left, double top, string placedOn, bool recovered)
    {
        var settings = new OverlaySettings { Anchor = anchor, MonitorId = monitor, HorizontalMargin = h, VerticalMargin = v, SafePlacementMode = safe };
        var placement = new OverlayPlacementService().Resolve(settings, Monitors, 380, 200);
        Assert.Equal((left, top, placedOn, recovered), (placement.Left, placement.Top, placement.MonitorId, placement.WasRecovered));
        // The position key is the monitor id plus its work-area size.
        Assert.Equal(placedOn == "A" ? "A:1920x1040" : "B:2560x1400", placement.PositionKey);
    }

    [Fact]
    public void OverlayPlacement_uses_the_custom_position_for_this_monitor_and_pulls_it_back_on_screen()
    {
        var service = new OverlayPlacementService();
        var settings = new OverlaySettings { Anchor = OverlayAnchor.Custom, MonitorId = "A", Left = 1800, Top = 50 };
        // 1540 = 1920 - 380 pulls the custom left back so the 380-wide card fits on A.
        Assert.Equal(new OverlayPlacement(1540, 50, "A", "A:1920x1040", true), service.Resolve(settings, Monitors, 380, 200));

        // A position saved under the monitor's key takes precedence over Left and Top.
        settings.Positions["A:1920x1040"] = new OverlayPosition(300, 400);
        Assert.Equal(new OverlayPlacement(300, 400, "A", "A:1920x1040", false), service.Resolve(settings, Monitors, 380, 200));
        // Unlike HudPlacementRecovery, this service throws when given no monitors.
        Assert.Throws<ArgumentException>(() => service.Resolve(settings, [], 380, 200));
    }

    /// <summary>
    /// Row 2 spans both monitors, 220 pixels on A against 140 on B, so it stays on A. Row 3
    /// overhangs A's bottom but is still reachable, so it is not moved.
    /// </summary>
    [Theory]
    [InlineData(2000, 100, 500, "B")]
    [InlineData(1700, 100, 500, "A")]
    [InlineData(100, 900, 1200, "A")]
    public void Recovery_keeps_a_reachable_window_on_the_monitor_it_covers_most(double left, double top, double height, string monitor)
    {
        Assert.Equal(new HudPlacementDecision(left, top, monitor, false),
            HudPlacementRecovery.Resolve(new HudWindowRect(left, top, 360, height), Monitors));
    }

    /// <summary>
    /// Row 2 covers 120 pixels of A and 240 of B, so it moves onto B with top clamped to 0. A NaN
    /// left goes to the safe point 80,80 on the primary monitor.
    /// </summary>
    [Theory]
    [InlineData(5000, 100, 360, 1560, 100, "A")]
    [InlineData(1800, -30, 360, 1920, 0, "B")]
    [InlineData(-3000, 2000, 2500, -2404, 540, "A")]
    [InlineData(double.NaN, 100, 0, 80, 80, "A")]
    public void Recovery_brings_an_unreachable_window_back(double left, double top, double width, double newLeft, double newTop, string monitor)
    {
        Assert.Equal(new HudPlacementDecision(newLeft, newTop, monitor, true),
            HudPlacementRecovery.Resolve(new HudWindowRect(left, top, width, 500), Monitors));
    }

    [Fact]
    public void Recovery_without_monitors_falls_back_to_the_safe_point() =>
        Assert.Equal(new HudPlacementDecision(80, 80, "Primary", true), HudPlacementRecovery.Resolve(new HudWindowRect(2000, 100, 360, 500), []));

    [Fact]
    public async Task HudPlacement_restores_the_position_saved_for_the_monitor_and_scale()
    {
        var store = new JsonHudSettingsStore();
        var settings = new ViewerHudSettings { MonitorId = "B", Anchor = OverlayAnchor.Custom };
        // The key adds the scale with two decimals to the monitor id and size.
        var key = ViewerHudPlacementService.Key(Monitors[1], 1.25);
        Assert.Equal("B:2560x1400:1.25", key);
        ViewerHudPlacementService.ApplyPlacement(settings, key, new HudWindowPlacement(3000, 600, 400, 520, 500, 650, 1.25), "B");
        await store.SaveAsync(settings);

        var loaded = await store.LoadAsync();
        var service = new ViewerHudPlacementService();
        Assert.Equal(new OverlayPlacement(3000, 600, "B", "B:2560x1400", false), service.Resolve(loaded, Monitors, 1.25));
        // At scale 1.5 there is no placement saved for that key, so the window is recovered to
        // 1920,80 on B.
        Assert.Equal(new OverlayPlacement(1920, 80, "B", "B:2560x1400", true), service.Resolve(loaded, Monitors, 1.5));

        ViewerHudPlacementService.ApplyPlacement(loaded, key, new HudWindowPlacement(4400, 1200, 400, 520, 500, 650, 1.25), "B");
        // A 400x520 window at 4400,1200 would overrun B, so it is pulled to 4080 = 4480 - 400 and
        // 880 = 1400 - 520.
        Assert.Equal(new OverlayPlacement(4080, 880, "B", "B:2560x1400", true), service.Resolve(loaded, Monitors, 1.25));
        // An unknown monitor falls back to primary A at the safe point 80,80.
        loaded.MonitorId = "C";
        Assert.Equal(new OverlayPlacement(80, 80, "A", "A:1920x1040", true), service.Resolve(loaded, Monitors, 1.25));
    }

    [Fact]
    public void HudPlacement_keys_round_the_resolution_and_carry_forward_onto_older_settings()
    {
        // A width of 1919.6 rounds to 1920, and a NaN scale is keyed as 1.00.
        Assert.Equal("X:1920x1080:1.00", ViewerHudPlacementService.Key(new MonitorWorkArea("X", 0, 0, 1919.6, 1080), double.NaN));

        var latest = ViewerHudPlacementService.ApplyPlacement(new ViewerHudSettings(), "B:2560x1400:1.25",
            new HudWindowPlacement(3000, 600, 400, 520, 500, 650, 1.25), "B");
        var older = ViewerHudPlacementService.CarryPlacementForward(latest, new ViewerHudSettings());
        Assert.Equal((400d, 520d, "B", 3000d), (older.Width, older.Height, older.MonitorId, older.Placements["B:2560x1400:1.25"].Left));
    }
}
