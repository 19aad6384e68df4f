/*
 * Three routing outcomes. Direct is first, so it is the default.
 */
namespace Beacon.Core.Routing;

public enum TriageResult { Direct, NextMonth, TravelMode }
