/*
 * A role represented as a container at the path "/roles/" plus id plus "/", built with minimum
 * dates and both flags false. Properties is never null because a null map is replaced with an
 * empty one.
 */
using System;
using System.Collections.Generic;
using Obroren.Abstractions;
using Obroren.Common;

namespace Obroren.Base
{
    public class RoleInfo : Container
    {
        public readonly RoleId RoleId;

        public readonly Dictionary<string, string> Properties;

        public RoleInfo(RoleId roleId, Dictionary<string, string> properties) : base(new ContainerPath("/roles/" + roleId + "/"), DateTime.MinValue, DateTime.MinValue, false, false)
        {
            RoleId = roleId;
            Properties = properties ?? new Dictionary<string, string>();
        }
    }
}
