/*
 * A three-part version value (major, minor, revision), with each part held to 0–999, plus parsing,
 * ordering and carry-over increments. Parsing accepts one to three dot-separated integers and
 * fills missing parts with zero, so "1.2" gives 1.2.0, which prints as "001.002.000". Ordering
 * compares major, then minor, then revision. Increments carry upward when a part is at 999 and
 * reset the lower parts to zero.
 */
using System;
using System.Globalization;

namespace Obroren.Types
{
    public readonly struct VersionNumber : IComparable<VersionNumber>, IEquatable<VersionNumber>
    {
        /// <summary>
        /// First is 1.0.0 and Empty is 0.0.0, which is the same value as default(VersionNumber).
        /// </summary>
        private static readonly VersionNumber _first = new VersionNumber(1, 0, 0);
        private static readonly VersionNumber _empty = new VersionNumber(0, 0, 0);

#pragma warning disable IDE1006 // Naming Styles
        private readonly int _major;

        public int Major => _major;
        private readonly int _minor;

        public int Minor => _minor;
        private readonly int _revision;
        public int Revision => _revision;

        public VersionNumber(int major, int minor, int revision)
        {
            // The bounds keep each part within three digits, so ToString always yields fixed-width
            // text.
            if (major < 0 || major > 999) throw new ArgumentOutOfRangeException(nameof(major), "must be in range 0 - 999");
            if (minor < 0 || minor > 999) throw new ArgumentOutOfRangeException(nameof(minor), "must be in range 0 - 999");
            if (revision < 0 || revision > 999) throw new ArgumentOutOfRangeException(nameof(revision), "must be in range 0 - 999");

            _major = major;
            _minor = minor;
            _revision = revision;

        }

        public VersionNumber(string input)
        {
            // Unparseable text raises ArgumentOutOfRangeException rather than FormatException, the
            // same as Parse.
            if (!TryParse(input, out var tempVersionNumber)) throw new ArgumentOutOfRangeException(nameof(input), "Version number cannot be parsed.");
            _major = tempVersionNumber.Major;
            _minor = tempVersionNumber.Minor;
            _revision = tempVersionNumber.Revision;
        }

        /// <summary>
        /// Returns -1, 0 or 1 by applying the ordering operators.
        /// </summary>
        public int CompareTo(VersionNumber other)

        {
            if (this < other)
            {
                return -1;
            }
            if (this > other)
            {
                return 1;
            }
            return 0;

        }

        public bool Equals(VersionNumber other)
        {
            return this == other;
        }
#pragma warning restore IDE1006 // Naming Styles

        public bool IsEmpty() => _major == 0 && _minor == 0 && _revision == 0;

        public static VersionNumber First => _first;

        public static VersionNumber Empty => _empty;

        public static VersionNumber Parse(string input)
        {
            if (!TryParse(input, out VersionNumber versionNumber)) throw new ArgumentOutOfRangeException(nameof(input), "Version number cannot be parsed.");

            return versionNumber;
        }

        public static bool TryParse(string input, out VersionNumber versionNumber)
        {
            // The out value stays 0.0.0 whenever parsing fails.
            versionNumber = new VersionNumber(0, 0, 0);
            if (string.IsNullOrWhiteSpace(input))
            {
                return false;
            }
            string[] splittedInput = input.Split(".".ToCharArray());
            int minor = 0;
            int revision = 0;
            // int.TryParse uses the current culture and allows surrounding whitespace and a
            // leading sign, so " 2" and "+2" are accepted. "-1" parses but then fails the range
            // check.
            if (!int.TryParse(splittedInput[0], out int major))
            {
                return false;
            }
            if (major < 0 || major > 999)
            {
                return false;
            }
            if (splittedInput.Length > 1)
            {
                if (!int.TryParse(splittedInput[1], out minor))
                {
                    return false;
                }
                if (minor < 0 || minor > 999)
                {
                    return false;
                }
            }
            if (splittedInput.Length > 2)
            {
                if (!int.TryParse(splittedInput[2], out revision))
                {
                    return false;
                }
                if (revision < 0 || revision > 999)
                {
                    return false;
                }
            }
            versionNumber = new VersionNumber(major, minor, revision);
            return true;
        }

        /// <summary>
        /// Resets minor and revision, e.g. 1.4.7 becomes 2.0.0. At major 999 it throws.
        /// </summary>
        public VersionNumber IncrementMajor()
        {
            if (_major < 999)
            {
                return new VersionNumber(_major + 1, 0, 0);
            }
            throw new ArgumentOutOfRangeException("major version cannot be beyond 999");
        }

        /// <summary>
        /// At minor 999 it carries into major, e.g. 1.999.5 becomes 2.0.0. Otherwise the revision
        /// resets, e.g. 1.4.7 becomes 1.5.0.
        /// </summary>
        public VersionNumber IncrementMinor()
        {
            if (_minor >= 999)
            {
                return IncrementMajor();
            }
            return new VersionNumber(_major, _minor + 1, 0);
        }

        /// <summary>
        /// At revision 999 it carries into minor, e.g. 1.2.999 becomes 1.3.0 and 1.999.999 becomes
        /// 2.0.0.
        /// </summary>
        public VersionNumber IncrementRevision()
        {
            if (_revision >= 999)
            {
                return IncrementMinor();
            }
            return new VersionNumber(_major, _minor, _revision + 1);
        }

        public override bool Equals(object? obj)
        {
            if (!(obj is VersionNumber)) return false;
            VersionNumber x = (VersionNumber)obj;
            return this == x;
        }

        /// <summary>
        /// Static form of CompareTo with the same -1, 0 and 1 results. It fits a
        /// Comparison&lt;VersionNumber&gt; delegate, e.g. for List.Sort.
        /// </summary>
        public static int Comparison(VersionNumber x, VersionNumber y)
        {
            if (x < y) return -1;
            if (x == y) return 0;
            if (x > y) return 1;
            return 0;
        }

        /// <summary>
        /// Combines the same three parts that equality compares, so equal versions hash alike.
        /// </summary>
        public override int GetHashCode() => HashCode.Combine<int, int, int>(_major, _minor, _revision);

        /// <summary>
        /// Advances the revision with carry, exactly as IncrementRevision does.
        /// </summary>
        public static VersionNumber operator ++(VersionNumber versionNumber)
            => versionNumber.IncrementRevision();
        public static bool operator ==(VersionNumber x, VersionNumber y)
            => x.Major == y.Major && x.Minor == y.Minor && x.Revision == y.Revision;
        public static bool operator !=(VersionNumber x, VersionNumber y)
            => x.Major != y.Major || x.Minor != y.Minor || x.Revision != y.Revision;
        /// <summary>
        /// Major decides first, so 2.0.0 &gt; 1.999.999 even though its lower parts are smaller.
        /// </summary>
        public static bool operator >(VersionNumber x, VersionNumber y)
            => x.Major > y.Major || (x.Major == y.Major && x.Minor > y.Minor) || (x.Major == y.Major && x.Minor == y.Minor && x.Revision > y.Revision);
        public static bool operator <(VersionNumber x, VersionNumber y)
            => x.Major < y.Major || (x.Major == y.Major && x.Minor < y.Minor) || (x.Major == y.Major && x.Minor == y.Minor && x.Revision < y.Revision);
        public static bool operator >=(VersionNumber x, VersionNumber y)
            => (x.Major == y.Major && x.Minor == y.Minor && x.Revision == y.Revision) || x.Major > y.Major || (x.Major == y.Major && x.Minor > y.Minor) || (x.Major == y.Major && x.Minor == y.Minor && x.Revision > y.Revision);
        public static bool operator <=(VersionNumber x, VersionNumber y)
            => (x.Major == y.Major && x.Minor == y.Minor && x.Revision == y.Revision) || x.Major < y.Major || (x.Major == y.Major && x.Minor < y.Minor) || (x.Major == y.Major && x.Minor == y.Minor && x.Revision < y.Revision);

        public override string ToString()
            => ComposeString(_major, _minor, _revision);

        /// <summary>
        /// Invariant culture and zero padding give fixed-width text, e.g. 1.2.30 becomes
        /// "001.002.030". TryParse reads this form back to the same value.
        /// </summary>
        private static string ComposeString(int major, int minor, int revision) => $"{major.ToString(CultureInfo.InvariantCulture).PadLeft(3, '0')}.{minor.ToString(CultureInfo.InvariantCulture).PadLeft(3, '0')}.{revision.ToString(CultureInfo.InvariantCulture).PadLeft(3, '0')}";

    }
}
