/*
 * Builds the result of a FUNC command: an HTTP status, an application sub-status, a message, a
 * UTF-8 encoded body, a content type and a header set. Each constructor starts from the three
 * static default headers. When a header dictionary is passed, that same dictionary is kept and
 * only gets the defaults it lacks, so the caller's values win. Static factories cover common
 * results, and FromExceptionAsJson builds on FromException to turn an exception into a JSON error
 * body.
 */
using System.Net;
using Obroren.WebDAV.Abstractions;
using System.Text;


namespace Obroren.WebDAV.Base;

/**
 * Describes the result of the execution of FUNC-commands.
 */
public class FuncResponse : IFuncResponse
{
    /// <summary>
    /// Shared by every instance and only read. Constructors copy its entries into each instance's
    /// header dictionary, so a change to one response's Headers never reaches these defaults.
    /// </summary>
    private static readonly Dictionary<string, string> defaultHeaders = new()
    {
            { "Ms-Author-Via", "DAV" }, { "DAV", "1,2" }, { "SERVER", "OBROREN" }
    };

    /// <summary>
    /// Stays 0 unless a constructor taking subStatusCode sets it. FromException fills it from a
    /// DAVException's SubStatusCode.
    /// </summary>
    private readonly int _appErrorCode = 0;

    private readonly byte[] _content;
    private readonly Dictionary<string, string> _headers;
    private readonly string _message = string.Empty;
    private readonly HttpStatusCode _statusCode = HttpStatusCode.OK;
    private readonly string _contentType = string.Empty;
    public FuncResponse(HttpStatusCode httpStatusCode, string message, string content, string contentType)
    {
        _statusCode = httpStatusCode;
        _appErrorCode = 0;

        _message = message ?? string.Empty;
        _contentType = contentType ?? string.Empty;
        // The string body is stored as UTF-8 bytes. A null content gives an empty array, not null.
        _content = Encoding.UTF8.GetBytes(content ?? string.Empty);
            
        _headers = new Dictionary<string, string>(defaultHeaders.Count);
        
        foreach (var kvp in defaultHeaders)
        {
            _headers.Add(kvp.Key, kvp.Value);
        }
    }
    
    /// <summary>
    /// Convenience overload with an empty content type, and an empty message and body unless they
    /// are given.
    /// </summary>
    public FuncResponse(HttpStatusCode httpStatusCode, string message = "", string content = "")
        : this(httpStatusCode, message, content, string.Empty)
    {
    }

    public FuncResponse(HttpStatusCode httpStatusCode, int subStatusCode, string message, string content, string contentType)
    {
        _statusCode = httpStatusCode;
        _appErrorCode = subStatusCode;

        _message = message ?? string.Empty;
        _content = Encoding.UTF8.GetBytes(content ?? string.Empty);
        _contentType = contentType ?? string.Empty;
        _headers = new Dictionary<string, string>();
        
        foreach (var kvp in defaultHeaders)
        {
            _headers.Add(kvp.Key, kvp.Value);
        }
    }
    
    public FuncResponse(HttpStatusCode httpStatusCode, string message, string content, string contentType, Dictionary<string, string> headers)
    {
        _statusCode = httpStatusCode;
        _appErrorCode = 0;

        _message = message ?? string.Empty;
        _contentType = contentType ?? string.Empty;
        _content = Encoding.UTF8.GetBytes(content ?? string.Empty);
            
        _headers = headers ?? new Dictionary<string, string>();
        
        // The passed dictionary itself is kept and receives the missing defaults, so the caller
        // sees the added entries. A key already present, matched by that dictionary's own
        // comparer, keeps the caller's value: a SERVER entry passed in is not replaced by OBROREN.
        if (headers != null)
        {
            _headers = headers;
            
            foreach (var kvp in defaultHeaders)
            {
                if (!_headers.ContainsKey(kvp.Key))
                {
                    _headers.Add(kvp.Key, kvp.Value);      
                }
            }
        }
        else
        {
            _headers = new Dictionary<string, string>(defaultHeaders.Count);
            
            foreach (var kvp in defaultHeaders)
            {
                _headers.Add(kvp.Key, kvp.Value);      
            }
        }
    }
    
    /// <summary>
    /// Same header merge as the previous constructor, plus an application sub-status.
    /// </summary>
    public FuncResponse(HttpStatusCode httpStatusCode, int subStatusCode, string message, string content, string contentType, Dictionary<string, string> headers)
    {
        _statusCode = httpStatusCode;
        _appErrorCode = subStatusCode;

        _message = message ?? string.Empty;
        _content = Encoding.UTF8.GetBytes(content ?? string.Empty);
        _contentType = contentType ?? string.Empty;
        
        if (headers != null)
        {
            _headers = headers;
            
            foreach (var kvp in defaultHeaders)
            {
                if (!_headers.ContainsKey(kvp.Key))
                {
                    _headers.Add(kvp.Key, kvp.Value);      
                }
            }
        }
        else
        {
            _headers = new Dictionary<string, string>(defaultHeaders.Count);
            
            foreach (var kvp in defaultHeaders)
            {
                _headers.Add(kvp.Key, kvp.Value);      
            }
        }
    }

    /// <summary>
    /// Takes raw bytes, so there is no encoding step and the array reference is stored as passed.
    /// The sub-status keeps its field default of 0.
    /// </summary>
    public FuncResponse(HttpStatusCode httpStatusCode, string message, byte[] content, string contentType, Dictionary<string, string> headers)
    {
        _statusCode = httpStatusCode;
        _message = message ?? string.Empty;
        _content = content;
        _contentType = contentType ?? string.Empty;
        
        if (headers != null)
        {
            _headers = headers;
            
            foreach (var kvp in defaultHeaders)
            {
                if (!_headers.ContainsKey(kvp.Key))
                {
                    _headers.Add(kvp.Key, kvp.Value);      
                }
            }
        }
        else
        {
            _headers = new Dictionary<string, string>(defaultHeaders.Count);
            
            foreach (var kvp in defaultHeaders)
            {
                _headers.Add(kvp.Key, kvp.Value);      
            }
        }
    }

    public HttpStatusCode HttpStatusCode => _statusCode;
    
    public int AppErrorCode => _appErrorCode;

    public string Message => _message;
        
    public string ContentType => _contentType;

    /// <summary>
    /// Returns the live dictionary, so edits through it change this response. For constructors
    /// given a headers dictionary, they also change the caller's dictionary.
    /// </summary>
    public Dictionary<string, string> Headers => _headers;
    public byte[] Content => _content;

    public static FuncResponse OK(string content, string contentType)
    {
        return new FuncResponse(HttpStatusCode.OK, string.Empty, content, contentType);
    }

    public static FuncResponse NotFound()
    {
        return new FuncResponse(HttpStatusCode.NotFound, string.Empty, string.Empty, string.Empty);
    }

    /// <summary>
    /// A canceled command is reported as 409 Conflict, with no message or body.
    /// </summary>
    public static FuncResponse Canceled()
    {
        return new FuncResponse(HttpStatusCode.Conflict, string.Empty, string.Empty, string.Empty);
    }
    
    public static FuncResponse MessageOnly(HttpStatusCode httpStatusCode, string message)
    {
        return new FuncResponse(httpStatusCode , message, string.Empty, string.Empty);
    }

    /// <summary>
    /// Only backslashes and double quotes are escaped, and backslashes go first so the backslashes
    /// added for quotes are not doubled. For example, the message C:\x becomes the error value
    /// C:\\x. The status comes from FromException, and the body is labelled text/plain.
    /// </summary>
    public static FuncResponse FromExceptionAsJson(Exception ex)
    {
        FuncResponse result = FromException(ex);
    
        string errContent = result.Message
                    .Replace("\\", "\\\\")
                    .Replace("\"", "\\\"");
    
        return new FuncResponse(result.HttpStatusCode, result.Message
            , "{\"success\": false, \"error\": \"" + errContent + "\"}", "text/plain");
    }

    /// <summary>
    /// A DAVException keeps its status and sub-status and has an empty body. Other exceptions give
    /// 500 with the exception message and an empty plain-text body.
    /// </summary>
    public static FuncResponse FromException(Exception ex)
    {
        if (ex is DAVException davException)
        {
            return new FuncResponse(davException.HttpStatusCode, davException.SubStatusCode, davException.Message, string.Empty, string.Empty);
        }
        
        return new FuncResponse(HttpStatusCode.InternalServerError, ex.Message, string.Empty, "text/plain");
    }
}
