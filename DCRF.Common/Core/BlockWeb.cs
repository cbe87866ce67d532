using System;
using System.Collections.Generic;
using DCRF.Common.Connection;
using DCRF.Common.Interface;
using DCRF.Common.Kernel.Core;
using DCRF.Common.Primitive;

namespace DCRF.Common.Core
{
    /// <summary>
    /// Holds the blocks its broker makes and connectors of its own. A web inside a block shares
    /// its parent's broker, and finds blocks in the inner webs of its blocks, its parents (which
    /// hold the container block) and the webs connected to it.
    /// </summary>
    public class BlockWeb : IContainerBlockWeb
    {
        private string id;
        private RuntimeBlockBroker broker;
        private BlockWeb parent;
        private List<BlockBase> blocks = new List<BlockBase>();
        private Dictionary<string, BlockWeb> connectedWebs = new Dictionary<string, BlockWeb>();
        private ConnectorCollection connectors;

        public BlockWeb(string id, RuntimeBlockBroker broker)
        {
            this.id = id;
            this.broker = broker;
            this.connectors = new ConnectorCollection(this);
        }

        public BlockWeb(string id, IContainerBlockWeb parent, IContainerBlock container)
            : this(id, ((BlockWeb)parent).broker)
        {
            this.parent = (BlockWeb)parent;
        }

        public string Id
        {
            get { return id; }
        }

        /// <summary>
        /// Makes a block of the CID's type, adds it, then runs its InitBlock.
        /// </summary>
        public Guid AddBlock(CID cid)
        {
            BlockBase block = broker.CreateBlock(cid, Guid.NewGuid(), this);
            lock (blocks)
            {
                blocks.Add(block);
            }
            block.InitBlock();
            return block.Id;
        }

        public void DeleteBlock(Guid blockId)
        {
            BlockBase block;
            lock (blocks)
            {
                block = blocks.Find(delegate(BlockBase b) { return b.Id == blockId; });
                blocks.Remove(block);
            }
            if (block != null)
                block.Dispose();
        }

        public IBlock this[Guid blockId]
        {
            get { return find(blockId, new List<BlockWeb>(), true); }
        }

        public Connector this[string key]
        {
            get { return connectors[key]; }
        }

        public List<Guid> BlockHandles
        {
            get
            {
                lock (blocks)
                {
                    return blocks.ConvertAll(delegate(BlockBase b) { return b.Id; });
                }
            }
        }

        /// <summary>
        /// Lets this web find the blocks of the other one (one way).
        /// </summary>
        public void Connect(IBlockWeb web, string key)
        {
            lock (connectedWebs)
            {
                connectedWebs[key] = (BlockWeb)web;
            }
        }

        /// <summary>
        /// Its own blocks, then the inner webs of its blocks (downwards), then its parents and the
        /// webs connected to it, which are not searched downwards: sibling webs stay apart.
        /// </summary>
        private IBlock find(Guid blockId, List<BlockWeb> seen, bool down)
        {
            if (seen.Contains(this))
                return null;
            seen.Add(this);

            List<BlockWeb> inner = new List<BlockWeb>();
            lock (blocks)
            {
                foreach (BlockBase block in blocks)
                {
                    if (block.Id == blockId)
                        return block;
                    if (down && block.InnerWeb != null)
                        inner.Add((BlockWeb)block.InnerWeb);
                }
            }
            foreach (BlockWeb web in inner)
            {
                IBlock found = web.find(blockId, seen, true);
                if (found != null)
                    return found;
            }

            List<BlockWeb> others = new List<BlockWeb>();
            if (parent != null)
                others.Add(parent);
            lock (connectedWebs)
            {
                others.AddRange(connectedWebs.Values);
            }
            foreach (BlockWeb web in others)
            {
                IBlock found = web.find(blockId, seen, false);
                if (found != null)
                    return found;
            }
            return null;
        }
    }
}
