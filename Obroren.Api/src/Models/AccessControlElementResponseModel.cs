/*
 * Converts an access control element into a read-only response, copying its grant, principal,
 * protection, privileges, expiry and invitation data. It also works out where the element was
 * inherited from and whether it is limited.
 */
using Obroren.Base;
using Obroren.Types;

namespace Obroren.API.Models
{
    public class AccessControlElementResponseModel
    {
        public AccessControlElementResponseModel()
        {
            this.IsGranted = false;
            this.PrincipalName = string.Empty;
            this.IsProtected = false;
            this.Privileges = new List<string>();
            this.ExpirationDate = default;
            this.InvitationList = string.Empty;
            this.InheritedFrom = string.Empty;
            this.Limited = false;
        }

        public AccessControlElementResponseModel(ResourcePath resourcePath, IAccessControlElement ace)
        {
            this.IsGranted = ace.Granted;
            this.PrincipalName = ace.PrincipalName;
            this.IsProtected = ace.ProtectedAce;
            // Privileges become a new list of their string values, separate from the element's own
            // collection.
            this.Privileges = new List<string>(ace.Privileges.Select(p => p.Value));
            this.ExpirationDate = ace.ExpirationDate;
            this.InvitationList = ace.InvitationList;
            // InheritedFrom stays empty when the element sits on the requested path; otherwise it
            // holds the element's own path, e.g. a parent folder's path when a child is queried.
            this.InheritedFrom = ace.ResourcePath == resourcePath ? string.Empty : ace.ResourcePath.Value;
            // Limited is the inverse of propagation, so an element that does not reach
            // sub-elements reports true.
            this.Limited = !ace.PropagateToSubElements;
        }

        public bool IsGranted { get; }
        public string PrincipalName { get; }
        public bool IsProtected { get; }
        public IList<string> Privileges { get; }
        public DateTime? ExpirationDate { get; }
        public string InvitationList { get; }
        public string InheritedFrom { get; }
        public bool Limited { get; }

    }
}
