/*
 * Success-or-error containers: Result carries only an outcome, while Result<TValue> also carries a
 * non-null value, and each fixes its state once in a constructor. Reading Error on a success, or
 * the value on a failure, throws. ResultExtensions branch on IsSuccess and hand the value or the
 * exception to caller callbacks, so callers can chain or finish work without checking the state
 * themselves, and a failure passes its original exception along.
 */
namespace Obroren.Functional;

public class Result
{
    private readonly Exception? _error;
    private readonly bool _isSuccess;
    public bool IsSuccess => _isSuccess;
    /// <summary>
    /// A success stores no error, so reading this on a success throws instead of returning null;
    /// check IsSuccess first.
    /// </summary>
    public Exception Error => _error ?? throw new NullReferenceException("funcResult error is NULL");
    public override string ToString()
    {
        // A success renders as an empty string, and a failure renders as the exception's own text.
        if (_isSuccess)
        {
            return string.Empty;
        }
        
        return _error?.ToString() ?? string.Empty;
    }

    public Result()
    {
        _error = null;
        _isSuccess = true;
    }

    public Result(Exception error)
    {
        // Null is refused here, so a failed Result always carries an exception for Error to
        // return.
        _error = error ?? throw new NullReferenceException("Result error cannot be NULL in Exception case.");
        _isSuccess = false;
    }

    public static Result Ok() => new();
    public static Result Fail(Exception error) => new(error);
    public static Result Fail(string message) => new (new Exception(message));
}

public class Result<TValue>
{
    private readonly TValue? _value;
    private readonly Exception? _error;
    private readonly bool _isSuccess;
    public bool IsSuccess => _isSuccess;
    public bool IsFailure => !_isSuccess;

    /// <summary>
    /// The value of a success; on failure it throws as ValueOrThrow does.
    /// </summary>
    public TValue Value => ValueOrThrow();
    
    /// <summary>
    /// On failure this throws the stored exception itself, not a wrapper; for example, Fail(new
    /// TimeoutException()) makes this throw that TimeoutException.
    /// </summary>
    public TValue ValueOrThrow() =>
        _isSuccess && _value != null ? _value : throw _error ?? new NullReferenceException("funcResult error is NULL");

    /// <summary>
    /// A failure yields alterValue instead of throwing, and a success returns its held value
    /// through ValueOrThrow.
    /// </summary>
    public TValue ValueOrElse(TValue alterValue) =>
        !_isSuccess || _value == null ? alterValue : ValueOrThrow();

    public Exception Error => _error ?? throw new NullReferenceException("funcResult error is NULL");

    public override string ToString()
    {
        if (_isSuccess)
        {
            // A success shows its value's text; for example, Ok(42) prints 42.
            return _value?.ToString() ?? string.Empty;
        }
        else if (_error != null)
        {
            return _error.ToString() ?? string.Empty;
        }

        return string.Empty;
    }

    public Result(TValue value)
    {
        // Null is refused, so a successful result holds a value and ValueOrThrow's null check
        // passes for it.
        _value = value ?? throw new NullReferenceException("Result value cannot be NULL in value case.");
        _error = null;
        _isSuccess = true;
    }

    public Result(Exception error)
    {
        _error = error ?? throw new NullReferenceException("Result error cannot be NULL in Exception case.");
        _value = default;
        _isSuccess = false;
    }
    
    public static Result<TValue> Ok(TValue value) => new Result<TValue>(value);
    public static Result<TValue> Fail(Exception error) => new Result<TValue>(error);
}

public static class ResultExtensions
{
    /// <summary>
    /// Runs selector on a success's value and wraps the output as a new success. A failure is
    /// re-wrapped as Result&lt;TR&gt; with the same exception, and selector is not run. If selector
    /// throws, that exception propagates instead of becoming a failed result.
    /// </summary>
    public static Result<TR> Select<TV,TR>(this Result<TV> result, Func<TV, TR> selector)
    {
        if (result.IsSuccess)
        {
            return Result<TR>.Ok(selector(result.ValueOrThrow()));
        }
        
        return Result<TR>.Fail(result.Error);
    }

    /// <summary>
    /// Awaits the incoming result first, then on success returns whatever result selectorAsync
    /// produces, so that step may itself fail; on failure the async selector is skipped.
    /// </summary>
    public static async Task<Result<TR>> SelectAsync<TV, TR>(this Task<Result<TV>> task,
        Func<TV, Task<Result<TR>>> selectorAsync)
    {
        var result = await task;
        if (result.IsSuccess)
        {
            return await selectorAsync(result.ValueOrThrow());
        }
        
        return Result<TR>.Fail(result.Error);
    }

    public static void IfSome<TV>(this Result<TV> result, Action<TV> action) // Used for void methods.
    {
        if (result.IsSuccess)
        {
            action(result.ValueOrThrow());
        }
    }

    public static void IfSome(this Result result, Action action) // Used for void methods. Doesn't have the value parameter.
    {
        if (result.IsSuccess)
        {
            action();
        }
    }

    /// <summary>
    /// Exactly one of the two callbacks runs, chosen by IsSuccess, and its task is awaited before
    /// this one completes.
    /// </summary>
    public static async Task MatchAsync<TV>(this Result<TV> result, Func<TV, Task> valueActionAsync,
        Func<Exception, Task> exceptionActionAsync)
    {
        if (result.IsSuccess)
        {
            await valueActionAsync(result.ValueOrThrow());
        }
        else
        {
            await exceptionActionAsync(result.Error);
        }
    }

    public static void Match(this Result result, Action succesAction, Action<Exception> exceptionAction) // For void methods.
    {
        if (result.IsSuccess)
        {
            succesAction();
        }
        else
        {
            exceptionAction(result.Error);
        }
    }
    
    public static void Match<TV>(this Result<TV> result, Action<TV> valueAction, Action<Exception> exceptionAction) // For void methods.
    {
        if (result.IsSuccess)
        {
            valueAction(result.ValueOrThrow());
        }
        else
        {
            exceptionAction(result.Error);
        }
    }

    public static TR Match<TV,TR>(this Result<TV> result, Func<TV, TR> valueFunc, Func<Exception, TR> exceptionFunc)
    {
        if (result.IsSuccess)
        {
            return valueFunc(result.ValueOrThrow());
        }
        return exceptionFunc(result.Error);
    }

    public static TR Match<TR>(this Result result, Func<TR> successFunc, Func<Exception, TR> exceptionFunc)
    {
        if (result.IsSuccess)
        {
            return successFunc();
        }

        return exceptionFunc(result.Error);
    }

    /// <summary>
    /// The chosen callback is awaited before returning, so the caller gets its unwrapped value or
    /// its exception.
    /// </summary>
    public static async Task<TR> MatchAsync<TV, TR>(this Result<TV> result, Func<TV, Task<TR>> valueFuncAsync,
        Func<Exception, Task<TR>> exceptionFuncAsync)
    {
        TR retVal;
        if (result.IsSuccess)
        {
            retVal =  await valueFuncAsync(result.ValueOrThrow());
        }
        else
        {
            retVal = await exceptionFuncAsync(result.Error);
        }

        return retVal;
    }
}
