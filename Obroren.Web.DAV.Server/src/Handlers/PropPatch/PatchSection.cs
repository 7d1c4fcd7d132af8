/*
 * Holds a method type and a mutable name-to-value parameter map that callers fill through
 * Parameters.
 */
using System.Collections.Generic;

namespace Obroren.Web.DAV.Server.Handlers.PropPatch
{
    public class PatchSection
    {
        private readonly string _methodType;

        private Dictionary<string, object> _parameters;

        public PatchSection(string methodType)
        {
            _methodType = methodType;
            _parameters = new Dictionary<string, object>();
        }

        public Dictionary<string, object> Parameters => _parameters;

        public string MethodType => _methodType;

        public string GetStringParameter(string paramName)
        {
            if(_parameters.ContainsKey(paramName))
            {
                // A key that is present but holds null also yields an empty string, because
                // Convert.ToString returns String.Empty for a null object.
                return System.Convert.ToString(_parameters[paramName]);
            }
            return string.Empty;
        }
    }
}
