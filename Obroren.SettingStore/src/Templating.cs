/*
 * Compiles a Handlebars template and renders it with a string dictionary as the model; any compile
 * or render failure is rethrown with the original as the inner exception.
 */
using HandlebarsDotNet;
using System;
using System.Collections.Generic;

namespace Obroren.SettingStore;
static class Templating
{
    public static string RenderText(string templateSource, Dictionary<string, string> model)
    {
        try
        {
            var template = Handlebars.Compile(templateSource);
            return template(model);
        }
        catch (Exception x)
        {
            throw new Exception("Error occurred while rendering email from template. :\n" + x.Message, x);
        }
    }
}
