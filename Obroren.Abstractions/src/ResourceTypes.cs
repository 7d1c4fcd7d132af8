using Obroren.Types;

namespace Obroren.Abstractions
{
    /// <summary>
    /// What exists at a path: nothing, an entry or a collection. Names that mean the same share
    /// one value, and nothing is the only value not above zero.
    /// </summary>
    public enum ExistResult
    {
        DoesNotExist = 0,
        None = DoesNotExist,
        No = DoesNotExist,
        NotExist = DoesNotExist,
        NotExists = DoesNotExist,
        NotExisted = DoesNotExist,
        DoesntExists = DoesNotExist,
        NotFound = DoesNotExist,
        MayCreate = DoesNotExist,
        EntryExists = 1,
        Entry = EntryExists,
        ExistAsFile = EntryExists,
        Exist = EntryExists,
        CollectionExists = 2,
        Collection = CollectionExists,
        Container = CollectionExists,
        ExistAsDirectory = CollectionExists
    }

    /// <summary>
    /// How far a lock reaches: the resource, its children, or the whole subtree.
    /// </summary>
    public enum LockDepth
    {
        Zero,
        One,
        Infinity,
        Deep = Infinity
    }

    /// <summary>
    /// Which sub-resources a listing returns.
    /// </summary>
    public enum ObjectType
    {
        All,
        Container,
        Entry
    }

    /// <summary>
    /// What a copy takes along besides the content of the latest version. By default everything
    /// goes along, as a move between storages needs.
    /// </summary>
    public class CopyOptions
    {
        public bool IncludeSubItems { get; set; } = true;
        public bool IncludeVersions { get; set; } = true;
        public bool IncludeMetas { get; set; } = true;
        public bool IncludeAces { get; set; } = true;
        /// <summary>
        /// Owner of the copy; empty keeps the owner of the source.
        /// </summary>
        public string Owner { get; set; } = string.Empty;
    }

    /// <summary>
    /// The stored property names as PropertyName values; they convert to the same strings as
    /// PropertyName's constants.
    /// </summary>
    public static class PropertyNames
    {
        public static readonly Types.PropertyName Title = new(PropertyName.Title);
        public static readonly Types.PropertyName Description = new(PropertyName.Description);
        public static readonly Types.PropertyName Owner = new(PropertyName.Owner);
        public static readonly Types.PropertyName ACL = new(PropertyName.ACL);
        public static readonly Types.PropertyName Lock = new(PropertyName.Lock);
        public static readonly Types.PropertyName CutOff = new("cutoff");
    }
}
