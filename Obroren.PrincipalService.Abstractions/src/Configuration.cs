/*
 * Enums choosing the authentication scheme and its authority, BuiltIn or Ntlm.
 */
namespace Obroren.PrincipalService.Abstractions;

public enum AuthenticationType
{
    Digest = 0,
    Basic = 1,
    Ntlm = 2,
    Anonymous = 3
}

public enum AuthenticationAuthority
{
    BuiltIn = 0,
    Ntlm = 1
}
