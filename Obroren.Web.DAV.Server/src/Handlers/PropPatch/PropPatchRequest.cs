/*
 * Parses a PROPPATCH body into an ordered list of patch sections, then applies each property
 * change through the operations of an IDCServices instance. The constructor reads the body
 * (converting JSON to XML first), keeps its root in xmlObj and calls ParseRequest. Any failure in
 * these steps becomes an ObrorenException with status 400. Response must be called afterwards. It
 * walks the sections and, for each known property or meta entry, runs the matching operation and
 * writes a propstat entry with the resulting status to the IWebWriter. A value that fails
 * validation is reported as a 412 propstat rather than thrown.
 */
using System;
using System.Net;
using System.Collections.Generic;
using System.Xml.Linq;
using Newtonsoft.Json;
using Obroren.Common;
using Obroren.Base;
using Obroren.Base.Interfaces;
using Obroren.HelperLibrary;
using Obroren.Web.DAV.Server.ResponseWriters;


namespace Obroren.Web.DAV.Server.Handlers.PropPatch
{
    using Properties = Obroren.Base.Properties;

    public class PropPatchRequest
    {
        private readonly EnumAcceptType _acceptType;
        private readonly ResourcePath resourcePath;
        /// <summary>
        /// Filled once by ParseRequest in document order, then read by Response.
        /// </summary>
        private List<PatchSection> _patchSections;
        private readonly IDCServices idcService;

        /// <summary>
        /// Holds the root element of the body once the constructor has run; ParseRequest iterates
        /// its children.
        /// </summary>
        public XElement xmlObj { get; set; }

        /// <summary>
        /// An empty or null body cannot be parsed and ends as 400. So does any body whose structure
        /// makes ParseRequest throw.
        /// </summary>
        public PropPatchRequest(IDCServices idcService, EnumAcceptType acceptType, ResourcePath resourcePath, string requestBody)
        {
            try
            {
                this.idcService = idcService;
                _patchSections = new List<PatchSection>();
                _acceptType = acceptType;
                this.resourcePath = resourcePath;

                if (_acceptType == EnumAcceptType.JSON)
                {
                    xmlObj = JsonConvert.DeserializeXNode(requestBody, null, true).Root;
                }
                else
                {
                    var doc = XDocument.Parse(requestBody);
                    xmlObj = doc.Root;
                }

                this.ParseRequest();
            }
            catch (Exception ex)
            {
                throw new ObrorenException(HttpStatusCode.BadRequest, Properties.Resources.BadRequest + ". Error occured while parsing request string. Error: " + ex.Message);
            }
        }
        public ResourcePath RequestPath
        {
            get { return resourcePath; }
        }
        public EnumAcceptType AcceptType
        {
            get { return _acceptType; }
        }
        /// <summary>
        /// Expects three levels under the root. The first is a method element such as set or
        /// remove. The second is a container whose own name is ignored. The third holds property
        /// elements whose local names become parameter keys. Example:
        /// &lt;propertyupdate&gt;&lt;set&gt;&lt;prop&gt;&lt;Description&gt;x&lt;/Description&gt;&lt;/prop&gt;&lt;/set&gt;&lt;/propertyupdate&gt;
        /// yields one section "set" with the parameter description = "x".
        /// </summary>
        private void ParseRequest()
        {
            foreach (var childrenx1 in xmlObj.Elements())
            {
                // The raw name is matched case-sensitively against AllInArray, so "Set" is skipped
                // while "set" is accepted. The section keeps the lowercased form, and later checks
                // compare without regard to case. Elements whose names are not in the array
                // produce no section.
                var currentMethodName = childrenx1.Name.LocalName.ToLowerInvariant();
                if (StringOperations.IsStringInArray(childrenx1.Name.LocalName, Literals.PropPatchMethods.AllInArray, StringComparison.Ordinal))
                {
                    var patch = new PatchSection(currentMethodName);
                    foreach (var childrenx2 in childrenx1.Elements())
                    {
                        foreach (var childrenx3 in childrenx2.Elements())
                        {
                            var name = childrenx3.Name.LocalName.ToLowerInvariant();
                            // Meta properties keep their structure. Each child element of, for
                            // example, <meta.tags> becomes a name/value entry in a dictionary
                            // stored under the key meta.tags. Every other property keeps only its
                            // text.
                            if (name.StartsWith("meta.", StringComparison.OrdinalIgnoreCase))
                            {
                                var metalist = new Dictionary<string, object>();
                                foreach (var metaNode in childrenx3.Elements())
                                {
                                    if (metaNode.GetType() == typeof(XElement))
                                    {
                                        // Dictionary.Add throws on a repeated child name, and the
                                        // constructor turns that into a 400 response.
                                        metalist.Add(metaNode.Name.LocalName, metaNode.Value);
                                    }
                                }
                                patch.Parameters.Add(name, metalist);
                            }
                            else
                            {
                                // Value joins all descendant text, so any nested markup inside a
                                // property is flattened into one string.
                                var value = childrenx3.Value;
                                patch.Parameters.Add(name, value);
                            }
                        }
                    }
                    this._patchSections.Add(patch);
                }
            }
        }

        /// <summary>
        /// Sections run in document order, and properties within a section run in parameter-key
        /// order. A ObrorenException from one property becomes its status and the rest still run;
        /// any other exception stops the loop.
        /// </summary>
        public void Response(UserInfo currentUser, IWebWriter ww)
        {
            foreach (var patchMethod in _patchSections)
            {
                SetResourceProperties(currentUser, resourcePath, patchMethod, ww);
            }
        }
        /// <summary>
        /// For each key, the switch and the meta check run independently. Meta keys match no switch
        /// case, and no switch case starts with meta., so each key triggers at most one group of
        /// operations.
        /// </summary>
        private void SetResourceProperties(UserInfo currentUser, ResourcePath resourcePath, PatchSection patchSection, IWebWriter ww)
        {
            foreach (var key in patchSection.Parameters.Keys)
            {
                switch (key.ToLowerInvariant())
                {
                    // Owner, creation date, hidden and read-only are changed only in a set
                    // section. In any other section their keys are skipped and no propstat is
                    // written for them.
                    case "owner":
                        if (patchSection.MethodType.Equals(Literals.PropPatchMethods.methodSet, StringComparison.OrdinalIgnoreCase))
                        {
                            var newowner = patchSection.GetStringParameter(key);
                            SetOwner(currentUser, resourcePath, idcService.SetOwnerOperation, ww, newowner);
                        }
                        break;
                    // Description is acted on in every section. Outside a set section, including
                    // remove, the operation is called with an empty string.
                    case "description":
                        var newDescription = string.Empty;
                        if (patchSection.MethodType.Equals(Literals.PropPatchMethods.methodSet, StringComparison.OrdinalIgnoreCase))
                        {
                            newDescription = patchSection.GetStringParameter(key);
                        }
                        SetDescription(currentUser, resourcePath, idcService.SetDescriptionOperation, ww, newDescription);
                        break;
                    case "creationdate":
                        if (patchSection.MethodType.Equals(Literals.PropPatchMethods.methodSet, StringComparison.OrdinalIgnoreCase))
                        {
                            var newCreationdateText = patchSection.GetStringParameter(key);
                            SetCreationDate(currentUser, resourcePath, idcService.SetCreationDateOperation, ww, newCreationdateText);
                        }
                        break;
                    case "ishidden":
                        if (patchSection.MethodType.Equals(Literals.PropPatchMethods.methodSet, StringComparison.OrdinalIgnoreCase))
                        {
                            var attVal = patchSection.GetStringParameter(key);
                            SetHiddenAttribute(currentUser, resourcePath, idcService.SetHiddenAttributeOperation, ww, attVal);
                        }
                        break;
                    case "isreadonly":
                        if (patchSection.MethodType.Equals(Literals.PropPatchMethods.methodSet, StringComparison.OrdinalIgnoreCase))
                        {
                            var attVal = patchSection.GetStringParameter(key);
                            SetReadOnlyAttribute(currentUser, resourcePath, idcService.SetReadOnlyAttributeOperation, ww, attVal);
                        }
                        break;
                    // Runs for any section type, set or not, and passes the raw text on to be
                    // parsed.
                    case "win32fileattributes":
                        SetWin32fileAttributes(currentUser, resourcePath, idcService, ww, patchSection.GetStringParameter(key));
                        break;
                }

                if (key.StartsWith("meta.", StringComparison.OrdinalIgnoreCase))
                {
                    if (patchSection.MethodType.Equals(Literals.PropPatchMethods.methodSet, StringComparison.OrdinalIgnoreCase))
                    {
                        // The cast holds because ParseRequest stores a dictionary for exactly
                        // those lowercased keys that start with meta.
                        var newValuesObj = (Dictionary<string, object>)patchSection.Parameters[key];
                        SetMeta(currentUser, resourcePath, idcService.SetMetaOperation, ww, key, newValuesObj);
                    }

                    // Sections with any other method, such as the password methods, write nothing
                    // for meta keys.
                    if (patchSection.MethodType.Equals(Literals.PropPatchMethods.methodRemove, StringComparison.OrdinalIgnoreCase))
                    {
                        RemoveMeta(currentUser, resourcePath, idcService.RemoveMetaOperation, ww, key);
                    }
                }
            }
        }
        /// <summary>
        /// Writes one propstat named after the meta key. On success it is OK with a success
        /// message; if the operation throws an ObrorenException, the propstat carries that
        /// exception's status and message.
        /// </summary>
        private static void SetMeta(UserInfo currentUser, ResourcePath resourcePath, ISetMetaOperation setMetaOperation, IWebWriter ww, string metaName, Dictionary<string, object> metaValues)
        {
            try
            {
                setMetaOperation.Run(currentUser, resourcePath, metaName, metaValues);
                PropStatSerilization.Serialize(ww, HttpStatusCode.OK, Properties.Resources.MetaDataSetSuccess, new string[] { metaName });
            }
            catch (ObrorenException ex)
            {
                PropStatSerilization.Serialize(ww, ex.HttpStatusCode, ex.Message, new string[] { metaName });
            }
        }
        private static void RemoveMeta(UserInfo currentUser, ResourcePath resourcePath, IRemoveMetaOperation removeMetaOperation, IWebWriter ww, string metaName)
        {
            try
            {
                removeMetaOperation.Run(currentUser, resourcePath, metaName);
                PropStatSerilization.Serialize(ww, HttpStatusCode.OK, Properties.Resources.MetaDataSetSuccess, new string[] { metaName });
            }
            catch (ObrorenException ex)
            {
                PropStatSerilization.Serialize(ww, ex.HttpStatusCode, ex.Message, new string[] { metaName });
            }
        }
        private static void SetOwner(UserInfo currentUser, ResourcePath resourcePath, ISetOwnerOperation setOwnerOperation, IWebWriter ww, string newOwner)
        {
            try
            {
                setOwnerOperation.Run(currentUser, resourcePath, newOwner);
                PropStatSerilization.Serialize(ww, HttpStatusCode.OK, Properties.Resources.OwnerSetSuccess, new string[] { Literals.DavProperty.Owner });
            }
            catch (ObrorenException ex)
            {
                PropStatSerilization.Serialize(ww, ex.HttpStatusCode, ex.Message, new string[] { Literals.DavProperty.Owner });
            }
        }
        private static void SetDescription(UserInfo currentUser, ResourcePath resourcePath, ISetDescriptionOperation op, IWebWriter ww, string newDescription)
        {
            try
            {
                op.Run(currentUser, resourcePath, newDescription);
                PropStatSerilization.Serialize(ww, HttpStatusCode.OK, Properties.Resources.DescriptionSetSuccess, new string[] { Literals.DavProperty.Desc });
            }
            catch (ObrorenException ex)
            {
                PropStatSerilization.Serialize(ww, ex.HttpStatusCode, ex.Message, new string[] { Literals.DavProperty.Desc });
            }
        }
        /// <summary>
        /// DateTime.TryParse uses the current culture. Text it rejects, such as "abc", yields a 412
        /// propstat and the operation is never called.
        /// </summary>
        private static void SetCreationDate(UserInfo currentUser, ResourcePath resourcePath, ISetCreationDateOperation op, IWebWriter ww, string newCreationdateText)
        {
            if (!DateTime.TryParse(newCreationdateText, out var newCreationDate))
            {
                PropStatSerilization.Serialize(ww, HttpStatusCode.PreconditionFailed, Properties.Resources.InvalidDate, new string[] { Literals.DavProperty.CreationDate });
                return;
            }
            try
            {
                op.Run(currentUser, resourcePath, newCreationDate);
                PropStatSerilization.Serialize(ww, HttpStatusCode.OK, Properties.Resources.CreationDateSetSuccess, new string[] { Literals.DavProperty.CreationDate });
            }
            catch (ObrorenException ex)
            {
                PropStatSerilization.Serialize(ww, ex.HttpStatusCode, ex.Message, new string[] { Literals.DavProperty.CreationDate });
            }
        }
        private static void SetHiddenAttribute(UserInfo currentUser, ResourcePath resourcePath, ISetHiddenAttributeOperation op, IWebWriter ww, string attributeValue)
        {
            // If StringOperations.ParseBool rejects the value, a 412 propstat is written and the
            // operation is not called.
            if (!StringOperations.ParseBool(attributeValue, out var attVal))
            {
                PropStatSerilization.Serialize(ww, HttpStatusCode.PreconditionFailed, Properties.Resources.InvalidBoolValue, new string[] { Literals.DavProperty.IsHidden });
                return;
            }
            try
            {
                op.Run(currentUser, resourcePath, attVal);
                PropStatSerilization.Serialize(ww, HttpStatusCode.OK, Properties.Resources.ResourceAttributeSetSuccess, new string[] { Literals.DavProperty.IsHidden });
            }
            catch (ObrorenException ex)
            {
                PropStatSerilization.Serialize(ww, ex.HttpStatusCode, ex.Message, new string[] { Literals.DavProperty.IsHidden });
            }
        }
        private static void SetReadOnlyAttribute(UserInfo currentUser, ResourcePath resourcePath, ISetReadOnlyAttributeOperation op, IWebWriter ww, string attributeValue)
        {
            if (!StringOperations.ParseBool(attributeValue, out var attVal))
            {
                PropStatSerilization.Serialize(ww, HttpStatusCode.PreconditionFailed, Properties.Resources.InvalidBoolValue, new string[] { Literals.DavProperty.IsReadOnly });
                return;
            }
            try
            {
                op.Run(currentUser, resourcePath, attVal);
                PropStatSerilization.Serialize(ww, HttpStatusCode.OK, Properties.Resources.ResourceAttributeSetSuccess, new string[] { Literals.DavProperty.IsReadOnly });
            }
            catch (ObrorenException ex)
            {
                PropStatSerilization.Serialize(ww, ex.HttpStatusCode, ex.Message, new string[] { Literals.DavProperty.IsReadOnly });
            }
        }
        /// <summary>
        /// Sets hidden and read-only together from a single numeric System.IO.FileAttributes value.
        /// Collection paths return at once and write no propstat, so this key gets no entry in the
        /// response.
        /// </summary>
        private static void SetWin32fileAttributes(UserInfo currentUser, ResourcePath resourcePath, IDCServices services, IWebWriter ww, string fileAttributesValue)
        {
            if (resourcePath.IsCollectionPath())
            {
                return;
            }

            // Text that is not an integer produces a 412 propstat under the name
            // win32fileattributes.
            if (!int.TryParse(fileAttributesValue, out var attribInt))
            {
                PropStatSerilization.Serialize(ww, HttpStatusCode.PreconditionFailed, Properties.Resources.InvalidBoolValue, new string[] { "win32fileattributes" });
                return;
            }

            // Example: "3" is ReadOnly (1) | Hidden (2), so both attributes are set true. "32"
            // (Archive only) sets both false, because any value without those bits clears them.
            var attributes = (System.IO.FileAttributes)attribInt;
            try
            {
                var isHidden = (attributes & System.IO.FileAttributes.Hidden) == System.IO.FileAttributes.Hidden;
                // Hidden is set before read-only. If the hidden operation throws an
                // ObrorenException, read-only is not touched and only that error is reported.
                services.SetHiddenAttributeOperation.Run(currentUser, resourcePath, isHidden);

                var isReadOnly = (attributes & System.IO.FileAttributes.ReadOnly) == System.IO.FileAttributes.ReadOnly;
                services.SetReadOnlyAttributeOperation.Run(currentUser, resourcePath, isReadOnly);

                PropStatSerilization.Serialize(ww, HttpStatusCode.OK, Properties.Resources.ResourceAttributeSetSuccess, new string[] { "win32fileattributes" });
            }
            catch (ObrorenException ex)
            {
                PropStatSerilization.Serialize(ww, ex.HttpStatusCode, ex.Message, new string[] { "win32fileattributes" });
            }

        }
    }
}
