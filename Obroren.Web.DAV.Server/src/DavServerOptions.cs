/*
 * Holds the dependencies the WebDAV server code uses: a MIME lookup function, named maps of
 * services and handlers, user, role and setting stores, and a logger. Everything is supplied once
 * through the constructor and exposed read-only. The dictionaries, however, are returned by
 * reference, so callers can change their contents. WriteError and WriteInfo forward messages to
 * the logger at error and information level.
 */
using System;
using System.Collections.Generic;
using Obroren.Base.Interfaces;
using Obroren.Common;
using Microsoft.Extensions.Logging;

namespace Obroren.Web.DAV.Server
{
    public sealed class DavServerOptions : IDisposable
    {
        private readonly Dictionary<string, IDCServices> services;
        public Dictionary<string, IDCServices> Services { get { return services; } }

        private readonly IUserStore userStore;
        public IUserStore UserStore { get { return userStore; } }

        private readonly IRoleStore roleStore;
        public IRoleStore RoleStore { get { return roleStore; } }

        private readonly ISettingStore settingStore;
        public ISettingStore SettingStore { get { return settingStore; } }

        private readonly ILogger logger;

        private readonly Dictionary<string, IDavHandler> davHandlers;
        public Dictionary<string, IDavHandler> DavHandlers { get { return davHandlers; } }

        public readonly Func<ResourcePath, string> mimeLookup;
        public ILogger Logger => logger;

        public DavServerOptions(
            Func<ResourcePath, string> mimeLookup,
            Dictionary<string, IDCServices> services,
            Dictionary<string, IDavHandler> davHandlers,
            IUserStore userStore,
            IRoleStore roleStore,
            ISettingStore settingStore,
            ILogger logger)
        {
            this.mimeLookup = mimeLookup;
            this.services = services;
            this.davHandlers = davHandlers;
            this.userStore = userStore;
            this.roleStore = roleStore;
            this.settingStore = settingStore;
            this.logger = logger;

            Console.WriteLine("initilizing Dav Options");
        }

        public void WriteError(string error) => logger.LogError(error);

        public void WriteInfo(string info) => logger.LogInformation(info);

        #region IDisposable Support

        private bool disposedValue = false;

        /// <summary>
        /// The body runs at most once. Later calls do nothing, because disposedValue is set even
        /// when disposing is false. Only the user and role stores are disposed; the setting store,
        /// the service and handler maps and the logger are not touched here.
        /// </summary>
        void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    userStore.Dispose();
                    roleStore.Dispose();

                    Console.WriteLine("Disposng Dav Server Options");
                }

                disposedValue = true;
            }
        }

        /// <summary>
        /// This is implemented explicitly, so callers must go through IDisposable, for example with
        /// a using statement, to reach it.
        /// </summary>
        void IDisposable.Dispose()
        {
            Dispose(true);
        }

        #endregion IDisposable Support
    }
}
