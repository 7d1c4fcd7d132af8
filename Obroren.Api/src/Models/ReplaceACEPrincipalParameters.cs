/*
 * Holds the old and new principal names for a principal replacement, set once through the
 * constructor or initializers and checked by data-annotation validation.
 */
using System.ComponentModel.DataAnnotations;

namespace Obroren.API.Models
{
    public class ReplaceACEPrincipalParameters
    {
        public ReplaceACEPrincipalParameters(string oldPrincipalName, string newPrincipalName)
        {
            this.OldPrincipalName = oldPrincipalName;
            this.NewPrincipalName = newPrincipalName;
        }

        [Required(AllowEmptyStrings = false, ErrorMessage = "ReplaceACEPrincipalParameters.OldPrincipal value cannot be null or empty")]
        public string OldPrincipalName { get; init; }

        /// <summary>
        /// The default Required settings also reject null, empty and whitespace-only strings; only
        /// the error message differs from the old name's check.
        /// </summary>
        [Required]
        public string NewPrincipalName { get; init; }
    }
}
