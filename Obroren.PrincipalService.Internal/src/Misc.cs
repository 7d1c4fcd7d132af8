using Obroren.PrincipalService.Abstractions;
using HandlebarsDotNet;

namespace Obroren.PrincipalService.Internal;

internal static class Misc
{
    /// <summary>
    /// Renders the sent model with the given template.
    /// </summary>
    /// <param name="language">The language of the template. If it is empty the default language will be used</param>
    /// <param name="templateName">Template Name</param>
    /// <param name="model">Replacement values ​​of variables in the template <see cref="Dictionary{TKey,TValue}"/></param>
    /// <returns>Rendered template</returns>
    /// <exception cref="Exception">
    /// Rendering Exception
    /// </exception>

    public static async Task<string> RenderText(
        PrincipalServiceConfiguration configuration,
        string language,
        string templateName,
        Dictionary<string, string> model)
    {
        try
        {
            // An empty language drops out of Path.Combine, so the template is then looked up
            // directly under email-templates.
            var templatePath =
                new FileInfo(Path.Combine(configuration.BuiltInPrincipalServiceOptions.StoreLocation,
                    "config", "email-templates", language, templateName + ".mustache"));
            // When the template file is missing, the model is returned as plain "key:value" lines
            // joined by "\n" instead of failing. For example, {name: Ann, code: 42} gives
            // "name:Ann\ncode:42".
            if (templatePath.Exists == false)
                return string.Join("\n", model.Select(kv => kv.Key + ":" + kv.Value));

            var templateData = await File.ReadAllTextAsync(templatePath.FullName);
            var hbsTemplate = Handlebars.Compile(templateData);
            var content = hbsTemplate.Invoke(model);
            return content;
        }
        catch (Exception e)
        {
            // Every failure, including template syntax errors, is rewrapped with the template
            // name, and the cause is kept as InnerException.
            throw new Exception($"Error occurred while rendering email from template. " +
                                $"template name :{templateName}.\n" + e.Message, e);
        }
    }
}
