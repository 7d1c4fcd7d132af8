/*
 * A user identifier value that wraps a string and is serialized as a plain string by both the
 * Newtonsoft and System.Text.Json converters. Equality, hashing and string comparison all ignore
 * case ordinally. A null wrapped value reads as empty, so default(UserId) equals an id made from
 * "".
 */
using System;
using System.Runtime.Serialization;
using System.Text.Json.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Obroren.Types
{
    [Serializable]
    [Newtonsoft.Json.JsonConverter(typeof(NewtonSoft_StringJsonConverter<UserId>))]
    [System.Text.Json.Serialization.JsonConverter(typeof(Dotnet_StringJsonConverter))]
    public struct UserId : IEquatable<string>
    {
        private readonly string _value;
        public override string ToString() => _value ?? string.Empty;
        public UserId(SerializationInfo info, StreamingContext text)
        {
            // Assigns the default first, so the struct is fully set before its field is written.
            this = default(UserId);
            _value = info.GetString("value") ?? string.Empty;
        }
        public UserId(string value) => _value = value ?? string.Empty;
        public bool Equals(string other)
        {
            // A null string never matches, even though a default id reads as empty.
            if (other == null) return false;
            return other.Equals(_value, StringComparison.OrdinalIgnoreCase);
        }

        public override bool Equals(object obj)
        {
            if (obj is UserId)
            {
                UserId x = (UserId)obj;
                return this == x;
            }
            return false;
        }

        /// <summary>
        /// Hashes with the same case-insensitive comparer, so ids that compare equal, e.g. "Alice"
        /// and "ALICE", get equal hashes.
        /// </summary>
        public override int GetHashCode()
            => StringComparer.OrdinalIgnoreCase.GetHashCode(ToString());

        public static bool operator ==(UserId x, UserId y)
            => x.ToString().Equals(y.ToString(), StringComparison.OrdinalIgnoreCase);
        public static bool operator !=(UserId x, UserId y)
            => !(x == y);
        public static implicit operator UserId(string value) => new UserId(value);
        public static implicit operator string(UserId userId) => userId.ToString();

        public static UserId Guest() => (UserId)"guest";

    }
}
