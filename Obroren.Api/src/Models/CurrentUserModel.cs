/*
 * Mutable data shape holding a user's name, roles, string properties, and authentication and
 * administrator flags.
 */
namespace Obroren.API.Models
{
    public class CurrentUserModel
    {
        public string UserName { get; set; }
        public List<string> Roles { get; set; }
        public Dictionary<string, string> Properties { get; set; }
        public bool IsAuthenticated { get; set; }
        public bool IsAdministrator { get; set; }



    }
}
