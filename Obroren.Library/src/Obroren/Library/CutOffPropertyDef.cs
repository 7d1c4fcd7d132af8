/*
 * Describes the fixed cut-off resource property, pairing its name with the user privilege and the
 * repository feature that each of get, set and remove needs. The constructor sets all of these
 * values, and none can change afterwards. The forbidden messages are rebuilt on each read by
 * appending the property name to a shared resource string. Set and remove share the same message.
 */
using Obroren.Abstractions;
using Obroren.Base;
using Obroren.Base.Properties;
using Obroren.Storage.Abstractions;
using Obroren.Types;
using System.Text.Json.Serialization;

namespace Obroren.Library
{
    [Serializable]
    public class CutOffPropertyDef : IResourcePropertyDef
    {
        public Types.PropertyName Name { get; }

        /// <summary>
        /// The three privilege properties are left out of JSON output. The repository features and
        /// forbidden messages have public getters, so they are still written.
        /// </summary>
        [JsonIgnore]
        public UserAction RequiredPrivilegeForGet { get; }
        [JsonIgnore]
        public UserAction RequiredPrivilegeForSet { get; }
        [JsonIgnore]
        public UserAction RequiredPrivilegeForRemove { get; }
        public RepositoryFeature RequiredRepositoryFeatureForGet { get; }
        public RepositoryFeature RequiredRepositoryFeatureForSet { get; }
        public RepositoryFeature RequiredRepositoryFeatureForRemove { get; }
        public string ForbiddenMessageForGet => $"{Resources.AccessForbiddenForReadOnSource} Property Name : {Name}";
        public string ForbiddenMessageForSet => $"{Resources.AccessForbiddenChangeAttribute} Property Name : {Name}";
        public string ForbiddenMessageForRemove => $"{Resources.AccessForbiddenChangeAttribute} Property Name : {Name}";

        public CutOffPropertyDef()
        {
            Name = PropertyNames.CutOff;
            RequiredPrivilegeForGet = UserAction.ReadProperties;
            RequiredPrivilegeForSet = UserAction.WriteProperties;
            RequiredPrivilegeForRemove = UserAction.WriteProperties;
            RequiredRepositoryFeatureForGet = RepositoryFeature.CutOffPropertyGet;
            RequiredRepositoryFeatureForSet = RepositoryFeature.CutOffPropertySet;
            RequiredRepositoryFeatureForRemove = RepositoryFeature.CutOffPropertyDelete;
        }

        /// <summary>
        /// Returns only the property name, for example in log or message text.
        /// </summary>
        public override string ToString()
        {
            return $"{Name}";
        }
    }
}
