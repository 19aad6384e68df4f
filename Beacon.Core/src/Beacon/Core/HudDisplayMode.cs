/*
 * A one-member enum, so OverlayWindow is also its default value.
 */
namespace Beacon.Core;

public enum HudDisplayMode { OverlayWindow }
