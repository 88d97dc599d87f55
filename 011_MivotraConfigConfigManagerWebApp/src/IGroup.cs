/*
 * Tree node holding mutable lists of child groups and devices, comparable through IEquatable.
 */
using System;
using System.Collections.Generic;

namespace Mivotra.Config.ConfigManager.WebAppsHost.Abstractions
{
    public interface IGroup : IEquatable<IGroup>
    {
        Guid Id { get; }

        string Name { get; }

        List<IGroup> Groups { get; }

        List<IDeviceModel> Devices { get; }
    }
}
