namespace Obroren.Base
{
    /// <summary>
    /// Define if hierarchical object use JSON or XML syntax for object serializing
    /// </summary>
    public enum COMType
    {
        XML,
        JSON

    }


    /// <summary>
    /// Notr is 0, so an unset DecisionType reads as Notr, not as either decision.
    /// </summary>
    public enum DecisionType:int
    {
        Notr,
        Negative,
        Positive,
        Undecided = Notr,
        Denied = Negative,
        Granted = Positive
    }


    public enum DispositionType
    {
        None, // no lifecycle for this object
        Dispose,
        Transfer
    }
}
