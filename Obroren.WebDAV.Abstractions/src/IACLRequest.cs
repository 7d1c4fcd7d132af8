namespace Obroren.WebDAV.Abstractions;

/// <summary>
/// Wrapper for an ACL request body. The block comment below shows the JSON shape, with privileges
/// as plain lower-case names.
/// </summary>
public interface IACLRequest
{
    IACLRequestData ACLRequestData { get; set; }
}

public interface IACLRequestData
{
    IACEData[] Aces { get; set; }
}

/* This is an example json string-request for ACL PUT, see "additionalProp*" in IPrincipalData for other examples
{
  "ACLRequestData": {
    "aces": [
      {
        "Principal": {
          "Self@odata.type": "#"
        },
        "Grant": {
          "GrantPermissions": [
            "writeacl",
            "readacl",
            "unlock",
            "write",
            "read"
          ]
        },
        "Deny": {},
        "Password": "",
        "ExpirationDate": null,
        "InvitationList": {},
        "limited": {
          "LabelId": "5382176652599850237537",
          "IsRemovalRequired@odata.type": "#Boolean"
        }
      }
    ]
  }
 */
