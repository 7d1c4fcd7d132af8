/*
 * Holds one method block of a PROPPATCH body: the method name it was created with, and a mutable
 * map from property name to value that the parser fills and the property handlers read directly.
 */
namespace Obroren.HttpHandlers
{
    public class PatchSection
    {
        private readonly string _methodType;

        private readonly Dictionary<string, object> _parameters;

        public PatchSection(string methodType)
        {
            this._methodType = methodType;
            this._parameters = new Dictionary<string, object>();
        }

        public Dictionary<string, object> Parameters
        {
            get
            {
                return this._parameters;
            }
        }

        public string MethodType
        {
            get
            {
                return this._methodType;
            }
        }

        /// <summary>
        /// Returns an empty string for a missing key or a null value, otherwise the value's string
        /// form.
        /// </summary>
        public string GetStringParameter(string paramName)
        {
            if (this._parameters.ContainsKey(paramName))
            {
                return Convert.ToString(this._parameters[paramName]) ?? string.Empty;
            }

            return string.Empty;
        }
    }
}
