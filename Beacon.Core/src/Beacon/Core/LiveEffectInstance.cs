/*
 * Immutable record of one scheduled effect, combining its timing, layer names, public payload and
 * current status.
 */
using System;
using System.Collections.Generic;

namespace Beacon.Core;

public sealed record LiveEffectInstance(
    Guid InstanceId,
    LiveEffectId EffectId,
    DateTimeOffset StartedAt,
    DateTimeOffset EndsAt,
    int Priority,
    bool Exclusive,
    IReadOnlyList<string> Layers,
    PublicEffectPayload Payload,
    LiveEffectStatus Status);
