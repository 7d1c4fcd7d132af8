/*
 * Holds the per-scheme settings that the digest handler reads on each request. These are the
 * realm, which goes into challenges and into the HA1 hash, and the salt and lifetime used to build
 * and check nonces. They also include whether challenges may be answered over plain HTTP, and the
 * events instance that the handler calls. The Realm and NonceSalt setters accept null or empty;
 * any other value must be printable ASCII, because both strings are hashed and the realm is
 * written into a quoted WWW-Authenticate value.
 */
using System;

namespace Microsoft.AspNetCore.Builder
{
    using Obroren.Authentication.Digest;

    public class DigestAuthenticationOptions : Authentication.AuthenticationSchemeOptions
    {
        private string _realm;
        private TimeSpan _nonceValidDuration = new TimeSpan(0, 120, 0);
        private string _nonceSalt = "NONCE_SALT_PLACEHOLDER";

        public DigestAuthenticationEvents Events { get; set; } = new DigestAuthenticationEvents();

        public DigestAuthenticationOptions()
        {
        }

        public string Realm
        {
            get
            {
                // Callers always get a non-null string, so an unset realm appears as realm="" in
                // the challenge and as an empty middle part of username::password in HA1.
                return _realm ?? string.Empty;
            }
            set
            {
                // Null or empty skips the character check and is stored as given.
                if (!string.IsNullOrEmpty(value) && !IsAscii(value))
                {
                    throw new ArgumentOutOfRangeException(nameof(Realm), "Realm must be US ASCII");
                }

                _realm = value;
            }
        }

        /// <summary>Specify a salt string here to make the nonce harder for an attacker to guess.</summary>
        public string NonceSalt
        {
            get
            {
                return _nonceSalt;
            }
            set
            {
                if (!string.IsNullOrEmpty(value) && !IsAscii(value))
                {
                    throw new ArgumentOutOfRangeException(nameof(NonceSalt), "NonceSalt must be US ASCII");
                }

                _nonceSalt = value;
            }
        }

        /// <summary>Specify the duration that a nonce (nubmer used once) is valid for.  Default is 120 minutes.</summary>
        public TimeSpan NonceValidDuration
        {
            get
            {
                return _nonceValidDuration;
            }
            set
            {
                _nonceValidDuration = value;
            }
        }

        /// <summary>
        /// When false, a challenge on a non-HTTPS request is answered with status 500 and a text
        /// body instead of a 401 digest challenge.
        /// </summary>
        public bool AllowInsecureProtocol { get; set; }

        private bool IsAscii(string input)
        {
            foreach (char c in input)
            {
                // Only codes 32 to 126 pass, so tab, newline and any non-ASCII character are
                // rejected; "Zürich" fails on the ü.
                if (c < 32 || c >= 127)
                {
                    return false;
                }
            }
            return true;
        }
    }
}
