/*
 * Point-in-time view of active and queued effect instances, stamped with when it was taken.
 */
using System;
using System.Collections.Generic;

namespace Beacon.Core;

public sealed record LiveEffectsSnapshot(
    IReadOnlyList<LiveEffectInstance> Active,
    IReadOnlyList<LiveEffectInstance> Queued,
    DateTimeOffset CapturedAt);
