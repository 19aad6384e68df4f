using System.Security.Cryptography;
using System.Text;

namespace Beacon.Core;

/// <summary>One authenticated companion device.</summary>
public sealed record CompanionDevice(string Id, string Name, DateTimeOffset ExpiresAt);

/// <summary>
/// The creator's live-session secret bookkeeping for the companion access front
/// door. Two credentials, nothing else: a short-lived hex pairing code that can
/// be renewed at any time, and the per-device tokens a paired phone keeps. Both
/// are stored only as hashes and vanish with the process or at Stop.
/// </summary>
public sealed class CompanionAccess
{
    /// <summary>
    /// Supplies every expiry check below, so a substituted clock drives code lifetime, device
    /// lifetime and pruning together.
    /// </summary>
    private readonly TimeProvider _clock;
    private readonly object _gate = new();
    /// <summary>
    /// Keyed by the hex SHA-256 of the device token, so a lookup needs the raw token and the map
    /// never holds it.
    /// </summary>
    private readonly Dictionary<string, (CompanionDevice Device, Guid Creator)> _sessions = new();
    private byte[]? _pairHash;
    private DateTimeOffset _pairExpiry;
    private Guid _creator;

    public CompanionAccess(TimeProvider? clock = null) => _clock = clock ?? TimeProvider.System;

    public bool Enabled { get; private set; }

    /// <summary>Turns the door on: fresh pairing code, no devices.</summary>
    public string Start(Guid creator)
    {
        lock (_gate)
        {
            // Clearing before the creator changes keeps a device paired under one creator from
            // authorizing for the next.
            _sessions.Clear();
            _creator = creator;
            Enabled = true;
            return RenewPairing();
        }
    }

    /// <summary>
    /// Issues a fresh, unused, 2-minute pairing code. Every call invalidates
    /// the previous code, which is what makes a once-seen code worthless.
    /// </summary>
    public string RenewPairing()
    {
        lock (_gate)
        {
            if (!Enabled)
                throw new InvalidOperationException("Companion is off.");
            var code = Token();
            _pairHash = Hash(code);
            // Each renewal restarts the two-minute window; a code renewed at 10:00 stops working
            // at 10:02.
            _pairExpiry = _clock.GetUtcNow().AddMinutes(2);
            return code;
        }
    }

    /// <summary>
    /// One-time exchange of a valid, unexpired code for a device token. The
    /// code is consumed on first use whatever name the caller typed.
    /// </summary>
    public (string Token, CompanionDevice Device)? Pair(string token, string name)
    {
        lock (_gate)
        {
            // Expired devices are pruned first so they do not count toward the eight-device cap
            // checked below.
            foreach (var key in _sessions
                .Where(x => x.Value.Device.ExpiresAt <= _clock.GetUtcNow()).Select(x => x.Key).ToArray())
                _sessions.Remove(key);
            // Any failure returns null without consuming the code, so a wrong guess or a full
            // device list leaves the current code usable until it expires.
            if (!Enabled || token.Length > 256 || _pairHash == null
                || _clock.GetUtcNow() >= _pairExpiry
                || !CryptographicOperations.FixedTimeEquals(_pairHash, Hash(token))
                || _sessions.Count >= 8)
                return null;
            // Cleared before the token is issued, so a second Pair with the same code fails even
            // within its window.
            _pairHash = null;
            var device = new CompanionDevice(Guid.NewGuid().ToString("N"),
                new string(name.Where(c => !char.IsControl(c)).Take(60).ToArray()),
                _clock.GetUtcNow().AddHours(8));
            var secret = Token();
            _sessions[Convert.ToHexString(Hash(secret))] = (device, _creator);
            return (secret, device);
        }
    }

    /// <summary>Resolves a bearer token to the creator it belongs to, or null.</summary>
    public Guid? Authorize(string? token)
    {
        lock (_gate)
        {
            // The 256-character cap bounds the hashing work for an oversized bearer value.
            if (!Enabled || token == null || token.Length > 256)
                return null;
            var key = Convert.ToHexString(Hash(token));
            if (!_sessions.TryGetValue(key, out var session))
                return null;
            // Expired entries are removed lazily here and in Pair, not on a timer.
            if (session.Device.ExpiresAt <= _clock.GetUtcNow())
            {
                _sessions.Remove(key);
                return null;
            }
            return session.Creator;
        }
    }

    /// <summary>Currently authorized devices, for the creator's per-device revoke.</summary>
    public IReadOnlyList<CompanionDevice> Devices
    {
        get
        {
            // Filters by expiry instead of pruning, so the getter never changes the map.
            lock (_gate)
                return _sessions.Values.Where(x => x.Device.ExpiresAt > _clock.GetUtcNow())
                    .Select(x => x.Device).ToArray();
        }
    }

    /// <summary>
    /// An unknown id is ignored; matching on Id removes every entry that carries it.
    /// </summary>
    public void Revoke(string id)
    {
        lock (_gate)
            foreach (var key in _sessions.Where(x => x.Value.Device.Id == id).Select(x => x.Key).ToArray())
                _sessions.Remove(key);
    }

    /// <summary>Closes the front door: enabled=false, everything that granted access is gone.</summary>
    public void Stop()
    {
        lock (_gate)
        {
            // Disabling without renewing leaves RenewPairing throwing until Start is called again.
            Enabled = false;
            _sessions.Clear();
            _pairHash = null;
            _creator = Guid.Empty;
        }
    }

    /// <summary>
    /// 32 random bytes give a 64-character uppercase hex string, well under the 256-character input
    /// cap.
    /// </summary>
    private static string Token() => Convert.ToHexString(RandomNumberGenerator.GetBytes(32));
    private static byte[] Hash(string token) => SHA256.HashData(Encoding.UTF8.GetBytes(token));
}
