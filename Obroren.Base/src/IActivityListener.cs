using Obroren.Abstractions;
using Obroren.Types;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Obroren.Base
{
    /// <summary>
    /// For easy operabillity registering an activity listener object means a logger and activity source at the same time
    /// </summary>
    public interface IActivityListener
    {
        /// <summary>
        /// This operation logs an activity
        /// </summary>
        void WriteActivity(IUserInfo currentUser, Guid id, ResourcePath resourcePath, UserAction actionType, DateTime actionDate, string actionValue);

        /// <summary>
        /// This operation lists the activities of a given resourcePath
        /// </summary>
        Task<IEnumerable<ILogEntry>> ReadActivity(IUserInfo currentUser, ResourcePath resourcePath, UserAction filterActionType);

        /// <summary>
        /// This operation lists the activities of a given resource 
        /// </summary>
        Task<IEnumerable<ILogEntry>> ReadActivity(IUserInfo currentUser, Guid id, UserAction filterActionType);
    }
}
