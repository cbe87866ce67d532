using System;

namespace DCRF.Common.Attributes
{
    /// <summary>
    /// The name a broker knows a block type by, as CID.Identifier gives it.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false, AllowMultiple = false)]
    public sealed class BlockIdAttribute : Attribute
    {
        public readonly string Id;

        public BlockIdAttribute(string id)
        {
            Id = id;
        }
    }

    public enum BlockConnectorType
    {
        In,
        Out,
    }

    /// <summary>
    /// Names a connector a block reads or feeds. Only a declaration: a block has a connector for
    /// any key, declared or not.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = true, AllowMultiple = true)]
    public sealed class BlockConnectorAttribute : Attribute
    {
        public readonly string Key;

        public BlockConnectorAttribute(string key)
        {
            Key = key;
        }

        public BlockConnectorAttribute(string key, Type valueType) : this(key)
        {
        }

        public BlockConnectorAttribute(string key, object defaultValue, Type valueType, string description) : this(key)
        {
        }

        public BlockConnectorAttribute(string key, BlockConnectorType connectorType, bool required, Type valueType) : this(key)
        {
        }
    }
}
