/*
 * Exposes the setting store over HTTP under dapi/Settings. Read actions return the caller-specific
 * setting list, languages, default language, MIME types and license details. Individual settings
 * can also be read and written as raw JSON text. Every action hands its work to the injected
 * store, and the controller keeps no state beyond that reference.
 */
using Obroren.API.Models;
using Obroren.Common;
using Obroren.Functional;

using LicenseInfo;

using Microsoft.AspNetCore.Http.Extensions;
using Microsoft.AspNetCore.Mvc;

namespace Obroren.API
{
    [ApiController]
    [Produces("application/json")]
    [Route("dapi/[controller]")]
    public class SettingsController : ControllerBase
    {
        private readonly Base.ISettingStore _settingStore;

        public SettingsController(Base.ISettingStore settingStore)
        {
            this._settingStore = settingStore;
        }

        [HttpGet]
        public IEnumerable<string> Get()
        {
            // The caller's identity is built from the request's claims principal and handed to the
            // store along with the request.
            Obroren.Types.IUserInfo userInfo = Obroren.Types.UserInfo.CreateFromClaimsPrincipal(HttpContext.User);

            return this._settingStore.GetSettings(userInfo);
        }


        [HttpGet("languages")]
        public List<string> GetLanguages()
        {
            return this._settingStore.Languages;
        }


        [HttpGet("DefaultLanguage")]
        public string GetDefaultLanguage()
        {
            return this._settingStore.DefaultLanguage;
        }

        [HttpGet("MimeTypes")]
        public SortedList<string, string> GetMimeTypes()
        {
            return this._settingStore.MimeTypes.MimeList;
        }


        [HttpGet("license")]
        public LicenseInformation GetLicense()
        {
            return this._settingStore.License.LicenseInformation;
        }



        [HttpGet("{id}")]
        public async Task<IActionResult> Get(string id)
        {
            string setting;
            if (id.EndsWith(".schema"))
            {
                // An id ending in ".schema" asks for that setting's schema; the range drops the
                // last seven characters, the suffix length, so "mail.schema" reads the schema of
                // "mail".
                setting = await this._settingStore.ReadSettingSchemaAsync(id[..^7]);
            }
            else
            {
                setting = await this._settingStore.ReadSettingAsync(id);
            }
            // The stored string goes back unchanged with a JSON content type and is not serialized
            // again.
            return Content(setting, "application/json");
        }

        [HttpPut("{id}")]
        public async Task<IActionResult> Set([FromRoute] string id)
        {
            string requestBody = string.Empty;
            // The body is read as raw UTF-8 text instead of being model-bound, so the store
            // receives it exactly as sent.
            using (var reader = new StreamReader(Request.Body, System.Text.Encoding.UTF8))
            {
                requestBody = await reader.ReadToEndAsync();
            }

            await this._settingStore.SaveSettingAsync(id, requestBody);


            return new OkResult();
        }

    }
}
