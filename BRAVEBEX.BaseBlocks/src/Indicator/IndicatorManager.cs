/*
 * Keeps one shared, reference-counted indicator block per key made of type, arguments and
 * instruments, inside an inner web. Each block's reference and value connectors are wired back
 * here, so indicators can request and read other indicators through the same pool. ProcessTick
 * dispatches each tick to the indicators mapped to its instrument. callIndicator's stamp check
 * makes each indicator process a given tick at most once. This holds whether the indicator is
 * reached by several mappings or on demand through GetIndicatorValue.
 */
using System;
using System.Collections.Generic;
using System.Text;

using DCRF.Common.Attributes;
using DCRF.Common.Interface;
using DCRF.Common.Core;
using DCRF.Common.Primitive;

using BRAVEBEX.BaseBlocks.Common;

namespace BRAVEBEX.BaseBlocks.Indicator
{
    [BlockId("IndicatorManager")]
    public class IndicatorManager : BlockBase
    {
        #region Private Variables

        /// <summary>
        /// Request count per indicator id. indFinder maps the key to its id; hashValues maps the id
        /// back to its key for ReleaseReference.
        /// </summary>
        Dictionary<Guid, Int32> refCounter = new Dictionary<Guid, Int32>();
        Dictionary<String, Guid> indFinder = new Dictionary<String, Guid>();
        /// <summary>
        /// Stamp of the last tick each indicator processed.
        /// </summary>
        Dictionary<Guid, String> lastTickStamps = new Dictionary<Guid, String>();
        Dictionary<Guid, String> hashValues = new Dictionary<Guid, String>();

        /// <summary>
        /// Maps an exact instrument name, the empty string (all instruments) or a star pattern to
        /// the indicators asking for it.
        /// </summary>
        Dictionary<String, List<Guid>> indMapping = new Dictionary<String, List<Guid>>();

        /// <summary>
        /// Instrument text followed by the timestamp; for example, EURUSD and 42 give EURUSD42.
        /// </summary>
        String currentTickStamp = null;
        TickData currentTick = null;

        #endregion

        public IndicatorManager(Guid id, IContainerBlockWeb parent) : base(id, parent) { }

        public override void InitBlock()
        {
            // Indicators are created in an inner web named IndicatorM under this block's web.
            innerWeb = new BlockWeb("IndicatorM", blockWeb, this);
        }

        #region Private Methods

        /// <summary>
        /// The key is the text of type, arguments and instruments itself, each argument and
        /// instrument marked off by its own separator, so "1","23" and "12","3" give different keys.
        /// </summary>
        private String getHash(String type, Object[] args, String[] instruments)
        {
            StringBuilder builder = new StringBuilder(type);
            foreach (Object item in args)
                builder.Append('\0').Append(item);
            foreach (String item in instruments)
                builder.Append('\u0001').Append(item);
            return builder.ToString();
        }

        private void registerInstrument(String instrument, Guid indId)
        {
            if (!indMapping.ContainsKey(instrument))
            {
                indMapping.Add(instrument, new List<Guid>());
            }
            // An instrument listed twice puts the id in its list twice, yet the stamp check still
            // runs that indicator once per tick.
            indMapping[instrument].Add(indId);
        }

        #endregion

        #region Public Services

        [BlockService]
        public Guid GetIndicatorReference(CID bid, Object[] args, String[] instruments)
        {
            String hash = getHash(bid.ToString(), args, instruments);

            // A repeat key shares the existing block and only raises its count. For example, two
            // BarLists asking Price with the same arguments get one Price block with a count of 2.
            if (indFinder.ContainsKey(hash))
            {
                Guid id = indFinder[hash];
                refCounter[id]++;
                return id;
            }
            else
            {
                Guid id = innerWeb.AddBlock(bid);
                // Wires the new indicator's own reference and value requests to this manager, so
                // indicators it needs are shared too.
                innerWeb[id]["GetIndicatorReference"].AttachEndPoint(this.Id, "GetIndicatorReference");
                innerWeb[id]["GetIndicatorValue"].AttachEndPoint(this.Id, "GetIndicatorValue");

                // The key and mappings are in place before InitIndicator, which may itself call
                // back into this method for the indicators it needs.
                indFinder.Add(hash, id);
                refCounter.Add(id, 1);
                foreach (String instrument in instruments)
                {
                    registerInstrument(instrument, id);
                }
                hashValues.Add(id, hash);

                innerWeb[id].ProcessRequest("InitIndicator", args, instruments);

                return id;
            }
        }

        [BlockService]
        public Object GetIndicatorValue(Guid id, params Object[] valueKeys)
        {
            // Runs the indicator on the tick being dispatched before reading it, even if dispatch
            // has not reached it yet.
            callIndicator(currentTick, id);

            return innerWeb[id].ProcessRequest("GetIndicatorValue", valueKeys);
        }

        [BlockService]
        public void ProcessTick(TickData tick)
        {
            currentTickStamp = tick.Instrument + tick.TimeStamp.ToString();
            currentTick = tick;

            // Dispatch happens in three passes: the exact name, the list for all instruments, then
            // star patterns matched as in CommonLogic.InstrumentIsMatch. An indicator found by
            // several passes still runs once.
            if (indMapping.ContainsKey(tick.Instrument))
            {
                foreach (Guid id in indMapping[tick.Instrument])
                {
                    callIndicator(tick, id);
                }
            }

            if (indMapping.ContainsKey(""))
            {
                foreach (Guid id in indMapping[""])
                {
                    callIndicator(tick, id);
                }
            }

            foreach (String rule in indMapping.Keys)
            {
                if (rule.Contains("*"))
                {
                    String temp = rule.Replace("*", "");

                    Boolean startMatch = rule.StartsWith("*") && tick.Instrument.EndsWith(temp);
                    Boolean endsMatch = rule.EndsWith("*") && tick.Instrument.StartsWith(temp);
                    if (startMatch || endsMatch)
                    {
                        foreach (Guid id in indMapping[rule])
                        {
                            callIndicator(tick, id);
                        }
                    }
                }
            }
        }

        private void callIndicator(TickData tick, Guid id)
        {
            String lastStamp = null;
            if (lastTickStamps.ContainsKey(id))
            {
                lastStamp = lastTickStamps[id];
            }
            // The stamp is recorded after the indicator processes the tick, so neither a later
            // dispatch pass nor an on-demand call repeats that tick.
            if (lastStamp == null || !lastStamp.Equals(currentTickStamp))
            {
                innerWeb[id].ProcessRequest("ProcessTick", tick);
                lastTickStamps[id] = currentTickStamp;
            }
        }

        [BlockService]
        public void ReleaseReference(Guid id)
        {
            // Unknown ids are ignored. At zero the key is dropped, so a later request builds a new
            // block; the id leaves the instrument lists and the block is deleted.
            if (refCounter.ContainsKey(id))
            {
                refCounter[id]--;
                if (refCounter[id] == 0)
                {
                    String hash = hashValues[id];
                    refCounter.Remove(id);
                    indFinder.Remove(hash);

                    foreach (String instrument in indMapping.Keys)
                    {
                        if (indMapping[instrument].Contains(id))
                        {
                            indMapping[instrument].Remove(id);
                        }
                    }

                    innerWeb.DeleteBlock(id);
                }
            }
        }

        #endregion
    }
}
