/*
 * Resolves the title of an entry or a container, giving either an ObrorenException or the title.
 */
using Obroren.Abstractions;
using Obroren.Common;
using LanguageExt;
using LanguageExt.Common;

namespace Obroren.Base.Interfaces;

public interface IGetTitleOperation
{
    Either<ObrorenException, string> Run(UserInfo currentUser, IEntry resource);

    Either<ObrorenException, string> Run(UserInfo currentUser, IContainer resource);
}
