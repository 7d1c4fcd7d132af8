/*
 * An optional value modelled as two classes behind one interface: Some holds a value and passes it
 * to each callback, while None holds nothing and skips them. On None, Map and Bind return a fresh
 * None of the new type, so a chain of calls stops changing anything after the first empty step,
 * and Or supplies the fallback at the end.
 */
using System.Text.Json.Serialization;

// ReSharper disable once CheckNamespace
namespace Obroren.Functional;

public interface IOption<T>
{
    TResult Match<TResult>(Func<T,TResult> onSome, Func<TResult> onNone);
    IOption<TResult> Bind<TResult>(Func<T, IOption<TResult>> f);
    IOption<TResult> Map<TResult>(Func<T,TResult> f);
    void IfSome(Action<T> onSome);
    bool IsSome { get; }
    T Or(T aDefault);
}

public class None<T>  : IOption<T>
{
    public TResult Match<TResult>(Func<T, TResult> f, Func<TResult> onNone) => onNone();
    public void IfSome(Action<T> f) {}
    [JsonIgnore]
    public bool IsSome => false;
    public IOption<TResult> Bind<TResult>(Func<T, IOption<TResult>> f) => new None<TResult>();
    public IOption<TResult> Map<TResult>(Func<T, TResult> f) => new None<TResult>();
    public T Or(T aDefault) => aDefault;
}

[Serializable]
public class Some<T> : IOption<T>
{
    private readonly T _data;
    public Some(T data)
    {
        _data = data;
    }
    public static IOption<T> Of(T data) => new Some<T>(data);
    [JsonIgnore]
    public bool IsSome => true;
    public TResult Match<TResult>(Func<T, TResult> onSome, Func<TResult> f) => onSome(_data);
    /// <summary>
    /// Unlike Map, the callback's own option is returned as is, so f can turn a Some into a None.
    /// </summary>
    public IOption<TResult> Bind<TResult>(Func<T, IOption<TResult>> f) => f(_data);
    public IOption<TResult> Map<TResult>(Func<T, TResult> f) => new Some<TResult>(f(_data));
    public void IfSome(Action<T> onSome) => onSome(_data);
    public T Or(T f) => _data;
}
