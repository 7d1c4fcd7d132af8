/*
 * Runs a search; the whole run and each returned path are wrapped in separate Results, so each can
 * fail on its own.
 */
using System.Collections.Generic;
using Obroren.Types;
using LanguageExt.Common;

namespace Obroren.Abstractions
{
    public interface ISearcher
    {
        Result<IEnumerable<Result<ResourcePath>>> Run(SearchParameters searchParameters);
    }
}
