/*
 * The contract for a parsed PROPFIND request, implemented by PropFindRequest. HasProp answers
 * whether a given property name was requested.
 */
using System.Collections.Generic;
using Obroren.Common;
using Obroren.Abstractions;
using Obroren.Base;

namespace Obroren.Web.DAV.Server
{
    public interface IPropFindRequest
    {
        ResourcePath ResourcePath { get; set; }
        DepthType Depth { get; }
        EnumAcceptType AcceptType { get; }
        PropertyRqType PropertyRequestType { get; }
        IList<string> PropertyNameList { get; }

        bool HasProp(string localName, bool needSpesific);

    }
}
