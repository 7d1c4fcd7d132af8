/*
 * Answers PROPFIND, and also GET when the host routes it through RunStatic, with a multistatus
 * document. The request path is resolved to a container or entry through the service keyed by its
 * root segment. That resource is fetched, and for depth One its children are gathered.
 * WritetoResponse then serialises everything through an IWebWriter chosen from the Accept type,
 * and points it at an XSLT stylesheet picked from the path's root. Service failures become their
 * error responses, and any other exception becomes 500.
 */
using System;
using System.Collections.Generic;
using System.Net;
using Obroren.Abstractions;
using Obroren.Base;
using Obroren.Base.Interfaces;
using Obroren.Base.Properties;
using Obroren.Common;
using Obroren.HelperLibrary;
using Obroren.Web.DAV.Server.Handlers.PropFind;
using Obroren.Web.DAV.Server.ResponseWriters;
using Microsoft.AspNetCore.Http;

namespace Obroren.Web.DAV.Server.Handlers
{
	public class PROPFIND_Handler : IDavHandler
	{
		public string HttpMethod
		{
			get { return "PROPFIND"; }
		}

		/// <summary>
		/// Implementation of PROPFIND method
		/// </summary>
		/// <param name="context"></param>
		/// <param name="currentUser"></param>
		/// <param name="serviceList"></param>
		/// <param name="mimeLookup"></param>
		/// <returns></returns>
		public FuncResponse Run(HttpContext context,
			UserInfo currentUser,
			Dictionary<string, IDCServices> serviceList,
			Func<ResourcePath, string> mimeLookup)
		{
			return RunStatic(context, currentUser, serviceList, mimeLookup);
		}

		public static FuncResponse RunStatic(HttpContext context,
			UserInfo currentUser,
			Dictionary<string, IDCServices> serviceList,
			Func<ResourcePath, string> mimeLookup)
		{
			try
			{
				// check whether the request is a GET
				bool isGet = context.Request.Method.Equals("get", StringComparison.OrdinalIgnoreCase);

				// get the requested mime type from headers
				EnumAcceptType acceptType = WebDavHelper.GetAcceptType(context);

				// get the depth from the headers
				DepthType depthFromHeader = WebDavHelper.GetRequestDepth(context);

				// get the request body
				string requestBody = WebDavHelper.GetRequestBody(context);

				// get the resource path
				ResourcePath resourcePath = ResourcePath.Create(WebDavHelper.GetRelativePath(context));

				ResourcePath resource   = (resourcePath).GetRoot();
				string       serviceKey = (resource).Value.ToLowerInvariant();

				IDCServices service = serviceList.ContainsKey(serviceKey) ? serviceList[serviceKey] : serviceList["*"];

				// namespace correction
				if (resourcePath.Value.Equals("/users/current/", StringComparison.OrdinalIgnoreCase))
				{
					return new FuncResponse(HttpStatusCode.Moved, "/users/current");
				}

				// As in the other handlers, a missing entry is tried again as a container. Unlike
				// PATCH there is no 404 here, so a missing resource is reported by the GetResource
				// failure below.
				if (!resourcePath.IsCollectionPath() && !service.ResourceExistsOperation.Run(resourcePath))
				{
					ContainerPath containerPath = new ContainerPath(resourcePath.Value + "/");
					if (service.ResourceExistsOperation.Run(containerPath))
					{
						resourcePath = containerPath;
					}
				}

				// A GET on the root container always lists its children, whatever Depth header was
				// sent.
				if (isGet && resourcePath.IsCollectionPath() &&
				    new ContainerPath(resourcePath.Value).IsRootPath())
				{
					depthFromHeader = DepthType.One;
				}

				// put the request elements into the properties
				IPropFindRequest pfr = new PropFindRequest(
					resourcePath,
					acceptType,
					depthFromHeader,
					requestBody);

				// setting the default response
				// collection path, we have minimum and maximum zero and one:
				// min: it has to be in namespace of collection
				// max: it has to be existing
				if (pfr.ResourcePath.IsCollectionPath())
				{
					return service.GetResourceOperation.GetResource(currentUser, new ContainerPath(pfr.ResourcePath.Value)).Match(
						res =>
						{
							return PropFindResponse(service,
								DavResource.Create(res),
								currentUser,
								pfr,
								mimeLookup);
						},
						FuncResponse.FromException);
				}

				// entry path
				return service.GetResourceOperation.GetResource(currentUser, new EntryPath(pfr.ResourcePath.Value)).Match(
					res =>
					{
						return PropFindResponse(service,
							DavResource.Create(res),
							currentUser,
							pfr,
							mimeLookup);
					},
					FuncResponse.FromException);
			}
			catch (ObrorenException dex)
			{
				return FuncResponse.FromException(dex);
			}
			catch (Exception ex)
			{
				return FuncResponse.FromException(new ObrorenException(HttpStatusCode.InternalServerError, ex.ToString()));
			}
		}

		/// <summary>
		/// Principal paths get a bare Container or Entry built from the path alone, without
		/// fetching. Other paths are fetched, and a path whose fetch fails is left out of the list
		/// without an error.
		/// </summary>
		private static IEnumerable<IDavResource> SubItemGatherer(IDCServices service,
			UserInfo currentUser,
			ContainerPath containerPath,
			ItemType itemType)
			
		{
			IEnumerable<ResourcePath> resourcePathList =
				service.GetSubResourcesOperation.GetSubResources(currentUser, containerPath);
			List<IDavResource> davResources = new List<IDavResource>();
			foreach (ResourcePath resourcePath in resourcePathList)
			{
				if (resourcePath.IsCollectionPath())
				{
					if (resourcePath.IsPrincipal())
					{
						davResources.Add(DavResource
							.Create(new Container(
								new ContainerPath(resourcePath.Value))));
					}
					else
					{
						service.GetResourceOperation
							.GetResource(currentUser, new ContainerPath(resourcePath.Value))
							.Match(
								subContainer => { davResources.Add(DavResource.Create(subContainer)); },
								ex =>
								{
								});
					}
				}
				else
				{
					if (resourcePath.IsPrincipal())
					{
						davResources.Add(DavResource
							.Create(new Entry(new EntryPath(resourcePath.Value))));
					}
					else
					{
						service.GetResourceOperation
							.GetResource(currentUser, new EntryPath(resourcePath.Value))
							.Match(
								entry => { davResources.Add(DavResource.Create(entry)); },
								ex =>
								{
								});
					}
				}
			}

			return davResources;
		}

		/// <summary>
		/// returns the propfind response of the resource
		/// </summary>
		/// <param name="services"></param>
		/// <param name="resource"></param>
		/// <param name="pfr"></param>
		/// <returns>the multistatus response, or the error response if gathering the sub items failed</returns>
		private static FuncResponse PropFindResponse(
			IDCServices services,
			IDavResource resource,
			UserInfo currentUser,
			IPropFindRequest pfr,
			Func<ResourcePath, string> mimeLookup)
		{
			FuncResponse PropfindResponse(IDavResource res)
			{
				IEnumerable<IDavResource> subItems = null;
				if (res.Path.IsCollectionPath())
				{
					// Children are gathered only for a collection at depth One or OneNoRoot. For
					// Zero and the Infinity depths, subItems stays null, so only the resource
					// itself can be written.
					if (pfr.Depth == DepthType.One || pfr.Depth == DepthType.OneNoRoot)
					{
						try
						{
							subItems = SubItemGatherer(services,
								currentUser,
								new ContainerPath(res.Path.Value),
								ItemType.All);
						}
						catch (ObrorenException dex)
						{
							// An ObrorenException while gathering replaces the whole multistatus
							// with that error response.
							return FuncResponse.FromException(dex);
						}
					}
				}

				return new FuncResponse(HttpStatusCode.MultiStatus,
					Resources.PropfindResponsePreparedInMultiStatusXml,
					WritetoResponse(services, res, subItems, currentUser, pfr, mimeLookup),
					WebDavHelper.AcceptTypeAsString(pfr.AcceptType));
			}

			return PropfindResponse(resource);
		}

		/// <summary>
		/// Examples: "/" gives "/res/root.xslt", "/users/" gives "/res/users.xslt", and "/foo/"
		/// gives "/res/documents.xslt". The entry "/users/bob" drops the last letter of "users" to
		/// give "/res/user.entry.xslt", and "/docs/a.txt" gives "/res/document.entry.xslt".
		/// </summary>
		private static string GetStyleSheetUri(ResourcePath resourcePath)
		{
			string styleSheet = string.Empty;
			if (resourcePath.IsCollectionPath())
			{
				if (resourcePath.Value == "/")
				{
					styleSheet = "root";
				}
				else
				{
					string resource = (resourcePath).GetRoot().ResourceName().ToLowerInvariant();
					styleSheet = (resource).EqualsAny(new[] { "users", "groups", "trash", "schemas" }, StringComparison.OrdinalIgnoreCase)
						? resource
						: "documents";
				}
			}
			else
			{
				string resource = (resourcePath).GetRoot().ResourceName().ToLowerInvariant();
				styleSheet = resource.EqualsAny(new[] { "users", "groups", "trash", "schemas" }, StringComparison.OrdinalIgnoreCase)
					? resource.Substring(0, resource.Length - 1) + ".entry"
					: "document.entry";
			}

			if (!string.IsNullOrEmpty(styleSheet))
			{
				return "/res/" + styleSheet + ".xslt";
			}

			return string.Empty;
		}

		private static string WritetoResponse(
			IDCServices services,
			IDavResource res,
			IEnumerable<IDavResource> subItems,
			UserInfo currentUser,
			IPropFindRequest pfr,
            Func<ResourcePath, string> mimeLookup)
		{
			using (IWebWriter ww = WebWriters.GetWriter(pfr.AcceptType))
			{
				ww.WriteStartDocument(GetStyleSheetUri(res.Path));
				ww.WriteStartObject("multistatus", false, "D", "DAV:", true);
				ww.WriteStartArray("response");

				// The NoRoot depths leave out the requested resource and write only its children.
				if (pfr.Depth != DepthType.InfinityNoRoot &&
				    pfr.Depth != DepthType.OneNoRoot)
				{
					Serialization.Serialize(currentUser, ww, pfr, res, services, mimeLookup);
				}

				// The resource is written first and then its children, in the order
				// SubItemGatherer returned them.
				if (pfr.Depth != DepthType.Zero && res.Path.IsCollectionPath() && subItems != null)
				{
					foreach (IDavResource item in subItems)
					{
						Serialization.Serialize(currentUser, ww, pfr, item,services, mimeLookup);
					}
				}

				// The End calls mirror the Start calls above in reverse order and must stay paired
				// with them.
				ww.WriteEndArray();
				ww.WriteEndObject();
				ww.WriteEndDocument();
				return ww.ToString();
			}
		}
	}
}
