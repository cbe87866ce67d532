/*
 * Tests nested and connected block webs. Holder creates an inner web in InitBlock, passing the
 * outer web and itself, and the helper inner reaches that web through the ProcessMetaService
 * request with BlockMetaServiceType.Type. The tests cover calls that cross between an inner web
 * and its parent, one-way lookup between connected webs, and deletion that disposes the blocks in
 * a holder's inner web.
 */
using System;
using DCRF.Common.Attributes;
using DCRF.Common.Core;
using DCRF.Common.Interface;
using DCRF.Common.Kernel.Core;
using DCRF.Common.Primitive;
using Xunit;

namespace Tests.Framework
{
    [BlockId("Holder")]
    public class Holder : BlockBase
    {
        public Holder(Guid id, IContainerBlockWeb parent) : base(id, parent) { }

        /// <summary>
        /// The inner web's id is "inner" plus the holder's Guid, which the first test checks.
        /// </summary>
        public override void InitBlock() { innerWeb = new BlockWeb("inner" + Id, blockWeb, this); }

        [BlockService]
        public int Record(int x) { return x + 1; }
    }

    public class WebTests
    {
        private IBlockWeb web;

        public WebTests()
        {
            RuntimeBlockBroker broker = new RuntimeBlockBroker();
            broker.AddBlock<Probe>();
            broker.AddBlock<Holder>();
            web = new BlockWeb("top", broker);
        }

        private IBlockWeb inner(Guid holder)
        {
            // The answer is cast with as, so anything other than a web comes back null.
            return web[holder].ProcessRequest("ProcessMetaService", BlockMetaServiceType.Type, null, null) as IBlockWeb;
        }

        [Fact]
        public void MetaServiceAnswersTheInnerWebWhichSharesTheBrokerAndIsReachedBothWays()
        {
            Guid top = web.AddBlock(CID.New("Probe"));
            Guid holder = web.AddBlock(CID.New("Holder"));
            IBlockWeb innerWeb = inner(holder);
            Assert.Equal("inner" + holder, innerWeb.Id);

            Guid probe = innerWeb.AddBlock(CID.New("Probe"));
            // The inner web lists only its own probe, yet the outer web resolves the same block
            // object by its Guid.
            Assert.Equal(new[] { probe }, innerWeb.BlockHandles);
            Assert.Same(innerWeb[probe], web[probe]);
            innerWeb[probe]["Up"].AttachEndPoint(holder, "Record");
            innerWeb[probe]["Top"].AttachEndPoint(top, "Record");
            // Indexing the web itself by a string gives a web-level connector, chained here to the
            // holder's Out connector.
            innerWeb["Web"].ChainEndPoint(holder, "Out");
            web[holder]["Out"].AttachEndPoint(top, "Record");

            // Up reaches the holder in the outer web, whose Record adds one, so 7 gives 8. Top
            // reaches the outer probe, 7 × 10 = 70. Web passes through holder.Out to that same
            // probe, 9 × 10 = 90.
            Assert.Equal(8, innerWeb[probe]["Up"].ProcessRequest(7));
            Assert.Equal(70, innerWeb[probe]["Top"].ProcessRequest(7));
            Assert.Equal(90, innerWeb["Web"].ProcessRequest(9));
        }

        [Fact]
        public void ConnectedWebFindsTheOthersBlocksOneWay()
        {
            IBlockWeb a = inner(web.AddBlock(CID.New("Holder")));
            IBlockWeb b = inner(web.AddBlock(CID.New("Holder")));
            Guid inA = a.AddBlock(CID.New("Probe"));
            Guid inB = b.AddBlock(CID.New("Probe"));
            // After this Connect, a can look up b's blocks, but b cannot see a's until it connects
            // back.
            a.Connect(b, b.Id);
            Assert.Null(b[inA]);

            a[inA]["Target"].AttachValue(inB);
            // The Target value is inB's Guid. The wrapper resolves it through a, which finds the
            // block in the connected web b.
            Assert.Same(b[inB], new BlockReferenceWrapper((Probe)a[inA], "Target").GetBlock());
            a[inA]["Out"].AttachEndPoint(inB, "Record");
            a[inA]["Out"].Raise(3);
            // Raise(3) crosses into b, and inB's Record logs 3.
            Assert.Equal(new object[] { 3 }, ((Probe)b[inB]).Log);

            b.Connect(a, a.Id);
            Assert.Same(a[inA], b[inA]);
            // An unknown Guid still gives null with both webs connected.
            Assert.Null(a[Guid.NewGuid()]);
        }

        [Fact]
        public void DeleteBlockDisposesItAndItsInnerBlocks()
        {
            Guid holder = web.AddBlock(CID.New("Holder"));
            Guid keep = web.AddBlock(CID.New("Probe"));
            // inner(holder) is called twice, so both calls must return the same web for the probe
            // to be found.
            Probe innerProbe = (Probe)inner(holder)[inner(holder).AddBlock(CID.New("Probe"))];

            web.DeleteBlock(holder);
            Assert.Null(web[holder]);
            // After the deletion the outer web lists only keep.
            Assert.Equal(new[] { keep }, web.BlockHandles);
            // Deleting the holder reaches its inner web, so the probe inside is disposed too.
            Assert.True(innerProbe.Disposed);
        }
    }
}
