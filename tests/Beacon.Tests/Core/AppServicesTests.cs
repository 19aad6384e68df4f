/*
 * Pins down the rules of the core services: when an update prompt reappears, how companion access
 * pairs devices by a one-time code and authorizes their tokens, how a creator workspace is chosen
 * and duplicate viewer profiles are merged, and the exact text of support diagnostics. The
 * companion tests drive expiry by moving a shared TestClock forward instead of waiting. xUnit
 * builds a fresh class instance per test, so each test's clock starts at Now.
 */
using Beacon.Core;
using Xunit;
using static Beacon.Tests.Core.CoreTestData;

namespace Beacon.Tests.Core;

public sealed class AppServicesTests
{
    private readonly TestClock clock = new(Now);
    /// <summary>
    /// Today is the UTC calendar date of Now, the day that update-prompt records are stamped with.
    /// </summary>
    private static readonly DateOnly Today = DateOnly.FromDateTime(Now.UtcDateTime);

    [Fact]
    public void Update_prompt_shows_once_per_version_per_day()
    {
        var available = new AppVersion(1, 4, 2);
        // The record kept after showing a prompt holds the version as text and the day it was
        // shown.
        var offered = UpdatePromptPolicy.Offered(available, Today);
        Assert.Equal(new UpdatePromptRecord("1.4.2", Today), offered);
        // With no record there is a prompt. The same version on the same day gives none, but a
        // newer patch (1.4.3) or the next day prompts again.
        Assert.True(UpdatePromptPolicy.ShouldPrompt(null, available, Today));
        Assert.False(UpdatePromptPolicy.ShouldPrompt(offered, available, Today));
        Assert.True(UpdatePromptPolicy.ShouldPrompt(offered, new AppVersion(1, 4, 3), Today));
        Assert.True(UpdatePromptPolicy.ShouldPrompt(offered, available, Today.AddDays(1)));
    }

    [Fact]
    public void Companion_pairs_a_device_with_the_right_code_and_authorizes_its_token()
    {
        var access = new CompanionAccess(clock);
        var creator = Guid.NewGuid();
        // Before Start no pairing is open, so any code is refused.
        Assert.Null(access.Pair("code", "Phone"));
        var code = access.Start(creator);
        // 64 uppercase hex digits, which is 32 bytes of code.
        Assert.Matches("^[0-9A-F]{64}$", code);

        Assert.Null(access.Pair("ABC123", "Phone"));
        // The trailing newline and tab are dropped from the device name, and the device expires 8
        // hours after pairing.
        var (token, device) = access.Pair(code, "Phone\n\t")!.Value;
        Assert.Equal(("Phone", Now.AddHours(8)), (device.Name, device.ExpiresAt));
        Assert.Equal(creator, access.Authorize(token));
        // Tokens must match exactly, so a lowercased copy is refused.
        Assert.Null(access.Authorize(token.ToLowerInvariant()));
        Assert.Null(access.Authorize(null));
        // A code pairs one device only, and the failed second attempt adds nothing to Devices.
        Assert.Null(access.Pair(code, "Second"));
        Assert.Equal([device], access.Devices);
    }

    [Fact]
    public void Companion_code_expires_after_two_minutes_and_renewal_voids_the_old_one()
    {
        var access = new CompanionAccess(clock);
        var first = access.Start(Guid.NewGuid());
        // Renewing issues a new code and voids the earlier one.
        var second = access.RenewPairing();
        Assert.Null(access.Pair(first, "Old"));
        // At exactly two minutes the code is already refused.
        clock.Now = clock.Now.AddMinutes(2);
        Assert.Null(access.Pair(second, "Late"));
        Assert.NotNull(access.Pair(access.RenewPairing(), "Fresh"));
    }

    [Fact]
    public void Companion_tokens_end_with_device_expiry_revoke_restart_and_stop()
    {
        var access = new CompanionAccess(clock);
        var creator = Guid.NewGuid();
        access.Start(creator);
        var (phone, phoneDevice) = access.Pair(access.RenewPairing(), "Phone")!.Value;
        clock.Now = clock.Now.AddHours(4);
        // The phone expires at Now+8h and the tablet, paired at Now+4h, expires at Now+12h.
        var (tablet, _) = access.Pair(access.RenewPairing(), "Tablet")!.Value;
        access.Revoke(phoneDevice.Id);
        Assert.Null(access.Authorize(phone));
        Assert.Equal(creator, access.Authorize(tablet));
        // The clock now sits exactly at the tablet's expiry, which already counts as expired, and
        // expired devices leave the Devices list.
        clock.Now = clock.Now.AddHours(8);
        Assert.Null(access.Authorize(tablet));
        Assert.Empty(access.Devices);

        var (kept, _) = access.Pair(access.RenewPairing(), "Phone")!.Value;
        // Starting again, even for another creator, voids the tokens issued before.
        access.Start(Guid.NewGuid());
        Assert.Null(access.Authorize(kept));
        access.Stop();
        Assert.False(access.Enabled);
        Assert.Throws<InvalidOperationException>(() => access.RenewPairing());
    }

    [Fact]
    public void Companion_caps_devices_at_eight_without_consuming_the_code()
    {
        var access = new CompanionAccess(clock);
        access.Start(Guid.NewGuid());
        // Each of the eight devices is paired with its own fresh code.
        var devices = Enumerable.Range(0, 8).Select(i => access.Pair(access.RenewPairing(), "D" + i)!.Value.Device).ToArray();
        var code = access.RenewPairing();
        // The ninth device is refused while eight are held, but the code stays valid and pairs
        // once a slot is freed by Revoke.
        Assert.Null(access.Pair(code, "Ninth"));
        access.Revoke(devices[0].Id);
        Assert.Equal("Ninth", access.Pair(code, "Ninth")!.Value.Device.Name);
    }

    [Fact]
    public void Ownership_chooses_a_workspace_reconciles_and_consolidates_only_real_stable_ids()
    {
        var older = new CreatorAccount { DisplayName = "Older", StablePlatformAccountId = "tt-1", CreatedAt = Now.AddDays(-20) };
        var plain = new CreatorAccount { DisplayName = "Plain", CreatedAt = Now.AddDays(-5) };
        var storied = new CreatorAccount { DisplayName = "Storied", StablePlatformAccountId = "tt-2", CreatedAt = Now.AddDays(-1) };
        // With every count at 0 Plain is picked, and a count of 2 for Storied picks Storied. Once
        // an account has kind Workspace it is picked despite the counts.
        Assert.Equal("Plain", CreatorOwnershipRules.ChooseWorkspace([older, plain, storied], _ => 0)!.DisplayName);
        Assert.Equal("Storied", CreatorOwnershipRules.ChooseWorkspace([older, plain, storied], id => id == storied.Id ? 2 : 0)!.DisplayName);
        older.Kind = CreatorAccountKind.Workspace;
        Assert.Same(older, CreatorOwnershipRules.ChooseWorkspace([older, plain, storied], id => id == storied.Id ? 2 : 0));
        plain.Kind = CreatorAccountKind.Workspace;
        Assert.Same(plain, CreatorOwnershipRules.ChooseWorkspace([older, plain, storied], id => id == storied.Id ? 2 : 0));
        // An empty list gives no workspace.
        Assert.Null(CreatorOwnershipRules.ChooseWorkspace([], _ => 0));

        var canonical = new ViewerProfile { Platform = Platform.TikTok, StablePlatformViewerId = " 123 ", FirstSeenAt = Now.AddDays(-3), LastSeenAt = Now.AddDays(-1), TotalSessionsSeen = 2, TotalCommentsObserved = 10 };
        var duplicate = new ViewerProfile { Platform = Platform.TikTok, StablePlatformViewerId = "123", FirstSeenAt = Now.AddDays(-9), LastSeenAt = Now, TotalSessionsSeen = 3, TotalCommentsObserved = 4 };
        // The merged values are the earlier first-seen (-9 days), the later last-seen (Now), 2+3=5
        // sessions and 10+4=14 comments.
        Assert.Equal((Now.AddDays(-9), Now, 5, 14), CreatorOwnershipRules.Reconcile(canonical, duplicate));
        // " 123 " and "123" are treated as the same id.
        Assert.True(CreatorOwnershipRules.CanConsolidate(canonical, duplicate));
    }

    /// <summary>
    /// Each row is refused for one reason: another platform, an id starting with "username:", an
    /// empty id, or ids differing only in case.
    /// </summary>
    [Theory]
    [InlineData("123", "123", Platform.Twitch)]
    [InlineData(" username:sam", "username:sam", Platform.TikTok)]
    [InlineData("", "", Platform.TikTok)]
    [InlineData("ABC", "abc", Platform.TikTok)]
    public void Ownership_refuses_to_consolidate_other_platforms_usernames_and_ids_that_differ(string left, string right, Platform rightPlatform)
    {
        var a = new ViewerProfile { Platform = Platform.TikTok, StablePlatformViewerId = left };
        var b = new ViewerProfile { Platform = rightPlatform, StablePlatformViewerId = right };
        Assert.False(CreatorOwnershipRules.CanConsolidate(a, b));
        // A profile is never consolidated with itself, even when its id would qualify.
        Assert.False(CreatorOwnershipRules.CanConsolidate(a, a));
    }

    [Fact]
    public void Support_diagnostics_list_only_the_six_labelled_facts()
    {
        // The output is six lines joined by Environment.NewLine, in this order, and true is shown
        // as "yes".
        var text = SupportDiagnostics.Compose(new SupportDiagnosticsFacts("1.4.2", "tikfinity", "Connected", true, "Windows 11", "x64"));
        Assert.Equal(["WelriTia: 1.4.2", "Live source: tikfinity", "Connection: Connected", "Events received: yes", "Windows: Windows 11", "Architecture: x64"],
            text.Split(Environment.NewLine));
        Assert.Contains("Events received: no", SupportDiagnostics.Compose(new SupportDiagnosticsFacts("1.4.2", "twitch", "Offline", false, "Windows 10", "arm64")));
    }
}
