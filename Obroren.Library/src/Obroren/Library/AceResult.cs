/*
 * Holds one DecisionType for each of six principal categories (individual, all, owner,
 * authenticated, guest and groups) as settable properties.
 */
using Obroren.Base;

namespace Obroren.Library;

public sealed class AceResult
{
    public DecisionType Individual { get; set; }
    public DecisionType All { get; set; }
    public DecisionType Owner { get; set; }
    public DecisionType Authenticated { get; set; }
    public DecisionType Guest { get; set; }
    public DecisionType Groups { get; set; }
}
