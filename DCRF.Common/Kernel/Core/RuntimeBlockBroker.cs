/*
 * Maps BlockId names to block types and makes a block of the type a CID names, passing the new
 * block's id and web to its constructor.
 */
using System;
using System.Collections.Generic;
using DCRF.Common.Attributes;
using DCRF.Common.Core;
using DCRF.Common.Interface;
using DCRF.Common.Primitive;

namespace DCRF.Common.Kernel.Core
{
    /// <summary>
    /// Knows block types by their BlockId and makes blocks of them for the webs.
    /// </summary>
    public class RuntimeBlockBroker
    {
        private Dictionary<string, Type> blockTypes = new Dictionary<string, Type>();

        public void AddBlock<T>() where T : BlockBase
        {
            BlockIdAttribute blockId = (BlockIdAttribute)Attribute.GetCustomAttribute(typeof(T), typeof(BlockIdAttribute));
            lock (blockTypes)
            {
                // Registering a second type under the same Id replaces the first.
                blockTypes[blockId.Id] = typeof(T);
            }
        }

        internal BlockBase CreateBlock(CID cid, Guid id, IContainerBlockWeb web)
        {
            Type type;
            lock (blockTypes)
            {
                if (!blockTypes.TryGetValue(cid.Identifier, out type))
                    throw new Exception("Unknown block " + cid.Identifier);
            }
            // The type needs a public constructor taking a Guid and the web, as DummyBlock has.
            return (BlockBase)Activator.CreateInstance(type, id, web);
        }
    }
}
