/*
 * Repository creation options: a template folder that is empty by default, and four include flags
 * that all default to true.
 */
namespace Obroren.API.Models
{
    public class RepoCreationOptions
    {
        public string TemplateFolder {get;set;} = string.Empty;
        public bool IncludeSubItems { get; set; } = true;
        public bool IncludeMetas { get; set; } = true;
        public bool IncludeVersions { get; set; } = true;
        public bool IncludeAces { get; set; } = true;
    }
}
