/*
 * Applies property changes from the request body to one resource and answers with a multistatus
 * document holding a single response. The service is picked by the path's root segment, and a path
 * without a trailing slash that is missing as an entry is tried again as a container.
 * PropPatchRequest is built from the service, Accept type, path and body. Its Response call writes
 * the propstat elements into the writer. Every response carries an Ms-Author-Via: DAV header.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using Obroren.Base;
using Obroren.Base.Interfaces;
using Obroren.Base.Properties;
using Obroren.Common;
using Obroren.Web.DAV.Server.Handlers.PropPatch;
using Obroren.Web.DAV.Server.ResponseWriters;
using Microsoft.AspNetCore.Http;

namespace Obroren.Web.DAV.Server.Handlers
{
	public class PROPPATCH_Handler : IDavHandler
	{
		public string HttpMethod
		{
			get { return "PROPPATCH"; }
		}

		/// <summary>
		/// Implementation of PROPPATCH method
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
			try
			{
				// get the requested mime type from headers
				EnumAcceptType acceptType = WebDavHelper.GetAcceptType(context);

				// get the resource path
				ResourcePath resourcePath = ResourcePath.Create(WebDavHelper.GetRelativePath(context));

				// get the request body
				string requestBody = WebDavHelper.GetRequestBody(context);

				ResourcePath resource   = (resourcePath).GetRoot();
				string       serviceKey = (resource).Value.ToLowerInvariant();

				IDCServices service = serviceList.ContainsKey(serviceKey) ? serviceList[serviceKey] : serviceList["*"];

				if (!resourcePath.IsCollectionPath() && !service.ResourceExistsOperation.Run(resourcePath))
				{
					ContainerPath containerPath = new ContainerPath(resourcePath.Value + "/");
					if (service.ResourceExistsOperation.Run(containerPath))
					{
						resourcePath = containerPath;
					}
				}

				// put the request elements into the properties
				PropPatchRequest request = new PropPatchRequest(service,
					acceptType,
					resourcePath,
					requestBody);

				Dictionary<string, string> responseHeaders = new Dictionary<string, string>
				{
					{ "Ms-Author-Via", "DAV" }
				};

				// The nesting is multistatus, then the response array, then one response object
				// holding the href and the propstat array. Each End call closes the Start call
				// before it in reverse order, so any added element must keep that pairing.
				using (IWebWriter ww = WebWriters.GetWriter(request.AcceptType))
				{
					ww.WriteStartDocument("/res/proppatch.xslt");
					ww.WriteStartObject("multistatus", false, "D", "DAV:", true);
					ww.WriteStartArray("response");
					ww.WriteStartObject("response", true);
					// The href is the path after the container retry, so it can carry a trailing
					// slash the client did not send.
					ww.WriteElementString("href", request.RequestPath.Value);
					ww.WriteStartArray("propstat");
					request.Response(currentUser, ww);
					ww.WriteEndArray();
					ww.WriteEndObject();
					ww.WriteEndArray();
					ww.WriteEndObject();
					ww.WriteEndDocument();

					return new FuncResponse(HttpStatusCode.MultiStatus,
						Resources.MultiStatusResponse,
						ww.ToString(),
						WebDavHelper.AcceptTypeAsString(request.AcceptType),
						responseHeaders);
				}
			}
			catch (ObrorenException dex)
			{
				return FuncResponse.FromException(dex);
			}
		}
	}
}
