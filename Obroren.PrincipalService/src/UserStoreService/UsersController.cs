/*
 * Serves the dapi/users HTTP endpoints that list, look up, create, remove and sign in users,
 * manage passwords, roles and claims, and hand out file-backed session ids. Most actions build the
 * caller's IUserInfo from the request's claims principal and pass it, with the route and query
 * values, to the injected IUserStore, which does the real work. Passwords that are not exactly 32
 * characters long are first turned into an uppercase MD5 digest of the lowercased user id, the
 * configured realm and the password, so the store receives one form. In the actions that catch
 * errors, a PrincipalServiceException maps to its own HTTP status, and any other exception becomes
 * a logged 500.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.IdentityModel.Tokens.Jwt;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Security.Claims;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Obroren.Authentication;
using Obroren.PrincipalService.Abstractions;
using Obroren.Types;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace Obroren.PrincipalService.UserStoreService
{
   /// <summary>
   /// The UsersController represents the dAPI/users/*-method. The default-content-type is always application/json
   /// </summary>
   [ApiController]
   [Produces("application/json")]
   [Route("dapi/[controller]")]
   public class UsersController : ControllerBase
   {
      /// <summary>
      /// Every user lookup, change and logon in this controller goes through this store.
      /// </summary>
      private readonly IUserStore _userStore;
      private readonly ILogger _logger;
      /// <summary>
      /// Holds the options value read once in the constructor, so all requests handled by this
      /// instance see the same settings.
      /// </summary>
      private readonly PrincipalServiceConfiguration _principalServiceConfiguration;

      public UsersController(IUserStore userStore, IOptions<PrincipalServiceConfiguration> config, ILogger logger)
      {
         _userStore                  = userStore;
         _principalServiceConfiguration = config.Value;
         _logger                     = logger;
      }

      // REST-Style:
      // GET METHODS
      /// <summary>
      /// An API called by health monitors to check if a service is up and running.
      /// If the service is running, Obroren will accept requests to use the service.
      ///
      /// It may be used to check which instance is managing the user store.
      /// </summary>
      /// <returns></returns>
      [HttpGet("ManagedBy")]
      public ActionResult<string> ManagedBy()
      {
         // Under NTLM the user management authority comes from the NTLM options and may differ
         // from the authentication authority. The null-forgiving access assumes those options are
         // present whenever NTLM is selected.
         if (_principalServiceConfiguration.AuthenticationAuthority == AuthenticationAuthority.Ntlm)
         {
            return _principalServiceConfiguration.NtlmPrincipalServiceOptions!.UserManagementAuthority.ToString();
         }
         
         return _principalServiceConfiguration.AuthenticationAuthority.ToString();
      }


      /// <summary>
      /// Streams results as the store yields them. List and DetailedList differ only in the flag
      /// passed to GetUsersAsync and in the DTO each item is wrapped in. Neither action catches
      /// exceptions.
      /// </summary>
      [HttpGet("List")]
      public async IAsyncEnumerable<BasicUserInfo> List([EnumeratorCancellation] CancellationToken cancellationToken)
      {
         IUserInfo currentUser = UserInfo.CreateFromClaimsPrincipal(HttpContext.User);
         await foreach (var ui in _userStore.GetUsersAsync(currentUser, false, cancellationToken))
         {
            yield return new(ui);
         }
      }

      [HttpGet("DetailedList")]
      public async IAsyncEnumerable<FullUserInfo> DetailedList([EnumeratorCancellation] CancellationToken cancellationToken)
      {
         IUserInfo currentUser = UserInfo.CreateFromClaimsPrincipal(HttpContext.User);
         await foreach (var ui in _userStore.GetUsersAsync(currentUser, true, cancellationToken))
         {
            yield return new(ui);
         }
      }

      /// <summary>
      /// Loads one user with the detail flag set and wraps it in a FullUserInfo. A store error
      /// keeps its own status code.
      /// </summary>
      [HttpGet("Info/{userId}")]
      public async Task<ActionResult<FullUserInfo>> Info([FromRoute] string userId)
      {
         try
         {
            IUserInfo currentUser  = UserInfo.CreateFromClaimsPrincipal(HttpContext.User);
            var       ui           = await _userStore.GetUserAsync(currentUser, userId, true);
            return new OkObjectResult(new FullUserInfo(ui));
         }
         catch (PrincipalServiceException pex)
         {
            return RenderError(pex);
         }
         catch (Exception ex)
         {
            return RenderError(ex);
         }
      }

      [HttpGet("GetSession")]
      public async Task<ActionResult<string>> GetSessionId()
      {
         try
         {
            // Expired ticket files are removed before the current cookie is looked up, so a stale
            // file for this same cookie is deleted and then written again below.
            CleanUpSessions();
            
            // just used to authenticate.
            var currentUser  = UserInfo.CreateFromClaimsPrincipal(HttpContext.User);
            // Reading this cookie fails with a 404 when the cookie is absent, even if the caller
            // was authenticated another way.
            string? jwtCookie = HttpContext.Request.Cookies["Obroren.Authentication"];

            if (jwtCookie == null)
            {
               return StatusCode(404, "No logged in user.");
            }

            // The session id is derived from the cookie content alone, so the same JWT always
            // gives the same id: "sid-" followed by 32 lowercase hex digits. A new token gives a
            // new id and a new file.
            string sid      = $"sid-{MD5Hash(jwtCookie)}";
            string fileName = $"{_principalServiceConfiguration.TicketCacheLocation}{Path.DirectorySeparatorChar}{sid}";

            // An existing file is left untouched, so its last write time, which CleanUpSessions
            // uses for expiry, is not refreshed by repeated calls.
            if (!System.IO.File.Exists(fileName)) // it must be overwritten later, depending on how the user logged on.
            {
               await System.IO.File.WriteAllTextAsync(fileName, jwtCookie);
            }

            return new OkObjectResult(sid);

         }
         catch (PrincipalServiceException pex)
         {
            return RenderError(pex);
         }
         catch (Exception ex)
         {
            return RenderError(ex);
         }
      }

      /// <summary>
      /// Runs on every GetSession call and scans the whole ticket cache directory. A missing
      /// directory makes Directory.GetFiles throw, which the caller turns into a 500.
      /// </summary>
      private void CleanUpSessions()
      {
         var files = Directory.GetFiles(_principalServiceConfiguration.TicketCacheLocation);
         var now   = DateTime.UtcNow;
         foreach (var file in files)
         {
            var fileInfo = new FileInfo(file);
            var diff     = now - fileInfo.LastWriteTimeUtc;
            var minutes  = diff.TotalMinutes;
            // With TokenExpirationInMinutes at 60, a file last written 61 minutes ago is deleted,
            // while one written exactly 60 minutes ago stays because the comparison is strict.
            if (_principalServiceConfiguration.TokenExpirationInMinutes < minutes) 
            {
               // A file that cannot be deleted, for example because it is in use, is skipped
               // silently and tried again on the next cleanup.
               try
               {
                  fileInfo.Delete();
               }
               catch
               {
               }
            }
         }
      }

      /// <summary>
      /// If the ticket is valid, this function will return true.
      /// A valid ticket indicates a valid user.
      /// This means that there exists a user that can use the principal service
      /// However, the user may still have his userStatus - property set to be disabled,
      /// meaning that he cannot actively use the software.
      /// </summary>
      /// <returns></returns>
      [HttpGet("Exists/{userId}")]
      public async Task<ActionResult<bool>> Exists([FromRoute] string userId)
      {
         try
         {
            IUserInfo currentUser  = UserInfo.CreateFromClaimsPrincipal(HttpContext.User);
            // Callers whose id equals "guest", or starts with "guest-" in any letter case, get
            // true without a store lookup, whatever userId was asked for.
            if (currentUser.UserId().Equals("guest") || currentUser.UserId().ToString().StartsWith("guest-", StringComparison.OrdinalIgnoreCase))
            {
               return new OkObjectResult(true); // a guest is always accepted.
            }
            return new OkObjectResult(await _userStore.ExistsAsync(userId));
         }
         catch (PrincipalServiceException pex)
         {
            return RenderError(pex);
         }
         catch (Exception ex)
         {
            return RenderError(ex);
         }
      }

      // POST METHODS

      [HttpPut("Add/{userId}")]
      public async Task<ActionResult<FullUserInfo>> Add([FromRoute] string userId, [FromBody] Dictionary<string, string>? claims)
      {
         try
         {
            IUserInfo currentUser  = UserInfo.CreateFromClaimsPrincipal(HttpContext.User);
            // The store receives the caller, so it can apply its own rules about who may create
            // users. Claims may be null when no body is sent.
            var        newUser     = new FullUserInfo(await _userStore.CreateUserAsync(currentUser, userId, claims));
            // Returns 201 with the new user and a location built from the route userId as given.
            return new CreatedResult($"dapi/users/{userId}", newUser);
         }

         catch (PrincipalServiceException pex)
         {
            return RenderError(pex);
         }
         catch (Exception ex)
         {
            return RenderError(ex);
         }
      }


      /// <summary>
      /// Handles dapi/users + Delete
      /// </summary>
      [HttpDelete("Remove/{userId}")]
      public async Task<ActionResult> Remove([FromRoute] string userId)
      {
         try
         {
            IUserInfo currentUser  = UserInfo.CreateFromClaimsPrincipal(HttpContext.User);
            // Returns 204 with no body once the store has deleted the user.
            await _userStore.DeleteAsync(currentUser, userId);
            return new NoContentResult();
         }
         catch (PrincipalServiceException pex)
         {
            return RenderError(pex);
         }
         catch (Exception ex)
         {
            return RenderError(ex);
         }
      }


      [HttpGet("SignIn/{userId}")]
      public async Task<ActionResult<string>> SignIn([FromRoute] string userId, [FromQuery] string password)
      {
         try
         {
            // An empty password raises ArgumentNullException, which the generic catch turns into a
            // logged 500 rather than a 400.
            if (string.IsNullOrEmpty(password))
            {
               throw new ArgumentNullException(nameof(password));
            }

            switch (_principalServiceConfiguration.AuthenticationAuthority)
            {
               case AuthenticationAuthority.BuiltIn:
                  if (password.Length != 32) // then we must MD-5 it, PasswordGeneratedge in Ws03 is MD5(UPPER(USER:DAPIWS03SOMETHING:PASSWORD))
                  {
                     // For user "Alice", realm "R" and password "pw", the digest input is
                     // "alice:R:pw", and the 32 lowercase hex digits are then uppercased. A
                     // password that is already 32 characters long is passed on unchanged.
                     password = MD5Hash($"{userId.ToLowerInvariant()}:{_principalServiceConfiguration.Realm}:{password}").ToUpperInvariant();
                  }

                  break;
               // NTLM logons pass the password to the store exactly as received.
               case AuthenticationAuthority.Ntlm:
                  break;

            }


            // Whatever identity the store returns is used to build the JWT, so its claims decide
            // what the token carries.
            IUserInfo? ui      = await _userStore.LogonAsync(userId, password);
            JwtSecurityToken jwt     = AuthenticationHelper.GenerateJWT(ui, _principalServiceConfiguration);
            string           jwtToken = AuthenticationHelper.JWTAsString(jwt);
            // The token is both set as a cookie and returned in the body, so browser and
            // non-browser clients can each use it.
            AuthenticationHelper.SetSessionCookie(HttpContext.Response, jwtToken, _principalServiceConfiguration);
            // Replacing HttpContext.User lets anything still running in this request see the newly
            // signed-in identity, with "Form" as its authentication type.
            HttpContext.User = new ClaimsPrincipal(new ClaimsIdentity(ui.Claims(), "Form"));
            
            return new OkObjectResult(jwtToken);
         }
         catch (PrincipalServiceException pex)
         {
            return RenderError(pex);
         }
         catch (Exception ex)
         {
            return RenderError(ex);
         }
      }

      [HttpGet("SignOut/{userId}")]
      public ActionResult SignOut([FromRoute] string userId)
      {
         try
         {
            // pass little or no info, just make a ticket logged off, this user will not time out.

            if (HttpContext.User.Identity?.IsAuthenticated == false)
            {
               return new OkResult();
            }

            // When Identity is null, the check above does not match, the name becomes empty and no
            // route userId equals it, so the result is Forbid.
            if (!(HttpContext.User?.Identity?.Name ?? string.Empty).Equals(userId, StringComparison.OrdinalIgnoreCase))
            {
               // we cannot logout someone else.
               return new ForbidResult();
            }

            // Only the configured cookie is removed. The token itself stays valid until it
            // expires.
            HttpContext.Response.Cookies.Delete(_principalServiceConfiguration.CookieName);
            return new OkResult();

         }
         catch (PrincipalServiceException pex)
         {
            return RenderError(pex);
         }
         catch (Exception ex)
         {
            return RenderError(ex);
         }
      }

      [HttpGet("SendResetCode/{userId}")]
      public async Task<ActionResult> SendResetCode([FromRoute] string userId)
      {
         try
         {
            // Looks the user up without a caller, and passes the store's own UserId form on
            // instead of the raw route value. An unknown user surfaces as the store's error.
            IUserInfo ui = await _userStore.GetUserAsync(userId, false);
            await _userStore.SendResetPasswordCodeAsync(ui.UserId());
            return new OkResult();
         }
         catch (PrincipalServiceException pex)
         {
            return RenderError(pex);
         }
         catch (Exception ex)
         {
            return RenderError(ex);
         }
      }

      [HttpGet("SetPasswordUsingResetCode/{userId}")]
      public async Task<ActionResult> SetPasswordUsingResetCode([FromRoute] string userId, [FromQuery] string resetCode, [FromQuery] string newPassword)
      {
         try
         {
            IUserInfo ui = await _userStore.GetUserAsync(userId, false);
            // The hash uses the route userId, lowercased, so it matches the digest SignIn builds
            // for the same user and password.
            if (newPassword.Length != 32) // then we must MD-5 it, PasswordGeneratedge in Ws03 is MD5(UPPER(USER:DAPIWS03SOMETHING:PASSWORD))
            {
               newPassword = MD5Hash($"{userId.ToLowerInvariant()}:{_principalServiceConfiguration.Realm}:{newPassword}").ToUpperInvariant();
            }

            await _userStore.SetPasswordUsingReferenceAsync(ui.UserId(), resetCode, newPassword);
            return new OkResult();
         }
         catch (PrincipalServiceException pex)
         {
            return RenderError(pex);
         }
         catch (Exception ex)
         {
            return RenderError(ex);
         }
      }

      [HttpGet("SetPassword/{userId}")]
      public async Task<ActionResult> SetPassword([FromRoute] string userId, [FromQuery] string newPassword)
      {
         try
         {
            // Unlike the reset-code path, the caller is passed to the store, which can then decide
            // whether this caller may set another user's password.
            IUserInfo currentUser  = UserInfo.CreateFromClaimsPrincipal(HttpContext.User);
            
            IUserInfo ui = await _userStore.GetUserAsync(userId, false);
            if (newPassword.Length != 32) // then we must MD-5 it, PasswordGeneratedge in Ws03 is MD5(UPPER(USER:DAPIWS03SOMETHING:PASSWORD))
            {
               newPassword = MD5Hash($"{userId.ToLowerInvariant()}:{_principalServiceConfiguration.Realm}:{newPassword}").ToUpperInvariant();
            }

            await _userStore.SetPasswordOfUserAsync(currentUser, ui.UserId(), newPassword ?? string.Empty);
            return new OkResult();
         }
         catch (PrincipalServiceException pex)
         {
            return RenderError(pex);
         }
         catch (Exception ex)
         {
            return RenderError(ex);
         }
      }

      [HttpGet("ChangePassword/{userId}")]
      public async Task<ActionResult> ChangePassword([FromRoute] string userId, [FromQuery] string password, [FromQuery] string newPassword)
      {
         try
         {
            // Users may change only their own password. The name comparison ignores case, so
            // "Alice" may change the password of "alice".
            if (!(HttpContext.User?.Identity?.Name ?? string.Empty).Equals(userId, StringComparison.OrdinalIgnoreCase))
            {
               // we cannot change the password of someone else.
               return StatusCode(403, Abstractions.Resources.InvalidUsernameSpecified);
            }

            IUserInfo ui = await _userStore.GetUserAsync(userId, false);
            // The old and new passwords are both normalised in the same way, so the store can
            // compare the old value with its stored digest.
            if (password.Length != 32) // then we must MD-5 it, PasswordGeneratedge in Ws03 is MD5(UPPER(USER:DAPIWS03SOMETHING:PASSWORD))
            {
               password = MD5Hash($"{userId.ToLowerInvariant()}:{_principalServiceConfiguration.Realm}:{password}").ToUpperInvariant();
            }
            
            if (newPassword.Length != 32) // then we must MD-5 it, PasswordGeneratedge in Ws03 is MD5(UPPER(USER:DAPIWS03SOMETHING:PASSWORD))
            {
               newPassword = MD5Hash($"{userId.ToLowerInvariant()}:{_principalServiceConfiguration.Realm}:{newPassword}").ToUpperInvariant();
            }

            // The store is given the caller built from the claims, not the user loaded above, as
            // the user whose password changes.
            await _userStore.ChangePasswordAsync(UserInfo.CreateFromClaimsPrincipal(HttpContext.User), password, newPassword);
            return new OkResult();
         }
         catch (PrincipalServiceException pex)
         {
            return RenderError(pex);
         }
         catch (Exception ex)
         {
            return RenderError(ex);
         }
      }


      [HttpGet("Roles/{userId}")]
      public async Task<ActionResult<IEnumerable<string>>> Roles([FromRoute] string userId)
      {
         try
         {
            IUserInfo currentUser  = UserInfo.CreateFromClaimsPrincipal(HttpContext.User);
            IUserInfo ui;
            // Asking for one's own roles uses the roles already present in the caller's claims,
            // with no store lookup. Any other user is loaded with the detail flag set.
            if (currentUser.UserId().Equals(userId))
            {
               ui = currentUser;
            }
            else
            {
               ui = await _userStore.GetUserAsync(currentUser, userId, true);
            }

            // Each role is turned into its string form, so the JSON is a plain array of strings.
            return new OkObjectResult(ui.GetRoles().Select(r => r.ToString()));
         }
         catch (PrincipalServiceException pex)
         {
            return RenderError(pex);
         }
         catch (Exception ex)
         {
            return RenderError(ex);
         }
      }

      [HttpPut("Claims/{userId}")]
      public async Task<ActionResult> Claims([FromRoute] string userId, [FromBody] Dictionary<string, string> claims)
      {
         try
         {
            IUserInfo currentUser  = UserInfo.CreateFromClaimsPrincipal(HttpContext.User);
            IUserInfo ui;
            if (currentUser.UserId().Equals(userId))
            {
               ui = currentUser;
            }
            else
            {
               ui = await _userStore.GetUserAsync(currentUser, userId, false);
            }

            // The claims dictionary is passed to the store together with the caller and the route
            // userId.
            await _userStore.SetUserClaimsAsync(currentUser, userId, claims);
            return new OkResult();
         }
         catch (PrincipalServiceException pex)
         {
            return RenderError(pex);
         }
         catch (Exception ex)
         {
            return RenderError(ex);
         }
      }

      /// <summary>
      /// With message "Not found" and AppErrorCode 42, both the body and the reason phrase carry
      /// "Not found (42)". An AppErrorCode of 0 adds nothing.
      /// </summary>
      private ObjectResult RenderError(PrincipalServiceException pex)
      {
         var msg = pex.Message;
         if (pex.AppErrorCode != 0)
         {
            msg += " (" + pex.AppErrorCode + ")";
         }

         // The reason phrase is URL-encoded, so spaces become '+' and line breaks cannot corrupt
         // the status line. When the server exposes no response feature, only the body carries the
         // message.
         var reason = Response.HttpContext.Features.Get<IHttpResponseFeature>();
         if (reason is not null) // set the http error code
         {
            reason.ReasonPhrase = WebUtility.UrlEncode(msg);
         }

         // The status comes from the exception, so the store decides whether a failure is, for
         // example, a 404 or a 403.
         return StatusCode((int) pex.HttpStatusCode, msg);
      }

      /// <summary>
      /// Handles every exception that is not a PrincipalServiceException, including argument errors
      /// raised in this controller, as a 500.
      /// </summary>
      private ObjectResult RenderError(Exception ex)
      {
         var msg         = ex.Message;
         var reason = Response.HttpContext.Features.Get<IHttpResponseFeature>();
         if (reason is not null) // set the http error code
         {
            reason.ReasonPhrase = WebUtility.UrlEncode(msg); 
         }

         // These are logged at critical level with the full exception. PrincipalServiceException
         // errors are not logged here.
         _logger.LogCritical(ex, "System Exception in Users Controller");

         return StatusCode(500, ex.Message);
      }

      /// <summary>
      /// Returns 32 lowercase hex characters, two for each of MD5's 16 bytes. The password handlers
      /// use that length to tell a value that is already hashed from a plain password.
      /// </summary>
      private static string MD5Hash(string input)
      {
         StringBuilder hash = new StringBuilder();
         // The input is encoded as UTF-8 before hashing, so non-ASCII user ids or passwords hash
         // by their UTF-8 bytes.
         byte[] mdBytes = System.Security.Cryptography.MD5.Create().ComputeHash(new UTF8Encoding().GetBytes(input) );
         for(int i = 0; i < mdBytes.Length; i++)
         {
            hash.Append(mdBytes[i].ToString("x2"));
         }
         return hash.ToString();
      }
   }
}
