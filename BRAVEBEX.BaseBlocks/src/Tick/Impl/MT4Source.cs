/*
 * Streams quotes from the MT4 DDE server into a queue that other blocks drain one tick at a time.
 * Reset opens a DDE conversation with service MT4 and topic QUOTE and subscribes to the item named
 * by the Instrument connector. Each advise message is parsed into a TickData in the callback and
 * queued, and GetNextTick takes ticks off the front. InitBlock wraps the queue as synchronized, so
 * enqueues and dequeues share one lock. Dispose ends the subscription.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using DCRF.Common.Interface;
using DCRF.Common.Connection;
using DCRF.Common.Attributes;
using DCRF.Common.Core;

using NDde.Client;

using BRAVEBEX.BaseBlocks.Common;

namespace BRAVEBEX.BaseBlocks.Tick.Impl
{
    [BlockId("MT4Source")]
    [BlockConnector("Instrument")]
    public class MT4Source : BlockBase
    {
        private DdeClient mt4Client = null;
        private Queue tickQueue = new Queue();

        public MT4Source(Guid id, IContainerBlockWeb parent) : base(id, parent)
        {
        }

        public override void InitBlock()
        {
            tickQueue = Queue.Synchronized(tickQueue);
        }

        private string Instrument
        {
            get
            {
                return (string)Connectors["Instrument"].Value;
            }
        }

        public override void Dispose()
        {
            base.Dispose();

            if (mt4Client != null)
            {
                // The Instrument connector is read again here, so it must still hold the item that
                // was subscribed. The wait for the server is at most 5000 ms.
                mt4Client.StopAdvise(Instrument, 5000);
                mt4Client.Disconnect();
                mt4Client.Dispose();
                mt4Client = null;
            }
        }

        [BlockService]
        public void Reset()
        {
            // Any earlier conversation is stopped and dropped first, so calling Reset again leaves
            // only one live subscription.
            if (mt4Client != null)
            {
                mt4Client.StopAdvise(Instrument,5000);
                mt4Client.Disconnect();
                mt4Client.Dispose();
                mt4Client = null;
            }

            mt4Client = new DdeClient("MT4", "QUOTE");
            mt4Client.Connect();
            mt4Client.Advise += new EventHandler<DdeAdviseEventArgs>(ddeClient_Advise);
            // The queue is cleared before StartAdvise, so no tick from an earlier subscription is
            // left ahead of the new ones.
            tickQueue.Clear();
            // Starts a hot advise on the instrument item, so each Advise event carries the data
            // itself. The wait is up to 6000 ms.
            mt4Client.StartAdvise(Instrument, 1, true, 6000);
        }

        private void ddeClient_Advise(object sender, DdeAdviseEventArgs e)
        {
            TickData tick = new TickData();
            // The text must hold at least four space-separated fields: date, time, bid and ask.
            // Date and time are joined again for DateTime.Parse. Fewer fields or an unparsable
            // value throw here, and that tick is never queued.
            string[] fields = e.Text.Split(' ');
            DateTime time = DateTime.Parse(fields[0]+" "+fields[1]);
            double bid = Double.Parse(fields[2]);
            double ask = Double.Parse(fields[3]);

            tick.Bid = bid;
            tick.Ask = ask;
            // TimeStamp is in DateTime ticks of 100 ns, which MovingAverage turns back into a
            // TimeSpan.
            tick.TimeStamp = time.Ticks;
            tick.Instrument = Instrument;

            tickQueue.Enqueue(tick);
        }

        [BlockService]
        public TickData GetNextTick()
        {
            // Returns null instead of waiting when nothing is queued, so callers have to poll.
            if (tickQueue.Count == 0)
                return null;
            return tickQueue.Dequeue() as TickData;
        }

        [BlockService]
        public bool IsActive()
        {
            return true;
        }
    }
}
