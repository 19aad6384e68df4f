namespace Beacon.Core;

/// <summary>
/// Decides how a launch proceeds, depending on whether the build carries its
/// licence verification key.
/// </summary>
public static class LicenseEnforcement
{
    /// <summary>
    /// Shown when a build starts without its verification key. Such a build must
    /// fail closed rather than boot unverified.
    /// </summary>
    public const string MisconfiguredMessage =
        "WelriTia is missing its licence verification key and cannot start. "
        + "This build was packaged incorrectly.";

    /// <summary>Resolve how a launch with the given working state should proceed.</summary>
    public static EnforcementMode Resolve(bool hasVerificationKey, bool isDebugBuild, bool developmentBypassRequested)
    {
        // A present key always wins, whatever the debug or bypass flags say.
        if (hasVerificationKey)
        {
            return EnforcementMode.Enforced;
        }

        // Honoured only in a debug build; anything else falls through to the
        // fail-closed arm below.
        if (isDebugBuild && developmentBypassRequested)
        {
            return EnforcementMode.DevelopmentBypass;
        }

        // Reached for any release build without a key, and for a debug build that did not ask for
        // the bypass.
        return EnforcementMode.Misconfigured;
    }
}
