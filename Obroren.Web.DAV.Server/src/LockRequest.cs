/*
 * Reads a LOCK request body, in JSON or XML, into a LockInfo object. From it, the properties
 * derive a depth mapped from a digit string, a timeout in seconds capped at 3600, and a lock token
 * with its If-header punctuation removed. Deserialize swaps lockRequestData for a newly parsed
 * object. Every property reads that field on each access, so the values always follow the last
 * successful parse. LockOwner, LockScope and LockType are the nested shapes that the XML and JSON
 * parsers fill.
 */
using Obroren.WebDAV.Abstractions;
using Newtonsoft.Json;
using System;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Xml.Serialization;

namespace Obroren.Web.DAV.Server
{
    /// <summary>
    /// Holds one parsed LOCK request body. Until Deserialize runs, the properties read an empty
    /// LockInfo, so Depth is ResourceOnly and ParsedTimeOut is 3600.
    /// </summary>
    public class LockRequest
    {
        #region Public Fields

        /// <summary>
        /// Deserialize replaces this object rather than merging into it. The properties dereference
        /// it without a check, so it must stay non-null while they are read.
        /// </summary>
        public LockInfo lockRequestData;

        #endregion Public Fields

        #region Private Fields

        /// <summary>
        /// Serves both as the fallback and as the upper bound for ParsedTimeOut, in seconds.
        /// </summary>
        private int _defaultTimeout = 3600;

        #endregion Private Fields

        #region Public Constructors

        public LockRequest()
        {
            this.lockRequestData = new LockInfo();
        }

        #endregion Public Constructors

        #region Public Methods

        /// <summary>
        /// JSON goes through Json.NET, and every other accept type goes through XmlSerializer,
        /// which expects a lockinfo root in the DAV: namespace. Parse errors from either path
        /// propagate to the caller before the field is assigned, so the previous data stays in
        /// place.
        /// </summary>
        public void Deserialize(EnumAcceptType acceptType, string rqString)
        {
            if (acceptType == EnumAcceptType.JSON)
            {
                this.lockRequestData = JsonConvert.DeserializeObject<LockInfo>(rqString);
            }
            else
            {
                var serializer = new XmlSerializer(typeof(LockInfo));
                using (var stringReader = new StringReader(rqString))
                {
                    this.lockRequestData = (LockInfo)serializer.Deserialize(stringReader);
                }
            }
        }

        #endregion Public Methods

        #region Properties

        public DepthType Depth
        {
            get
            {
                // Only "1" and "2" are recognised. Anything else, including "infinity", a missing
                // value or null, maps to ResourceOnly.
                switch (this.lockRequestData.depth)
                {
                    case ("1"):
                        return DepthType.ResourceChildren;

                    case ("2"):
                        return DepthType.Infinity;

                    default:
                        return DepthType.ResourceOnly;
                }
            }
        }

        public bool IfNonMatch
        {
            get
            {
                // Only presence matters here: any non-null value, even an empty string, gives
                // true.
                return (this.lockRequestData.ifNoneMatch != null);
            }
        }

        public string ParsedLockToken
        {
            get
            {
                // Gives an empty string, not null, when the request has no If value.
                return ParseOpaqueLockToken(this.lockRequestData.IfLockToken);
            }
        }

        public string IfLockToken
        {
            get
            {
                return this.lockRequestData.IfLockToken;
            }
        }

        public int ParsedTimeOut
        {
            get
            {
                return ParseTimeOut(this.lockRequestData.TimeOut, this._defaultTimeout);
            }
        }

        public string Timeout
        {
            get
            {
                return this.lockRequestData.TimeOut;
            }
        }

        #endregion Properties

        #region Public Methods

        /// <summary>
        /// Expects the form Prefix-Number and reads the part after the single '-'. "Second-600"
        /// gives 600, and "Second-7200" is capped to the default. "Infinite", null, or a string
        /// with two dashes such as "Second--5" falls back to the default. "Second-abc", "Second-"
        /// and out-of-range numbers land in the catch blocks and also give the default. The prefix
        /// itself is not checked, and values below the default, including zero, pass through
        /// unchanged.
        /// </summary>
        public static int ParseTimeOut(string timeoutvalue, int defaultTimeOut)
        {
            int timeOut = defaultTimeOut;
            if (timeoutvalue != null)
            {
                var tokens = timeoutvalue.Split(new char[] { '-' });
                if (tokens.Length == 2)
                {
                    try
                    {
                        timeOut = Convert.ToInt32(tokens[1], CultureInfo.InvariantCulture);
                    }
                    catch (System.InvalidCastException)
                    {
                        return defaultTimeOut;
                    }
                    catch (FormatException)
                    {
                        return defaultTimeOut;
                    }
                    catch (OverflowException)
                    {
                        return defaultTimeOut;
                    }
                }
            }

            // Applies the cap to any parsed value, so the result never exceeds defaultTimeOut.
            if (timeOut > defaultTimeOut)
            {
                timeOut = defaultTimeOut;
            }

            return timeOut;
        }

        /// <summary>
        /// Strips the brackets of an If list and the angle brackets and a case-insensitive
        /// "opaquelocktoken:" prefix, so "(&lt;opaquelocktoken:abc&gt;)" gives "abc". A bare "abc" comes back unchanged. Null or
        /// blank input gives an empty string.
        /// </summary>
        public static string ParseOpaqueLockToken(string inputString)
        {
            if (String.IsNullOrWhiteSpace(inputString))
            {
                return String.Empty;
            }

            // TrimStart and TrimEnd remove every leading '(' or '<' and every trailing '>' or ')',
            // not just one of each.
            inputString = inputString.TrimStart("(<".ToCharArray());
            inputString = inputString.TrimEnd(">)".ToCharArray());
            string opaleLockToken = "opaquelocktoken:";
            // The prefix is compared ordinally while ignoring case, so "OpaqueLockToken:abc" is
            // stripped as well.
            if (inputString.StartsWith(opaleLockToken, StringComparison.OrdinalIgnoreCase))
            {
                inputString = inputString.Substring(opaleLockToken.Length);
            }

            return inputString;
        }

        #endregion Public Methods
    }

    /// <summary>
    /// Defines the binding shape of a LOCK body. Members without an element attribute bind by their
    /// property names. If-None-Match, If and Timeout instead use header-style names in both XML and
    /// JSON, and these differ from the property names.
    /// </summary>
    [XmlRoot(ElementName = "lockinfo", Namespace = "DAV:", IsNullable = false)]
    [DesignerCategory("code")]
    [XmlType(AnonymousType = true)]
    public class LockInfo
    {
        /// <summary>
        /// Kept as the raw string; LockRequest.Depth maps it to a DepthType.
        /// </summary>
        [XmlElement(ElementName = "depth")]
        public string depth { get; set; }

        public LockScope lockscope { get; set; }
        public LockType locktype { get; set; }

        [XmlElement(ElementName = "If-None-Match")]
        [JsonProperty("If-None-Match")]
        public string ifNoneMatch { get; set; }

        [XmlElement(ElementName = "If")]
        [JsonProperty("If")]
        public string IfLockToken { get; set; }

        public LockOwner owner { get; set; }

        [XmlElement(ElementName = "Timeout")]
        [JsonProperty("Timeout")]
        public string TimeOut { get; set; }
    }

    /// <summary>
    /// Wraps the owner href and converts implicitly to and from string, so a plain string can be
    /// assigned where an owner is expected.
    /// </summary>
    [XmlRoot(ElementName = "owner", Namespace = "DAV:", IsNullable = true)]
    [DesignerCategory("code")]
    [XmlType(AnonymousType = true)]
    public class LockOwner
    {
        public string href { get; set; }

        public override string ToString()
        {
            if (this.href != null)
            {
                return href.ToString();
            }
            else
            {
                return string.Empty;
            }
        }

        public static implicit operator LockOwner(string value)
        {
            return new LockOwner { href = value };
        }

        /// <summary>
        /// Requires a non-null LockOwner; an owner whose href is null converts to an empty string.
        /// </summary>
        public static implicit operator string(LockOwner value)
        {
            return value.ToString();
        }
    }

    /// <summary>
    /// The scope choices are typed as object, so the content of each element is not given a fixed
    /// type.
    /// </summary>
    [XmlRoot(ElementName = "lockscope", Namespace = "DAV:", IsNullable = true)]
    [DesignerCategory("code")]
    [XmlType(AnonymousType = true)]
    public class LockScope
    {
        public object exclusive { get; set; }
        public object shared { get; set; }
    }

    [XmlRoot(ElementName = "locktype", Namespace = "DAV:", IsNullable = true)]
    [DesignerCategory("code")]
    [XmlType(AnonymousType = true)]
    public class LockType
    {
        public object write { get; set; }
    }
}
