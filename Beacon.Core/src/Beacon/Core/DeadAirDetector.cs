/*
 * Speech timestamps from Speech feed ShouldCue, which compares silence and time since the last cue
 * against spans the caller supplies. Start must come first, because nothing is recorded or cued
 * until it sets the active flag.
 */
namespace Beacon.Core;

// Detects silence while active and tells when a cue is due, at most once per cooldown.
public sealed class DeadAirDetector
{
    private readonly TimeProvider _clock;
    private DateTimeOffset _lastSpeech;
    private DateTimeOffset _lastCue;
    private bool _active;

    public DeadAirDetector(TimeProvider? clock = null)
    {
        _clock = clock ?? TimeProvider.System;
        _lastCue = DateTimeOffset.MinValue;
    }

    public void Start() { _active = true; _lastSpeech = _clock.GetUtcNow(); _lastCue = DateTimeOffset.MinValue; }
    public void Stop() => _active = false;
    public void Speech() { if (_active) _lastSpeech = _clock.GetUtcNow(); }

    public bool ShouldCue(TimeSpan threshold, TimeSpan cooldown, bool microphoneMuted, bool pushToTalkActive)
    {
        if (!_active || microphoneMuted || pushToTalkActive) return false;
        var now = _clock.GetUtcNow();
        // Start resets _lastCue to MinValue, so the first check always clears the cooldown. With a
        // 30 s cooldown, a later cue is held back for 30 s.
        if (now - _lastSpeech < threshold || now - _lastCue < cooldown) return false;
        _lastCue = now;
        return true;
    }
}
