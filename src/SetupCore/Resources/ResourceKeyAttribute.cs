using System;

namespace SetupCore.Resources
{
    /// <summary>
    /// Names the Localization.Languages.Resources string that describes an error code.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class ResourceKeyAttribute : Attribute
    {
        public ResourceKeyAttribute(string resourceKey)
        {
            ResourceKey = resourceKey;
        }

        public string ResourceKey { get; }
    }
}
