// Stand-in for the iikoFront plugin API (Resto.Front.Api), which no registry serves: only the members this project calls.
using System;

namespace Resto.Front.Api.Attributes
{
    /// <summary>
    /// The licence module id of a plugin.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class PluginLicenseModuleIdAttribute : Attribute
    {
        public PluginLicenseModuleIdAttribute(int moduleId)
        {
            ModuleId = moduleId;
        }

        public int ModuleId { get; }
    }
}
