/*
 * Exposes the parts of a WebDAV PROPFIND request: content and accept types, virtual directory,
 * resource path, depth, request kind and requested property names; only ResourcePath is writable.
 */
using System.Collections.Generic;
using Obroren.WebDAV.Abstractions;

namespace Obroren.WebDAV.Base
{
    public interface IPropFindRequest
    {
        EnumContentType ContentType { get;  }
        EnumAcceptType AcceptType { get; }

        string VirtualDirectory { get;  }
        IDavResourcePath     ResourcePath { get; set; }

        DepthType Depth { get; }

        PropertyRqType PropertyRequestType { get; }

        IList<string> PropertyNameList { get; } 

        bool IsPropRequested(string localName, bool needSpesific);

    }


}
