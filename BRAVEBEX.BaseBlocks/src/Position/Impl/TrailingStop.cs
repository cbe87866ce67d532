/*
 * A position monitor that trails the stop loss behind the market on every tick. For each rule on
 * the Rules connector, it gets that rule's open positions on the tick's instrument. For each
 * position, it reads the owning account's point size and turns the StopLevel value, counted in
 * points, into a price offset. A long position's stop only moves up, to bid minus the offset, and
 * a short position's only moves down, to ask plus the offset. Positions of the pending types are
 * left unchanged.
 */
using System;
using System.Collections.Generic;

using DCRF.Common.Interface;
using DCRF.Common.Connection;

using BRAVEBEX.BaseBlocks.Common;

using DCRF.Common.Attributes;

namespace BRAVEBEX.BaseBlocks.Position.Impl
{
    [BlockId("TrailingStop")]
    [BlockConnector("StopLevel")]
    public class TrailingStop : MonitorBase
    {
        public TrailingStop(Guid id, IContainerBlockWeb parent) : base(id, parent)
        {
        }

        public override void ProcessTick(TickData tick)
        {
            List<object> rules = Connectors["Rules"].ValueArray;
            int stopLevel = (int)Connectors["StopLevel"].Value;

            foreach (Guid ruleId in rules)
            {

                List<Guid> openOrders = (List<Guid>)Connectors["GetOpenPositions"].ProcessRequest(ruleId, tick.Instrument);
                foreach (Guid positionId in openOrders)
                {
                    PositionData position = (PositionData)Connectors["GetOpenPosition"].ProcessRequest(positionId);
                    // The point is asked of the account that holds the position.
                    string pointStr = (string)Connectors["GetAccountInfo"].ProcessRequest(position.OwnerAccount, AccountInfoMode.Point, tick.Instrument);

                    double point = double.Parse(pointStr);
                    // With a StopLevel of 20 and a point of 0.0001, the offset is 0.002, so a bid
                    // of 1.3050 gives a long stop of 1.3030.
                    double trailingOffset = stopLevel*point;
                    if (position.Type == OrderType.MarketLong)
                    {
                        double newSL = tick.Bid - trailingOffset;

                        // A stop of 0 counts as none set, so the first tick always sets one.
                        if (position.StopLoss == 0 || newSL > position.StopLoss)
                            Connectors["UpdatePosition"].ProcessRequest(positionId, PositionUpdateType.UpdateStopLoss, new object[] { newSL });
                    }
                    else if (position.Type == OrderType.MarketShort)
                    {
                        double newSL = tick.Ask + trailingOffset;
                        
                        if (position.StopLoss == 0 || newSL < position.StopLoss)
                            Connectors["UpdatePosition"].ProcessRequest(positionId, PositionUpdateType.UpdateStopLoss, new object[] { newSL });
                    }
                }
            }

        }
    }
}
