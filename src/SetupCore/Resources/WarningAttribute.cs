using System;

namespace SetupCore.Resources
{
    /// <summary>
    /// Marks an error code as a warning: the setup still succeeds. With a resource key (the key of
    /// the data template and of the string that tell the user of it) the finish step shows it.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class WarningAttribute : Attribute
    {
        public WarningAttribute(string resourceKey = null)
        {
            ResourceKey = resourceKey;
        }

        public string ResourceKey { get; }

        public bool HasUserMessage => !string.IsNullOrEmpty(ResourceKey);
    }
}
