/*
 * Tests connectors between blocks in a block web. A Probe block logs each argument its Record
 * service receives and answers ten times it. The constructor registers Probe with a broker, builds
 * a web and adds three probes p, q and r. Indexing a block by a key that was never set up still
 * gives a connector. The tests cover Raise reaching every endpoint, ProcessRequest answering from
 * the first endpoint, chaining to another block's connector, and attached values with the
 * EndPointAttached event.
 */
using System;
using System.Collections.Generic;
using DCRF.Common.Attributes;
using DCRF.Common.Connection;
using DCRF.Common.Core;
using DCRF.Common.Interface;
using DCRF.Common.Kernel.Core;
using DCRF.Common.Primitive;
using Xunit;

namespace Tests.Framework
{
    [BlockId("Probe")]
    public class Probe : BlockBase
    {
        public List<object> Log = new List<object>();
        public bool Disposed;

        public Probe(Guid id, IContainerBlockWeb parent) : base(id, parent) { }

        /// <summary>
        /// [BlockService] makes Record reachable by name from connectors and ProcessRequest.
        /// </summary>
        [BlockService]
        public int Record(int x) { Log.Add(x); return x * 10; }

        /// <summary>
        /// Disposed lets tests see that disposal reached this block; base.Dispose runs first.
        /// </summary>
        public override void Dispose() { base.Dispose(); Disposed = true; }
    }

    public class ConnectorTests
    {
        private IBlockWeb web;
        private Guid p, q, r;

        public ConnectorTests()
        {
            RuntimeBlockBroker broker = new RuntimeBlockBroker();
            broker.AddBlock<Probe>();
            web = new BlockWeb("top", broker);
            p = web.AddBlock(CID.New("Probe"));
            q = web.AddBlock(CID.New("Probe"));
            r = web.AddBlock(CID.New("Probe"));
        }

        private List<object> log(Guid id) { return ((Probe)web[id]).Log; }

        [Fact]
        public void RaiseCallsEveryEndPointAndRequestAnswersTheFirst()
        {
            Connector c = web[p]["AnyKey"];
            // With no endpoint attached, a request returns null rather than throwing.
            Assert.Null(c.ProcessRequest(5));
            c.AttachEndPoint(q, "Record");
            c.AttachEndPoint(r, "Record");
            // Raise(1) reaches q and r. ProcessRequest(5) calls only q, the first endpoint
            // attached, and returns 50. ProcessRequestAll(6) calls both and returns 60 twice. So q
            // logs 1, 5, 6 and r logs 1, 6.
            c.Raise(1);
            Assert.Equal(50, c.ProcessRequest(5));
            Assert.Equal(new List<object> { 60, 60 }, c.ProcessRequestAll(6));
            Assert.Equal(new List<object> { 1, 5, 6 }, log(q));
            Assert.Equal(new List<object> { 1, 6 }, log(r));
        }

        [Fact]
        public void ChainForwardsToAnotherBlocksConnector()
        {
            // p's Out connector forwards to q's In connector rather than to a service, so q's own
            // Record never runs and its log stays empty.
            web[p]["Out"].ChainEndPoint(q, "In");
            web[q]["In"].AttachEndPoint(r, "Record");
            web[p]["Out"].Raise(2);
            // 3 travels from p.Out through q.In to r's Record, which answers 30.
            Assert.Equal(30, web[p]["Out"].ProcessRequest(3));
            Assert.Equal(new List<object> { 2, 3 }, log(r));
            Assert.Empty(log(q));
        }

        [Fact]
        public void ValuesAndTheAttachEvent()
        {
            List<object> seen = new List<object>();
            // The handler receives the endpoint key and the connector key. It records the
            // connector key, then calls that single endpoint with 1 and records what comes back.
            EndPointDelegate handler = delegate(string endpointKey, string connectorKey)
            {
                seen.Add(connectorKey);
                seen.AddRange(web[p][connectorKey].ProcessSingleEndPoint(endpointKey, 1));
            };
            Connector c = web[p]["Instruments"];
            c.EndPointAttached += handler;
            web[p]["Out"].EndPointAttached += handler;
            c.AttachValue("EURUSD");
            c.AttachValue("GBPUSD");
            web[p]["Out"].AttachEndPoint(q, "Record");
            Assert.Equal("EURUSD", c.Value);
            Assert.Equal(new List<object> { "EURUSD", "GBPUSD" }, c.ValueArray);
            // For an attached value the endpoint key is the value itself, and calling it returns
            // the value. For the Out endpoint, q's Record(1) answers 10.
            Assert.Equal(new List<object> { "Instruments", "EURUSD", "Instruments", "GBPUSD", "Out", 10 }, seen);
            // Instruments holds only values, so raising it calls no service; q's log holds just
            // the 1 from the handler's call.
            c.Raise(4);
            Assert.Equal(new List<object> { 1 }, log(q));
        }
    }
}
