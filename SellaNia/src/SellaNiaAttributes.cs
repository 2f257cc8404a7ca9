using System;

namespace SellaNia
{
    public enum SellaNiaBaseType
    {
        /// <summary>A generated base client that callers reach only through its contracts.</summary>
        NotAccessible
    }

    /// <summary>
    /// Marks what kind of generated base client a class is.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class SellaNiaBaseTypeFlagAttribute : Attribute
    {
        public SellaNiaBaseTypeFlagAttribute(SellaNiaBaseType type)
        {
            Type = type;
        }

        public SellaNiaBaseType Type { get; }
    }

    /// <summary>
    /// Names the contract version file a generated client was made from.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class SellaNiaInterfaceVersionAttribute : Attribute
    {
        public SellaNiaInterfaceVersionAttribute(string version)
        {
            Version = version;
        }

        public string Version { get; }
    }
}
