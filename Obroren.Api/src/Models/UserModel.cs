/*
 * Input shape for a user whose name must be 1 to 128 characters; roles may be null.
 */
using System.ComponentModel.DataAnnotations;

namespace Obroren.API.Models
{
    public class UserModel
    {
        [Required()]
        [MinLength(1)]
        [StringLength(128)]
        public string UserName { get; set; } = string.Empty;
        public List<string>? Roles { get; set; }
    }
}
