/*
 * One handler serves one HTTP method: HttpMethod names the verb, and RunAsync turns the request
 * context into an IFuncResponse.
 */
namespace Obroren.WebDAV.Abstractions;

using Microsoft.AspNetCore.Http;
using System.Threading.Tasks;

public interface IDavHandler
{
    #region properties

    string HttpMethod { get; }

    #endregion

    Task<IFuncResponse> RunAsync(HttpContext context, CancellationToken cancellationToken);
}
