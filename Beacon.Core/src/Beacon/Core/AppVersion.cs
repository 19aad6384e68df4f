/*
 * Parses and orders strict major.minor.patch version strings as a value type. TryParse rejects the
 * whole input rather than keeping partial numbers, CompareTo ranks versions numerically, and
 * ToString writes them back in the same dotted form.
 */
using System.Linq;

namespace Beacon.Core;

/// <summary>
/// The app's release version. Strict three-part numeric only; anything else
/// is rejected rather than half-parsed.
/// </summary>
public readonly record struct AppVersion(int Major, int Minor, int Patch) : IComparable<AppVersion>
{
    public static bool TryParse(string? text, out AppVersion version)
    {
        version = default;
        if (string.IsNullOrWhiteSpace(text))
        {
            return false;
        }

        var parts = text.Trim().Split('.');
        if (parts.Length != 3)
        {
            return false;
        }

        var numbers = new int[3];
        for (var i = 0; i < 3; i++)
        {
            // Nine ASCII digits always fit in an int, so int.Parse cannot overflow here; signs,
            // spaces and non-ASCII digits fail, so "1.-2.3" returns false.
            if (parts[i].Length is 0 or > 9 || !parts[i].All(char.IsAsciiDigit))
            {
                return false;
            }

            numbers[i] = int.Parse(parts[i]);
        }

        version = new AppVersion(numbers[0], numbers[1], numbers[2]);
        return true;
    }

    public int CompareTo(AppVersion other)
    {
        var byMajor = Major.CompareTo(other.Major);
        if (byMajor != 0)
        {
            return byMajor;
        }

        var byMinor = Minor.CompareTo(other.Minor);
        return byMinor != 0 ? byMinor : Patch.CompareTo(other.Patch);
    }

    public override string ToString() => $"{Major}.{Minor}.{Patch}";
}
