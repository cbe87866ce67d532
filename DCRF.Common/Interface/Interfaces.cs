using System;
using System.Collections.Generic;
using DCRF.Common.Connection;
using DCRF.Common.Primitive;

namespace DCRF.Common.Interface
{
    public interface IBlock
    {
        /// <summary>
        /// The block's connector for any key.
        /// </summary>
        Connector this[string key] { get; }

        object ProcessRequest(string serviceName, params object[] args);
    }

    /// <summary>
    /// A block that may hold an inner web.
    /// </summary>
    public interface IContainerBlock : IBlock
    {
    }

    public interface IBlockWeb
    {
        string Id { get; }

        Guid AddBlock(CID cid);

        void DeleteBlock(Guid blockId);

        /// <summary>
        /// Finds the block here, in the inner webs of its blocks, then in the parent webs (so the
        /// container block too) and the connected webs; null when none holds it.
        /// </summary>
        IBlock this[Guid blockId] { get; }

        /// <summary>
        /// The web's own connector for any key.
        /// </summary>
        Connector this[string key] { get; }

        List<Guid> BlockHandles { get; }

        void Connect(IBlockWeb web, string key);
    }

    /// <summary>
    /// The web that holds a block, as the block is made with it.
    /// </summary>
    public interface IContainerBlockWeb : IBlockWeb
    {
    }
}
