/*
 * Returns a pair of empty strings as the ETag result for every call, whatever user and path are
 * passed.
 */
namespace Obroren.PrincipalService;

using Base;
using Base.Interfaces;

internal class GetRoleETagOperation: IGetETag
{
  public GetRoleETagOperation()
  {

  }

  public (string, string) Run(UserInfo currentUser, Common.ResourcePath resourcePath)
  {
    return (string.Empty, string.Empty);
  }

}
