using System;
using System.Runtime.Serialization;
using System.Text.Json.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Obroren.Types
{
    /// <summary>
    /// User identifier compared with ordinal rules that ignore case, so "Alice" and "ALICE" are the
    /// same user. A null value is kept as empty text.
    /// </summary>
    public partial struct UserId
    {
        /// <summary>
        /// This guest id is also what UserInfo assigns to a user with no name.
        /// </summary>
        public static UserId Guest() => (UserId)"guest";

    }
}
