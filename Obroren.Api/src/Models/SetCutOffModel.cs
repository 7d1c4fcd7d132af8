/*
 * Request body holding a single cut-off date value.
 */
namespace Obroren.API.Models
{
    public class SetCutOffModel
    {
        public DateTime CutOffDate { get; set; }
    }
}
