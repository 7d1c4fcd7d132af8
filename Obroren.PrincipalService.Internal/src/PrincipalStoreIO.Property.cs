using System.Xml.Linq;

using Obroren.PrincipalService.Abstractions;
using Obroren.Types;

using Microsoft.Extensions.Options;

namespace Obroren.PrincipalService.Internal;

public partial class PrincipalStoreIO
{
    /// <summary>
    /// The user's properties live in the sibling folder /users/{user}.obroren, not inside the user
    /// file.
    /// </summary>
    public Task<string?> GetPropertyValueAsync(UserId userName, PropertyName propName, string? defaultValue)
    {
        var parentFolder = new ContainerPath("/users/");
        var userNameFull = parentFolder.AppendEntryName((string)userName);
        return GetPropValueAsync(userNameFull, propName, defaultValue);
    }

    public Task RemovePropertyAsync(UserId userName, PropertyName propertyName)
    {
        var parentFolder = new ContainerPath("/users/");
        var userNameFull = parentFolder.AppendEntryName((string)userName);
        return RemovePropertyAsync(userNameFull, propertyName);
    }

    public Task SetPropertyValueAsync(UserId userName, PropertyName propertyName, string? content)
    {
        var parentFolder = new ContainerPath("/users/");
        var userNameFull = parentFolder.AppendEntryName((string)userName);
        return SetPropertyValueAsync(userNameFull, propertyName, content);
    }



    /// <summary>
    /// This builds &lt;propertyName&gt;&lt;key&gt;value&lt;/key&gt;…&lt;/propertyName&gt;. Entries
    /// with a null value are left out. The property name and every key must be valid XML names, or
    /// parsing throws and the error is wrapped.
    /// </summary>
    public async Task SetPropertyKeyValueCollectionAsync(UserId userName, PropertyName propertyName, Dictionary<string, string> values)
    {
        try
        {
            // For example, "meta.claim" with {"city":"Oslo"} gives a meta.claim root with one
            // <city>Oslo</city> child.
            XDocument collectionXml = XDocument.Parse($"<{(string)propertyName} />");
            if (collectionXml.Root == null) throw new Exception("xml root node not found.");
            foreach (var key in values.Keys)
            {
                var value = values[key] ?? null;
                if (value != null)
                {
                    XElement node = new XElement(XName.Get(key));
                    node.SetValue(value);
                    collectionXml.Root.Add(node);
                }
            }

            await SetPropertyValueAsync(
                userName,
                propertyName,
                collectionXml.ToString()
            );
        }
        catch (Exception e)
        {
            throw new Exception("Principal Store IO - cannot write the property file :" + userName.ToString() + ":" + (string)propertyName + " \n" + e.Message, e);
        }
    }

    /// <summary>
    /// Get meta data list of user.
    /// Collects the <c>meta.*</c> meta data of the user.
    /// Returns the read meta data in the form of <c>Dictionary&lt;string, Dictionary&lt;string, string&gt;&gt;</c>.
    /// Usernames in the result are the file names in the users folder. This may include de-normalized user names from other systems.
    /// <para><c>/users/{userId}/meta.*</c></para>
    /// </summary>
    /// <param name="userName">Username</param>
    /// <returns>
    /// User meta data.
    /// <para><c>Dictionary&lt;string, Dictionary&lt;string, string&gt;&gt;</c></para>
    /// </returns>
    /// <exception cref="Exception">
    /// IO Can not Exceptio
    /// </exception>
    public async Task<Dictionary<string, Dictionary<string, string>>> GetMetaCollectionAsync(UserId userName)
    {
        // There is no try here, so read or XML errors from the individual files reach the caller.
        var userContainerPath = new ContainerPath("/users/");
        var userproperyoFolder = userContainerPath.AppendEntryName((string)userName);

        var propertyInfoContainer = PropertyFileDirectory(userproperyoFolder);

        Dictionary<string, Dictionary<string, string>> metaDataCollectionData = new();

        // A user without a property folder gets an empty dictionary, not an error.
        if (!propertyInfoContainer.Exists)
            return metaDataCollectionData;

        // Non-meta property files are stored with a leading '.', so this pattern only matches meta
        // files. The result keys are the file names, e.g. "meta.claim".
        var metaDataParentFolders = propertyInfoContainer.GetFiles("meta.*");

        foreach (var metaDataParentFolder in metaDataParentFolders)
        {
            var metaName = metaDataParentFolder.Name;
            // The file name is passed back as the property name. It reaches the same file only
            // while that name is still treated as meta, meaning no '.' prefix is added.
            var metaDatas = await GetKeyValueCollectionAsync(userName, new(metaName));
            // Empty or whitespace-only files read as null and are left out.
            if (metaDatas != null)
                metaDataCollectionData.Add(metaName, metaDatas);
        }

        return metaDataCollectionData;
    }


    /// <summary>
    /// Returns the values ​​of the <see cref="UserId"/>, <see cref="PropertyFileLocation(EntryPath, PropertyName)"/> separated by <c>xml</c> as a dictionary.
    /// Returns <c>null</c> if the value does not exist.
    /// <para><c>/users/{userId}/{propertyName}</c></para>
    /// </summary>
    /// <param name="userName">The value is <see cref="UserId"/>.</param>
    /// <param name="propertyName">Property name in the file.<br/>
    /// Caution! The extension used to store the property can be omitted. 
    /// For example, if your file name is <b>meta.claim.xml</b>, the file name you will use must be <c>meta.claim</c>.</param>
    /// <returns>Key-Value collection of property. <c>null</c> if there is no property file.</returns>
    public async Task<Dictionary<string, string>?> GetKeyValueCollectionAsync(UserId userName, PropertyName propertyName)
    {
        var content = await GetPropertyValueAsync(userName, propertyName, null);
        // A missing file and a whitespace-only file both arrive here as null.
        if (string.IsNullOrEmpty(content))
            return null;


        Dictionary<string, string> metaDatas = new();

#nullable disable
        var collectionXml = XDocument.Parse(content);
        if (collectionXml.Root == null)
            throw new Exception($"xml root node not found in property file " +
                    $"UserId:{userName} PropertyName:{propertyName}");


        // Only direct children are read. A repeated element name makes Dictionary.Add throw.
        foreach (var node in collectionXml.Root.Elements())
        {
            metaDatas.Add(node.Name.LocalName, node.Value);
        }
#nullable restore

        return metaDatas;
    }
}
