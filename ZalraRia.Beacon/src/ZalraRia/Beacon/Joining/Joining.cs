/*
 * Pure decision helpers for auto-join and reconnect. AutoJoinRules turns settings, launch
 * arguments and the server list into an AutoJoinDecision and picks a character index.
 * AutoJoinCountdown counts down to a join that can be cancelled. ReconnectRules decides whether
 * and when to retry after a disconnect. JoinCard builds the lines shown during a countdown or a
 * reconnect wait as keys plus arguments. None of these types reach the network; callers pass in
 * state and act on the values returned.
 */
namespace ZalraRia.Beacon.Joining;

/// <summary>
/// Pairs the reason auto-join is skipped with the server to join; Decide sets Target only when Skip
/// is None.
/// </summary>
public readonly struct AutoJoinDecision
{
    public AutoJoinDecision(AutoJoinSkip skip, Servers.ServerEntry? target)
    {
        Skip = skip;
        Target = target;
    }

    public AutoJoinSkip Skip { get; }

    public Servers.ServerEntry? Target { get; }
}

public static class AutoJoinRules
{
    /// <summary>
    /// The checks run in a fixed order (disabled, launch-time connect, earlier run, server lookup),
    /// and the first match wins; enabled with launchedWithConnect and alreadyRan both true reports
    /// LaunchConnect. A null list throws even when auto-join is disabled.
    /// </summary>
    public static AutoJoinDecision Decide(
        bool enabled,
        string? serverName,
        Servers.ServerList list,
        bool launchedWithConnect,
        bool alreadyRan)
    {
        if (list == null)
        {
            throw new ArgumentNullException(nameof(list));
        }

        if (!enabled)
        {
            return new(AutoJoinSkip.Disabled, null);
        }

        if (launchedWithConnect)
        {
            return new(AutoJoinSkip.LaunchConnect, null);
        }

        if (alreadyRan)
        {
            return new(AutoJoinSkip.AlreadyRan, null);
        }

        // A null or whitespace-only name means no server was named, so the list's default is used,
        // and NoServer is reported if there is none.
        var wanted = (serverName ?? "").Trim();
        if (wanted.Length == 0)
        {
            var preferred = list.Default;
            return preferred == null
                ? new(AutoJoinSkip.NoServer, null)
                : new(AutoJoinSkip.None, preferred);
        }

        // A named server the list cannot find is reported as UnknownServer rather than falling
        // back to the default.
        var target = list.FindByName(wanted);
        return target == null
            ? new(AutoJoinSkip.UnknownServer, null)
            : new(AutoJoinSkip.None, target);
    }

    /// <summary>
    /// Reports whether the launch arguments already ask for a connection, so auto-join can step
    /// aside; flags are matched exactly and case-sensitively.
    /// </summary>
    public static bool LaunchJoins(IReadOnlyList<string> args)
    {
        if (args == null)
        {
            throw new ArgumentNullException(nameof(args));
        }

        // The bound i + 1 < Count counts a flag only when a value follows it: ["+connect", "x"]
        // returns true, while ["+connect"] alone, or any flag in last position, returns false.
        for (var i = 0; i + 1 < args.Count; i++)
        {
            var flag = args[i];
            if (flag is "+connect" or "+connect_lobby" or "-joinserverwithcharacter"
                or "-joincode")
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Returns an index into names, or -1 when names is empty or a non-blank wanted matches
    /// nothing. A blank wanted keeps selected when it is a valid index and otherwise picks 0;
    /// selected 5 with three names gives 0.
    /// </summary>
    public static int PickCharacter(
        IReadOnlyList<string> names,
        IReadOnlyList<string> files,
        string? wanted,
        int selected)
    {
        if (names == null)
        {
            throw new ArgumentNullException(nameof(names));
        }

        if (files == null)
        {
            throw new ArgumentNullException(nameof(files));
        }

        if (names.Count == 0)
        {
            return -1;
        }

        var search = (wanted ?? "").Trim();
        if (search.Length == 0)
        {
            return selected >= 0 && selected < names.Count ? selected : 0;
        }

        // Display names are tried first, trimmed and case-insensitive, so a name match wins over a
        // file match at a lower index.
        for (var i = 0; i < names.Count; i++)
        {
            if (string.Equals((names[i] ?? "").Trim(), search,
                    StringComparison.OrdinalIgnoreCase))
            {
                return i;
            }
        }

        // File names are the second chance; the loop also stops at names.Count, so a longer files
        // list can never yield an index outside names.
        for (var i = 0; i < files.Count && i < names.Count; i++)
        {
            if (string.Equals((files[i] ?? "").Trim(), search,
                    StringComparison.OrdinalIgnoreCase))
            {
                return i;
            }
        }

        return -1;
    }
}

/// <summary>
/// The display is a ceiling: a countdown still shows three at 2.4 seconds.
/// </summary>
public sealed class AutoJoinCountdown
{
    /// <summary>
    /// Upper bound applied by the constructor; a request for 45 seconds counts from 30.
    /// </summary>
    public const int MaxSeconds = 30;

    /// <summary>
    /// Kept as a float so fractional frame times add up; it can drop below zero on the last Tick.
    /// </summary>
    private float remaining;
    private CountdownState state;

    /// <summary>
    /// Clamps to 0..MaxSeconds, so a negative request starts at 0, and the first Tick while
    /// counting switches to Join.
    /// </summary>
    public AutoJoinCountdown(int seconds)
    {
        remaining = Math.Max(0, Math.Min(MaxSeconds, seconds));
    }

    /// <summary>
    /// Negative remaining time is shown as 0 rather than as a negative count.
    /// </summary>
    public int SecondsShown => (int)Math.Ceiling(Math.Max(0f, remaining));

    public CountdownState State => state;

    /// <summary>
    /// Advances only while Counting; Join and Cancelled are returned unchanged by later ticks.
    /// Negative deltas count as zero, so the timer never runs backwards. With 1.0 left, ticks of
    /// 0.6 and 0.5 leave 0.4 and then -0.1, and the second tick returns Join.
    /// </summary>
    public CountdownState Tick(float deltaSeconds)
    {
        if (state != CountdownState.Counting)
        {
            return state;
        }

        remaining -= Math.Max(0f, deltaSeconds);
        if (remaining <= 0f)
        {
            state = CountdownState.Join;
        }

        return state;
    }

    /// <summary>
    /// Only a running countdown can be cancelled; once Join is reached it stays.
    /// </summary>
    public void Cancel()
    {
        if (state == CountdownState.Counting)
        {
            state = CountdownState.Cancelled;
        }
    }
}

public static class ReconnectRules
{
    /// <summary>
    /// Range that Decide clamps the caller's maxAttempts into.
    /// </summary>
    public const int MinAttempts = 1;
    public const int MaxAttempts = 10;

    /// <summary>
    /// Server locks are final. Only an unexpected drop is retried, within
    /// its hard cap.
    /// </summary>
    public static ReconnectDecision Decide(
        bool enabled,
        bool lockedByServer,
        DisconnectKind kind,
        int attemptsSoFar,
        int maxAttempts)
    {
        if (!enabled)
        {
            return ReconnectDecision.Off;
        }

        if (lockedByServer)
        {
            return ReconnectDecision.Locked;
        }

        // Any kind other than Unexpected is never retried, whatever the attempt count.
        if (kind != DisconnectKind.Unexpected)
        {
            return ReconnectDecision.NotAfterThis;
        }

        // maxAttempts 0 still allows one attempt and 50 allows ten; attemptsSoFar counts attempts
        // already made, so with a cap of 3 the values 0, 1 and 2 retry and 3 stops.
        var cap = Math.Max(MinAttempts, Math.Min(MaxAttempts, maxAttempts));
        return attemptsSoFar < cap
            ? ReconnectDecision.Retry
            : ReconnectDecision.OutOfAttempts;
    }

    /// <summary>5, 10, 20, 40 seconds, then every 60.</summary>
    public static int DelaySeconds(int attemptIndex)
    {
        // Zero and negative indexes both get the first delay.
        if (attemptIndex <= 0)
        {
            return 5;
        }

        // Doubles from 5 by shifting: index 1 gives 10, 2 gives 20 and 3 gives 40. From 4 on the
        // delay stays at 60, which also keeps the shift from overflowing for large indexes.
        return attemptIndex < 4 ? 5 << attemptIndex : 60;
    }
}

/// <summary>
/// A localization key with the values to format into it, exposed through a read-only wrapper.
/// </summary>
public readonly struct CardLine
{
    public CardLine(string key, params object[] arguments)
    {
        Key = key;
        // A null params array becomes an empty list, so Arguments is never null on a constructed
        // line.
        Arguments = Array.AsReadOnly(arguments ?? []);
    }

    public string Key { get; }

    public IReadOnlyList<object> Arguments { get; }
}

/// <summary>
/// The keys and argument counts here match the CardAutoJoin (2), CardReconnect (3) and
/// CardCancelHint (0) entries of BeaconTextKeys.All.
/// </summary>
public static class JoinCard
{
    /// <summary>
    /// A null server name becomes empty and negative seconds become 0.
    /// </summary>
    public static IReadOnlyList<CardLine> Countdown(string serverName, int seconds) =>
    [
        new("card_autojoin", serverName ?? "", Math.Max(0, seconds)),
        new("card_cancel_hint")
    ];

    /// <summary>
    /// attempt and limit pass through as given; only seconds is clamped at 0.
    /// </summary>
    public static IReadOnlyList<CardLine> Reconnect(int attempt, int limit, int seconds) =>
    [
        new("card_reconnect", attempt, limit, Math.Max(0, seconds)),
        new("card_cancel_hint")
    ];
}
