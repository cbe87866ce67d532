/*
 * Gatekeeper between rules and the position store, with monitor blocks held in its inner web.
 * Every tick is passed on to each monitor. CheckNewPosition builds a PositionData from the request
 * and asks each monitor in turn. Only if none refuses is the position forwarded through the
 * OpenPosition connector.
 */
using System;
using DCRF.Common.Core;
using DCRF.Common.Attributes;
using DCRF.Common.Interface;
using DCRF.Common.Primitive;
using BRAVEBEX.BaseBlocks.Common;

namespace BRAVEBEX.BaseBlocks.Position
{
    [BlockId(REF)]    
    [BlockConnector("GetIndicatorValue")]
    [BlockConnector("GetOpenPosition")]
    [BlockConnector("GetOpenPositions")]
    [BlockConnector("GetAccountInfo")]
    [BlockConnector("OpenPosition")]
    [BlockConnector("UpdatePosition")]
    [BlockConnector("OpenPosition")]
    [BlockConnector("UpdatePosition")]
    [BlockConnector("GetIndicatorReference")]
    public class PositionManager : BlockBase
    {
        #region constants

        public new const String REF = "PositionManager";

        #endregion

        #region constructors

        public PositionManager(Guid id, IContainerBlockWeb parent)
            : base(id, parent)
        {
        }
        
        public override void InitBlock()
        {
            this.innerWeb = new BlockWeb("PositionM", this.blockWeb, this);
        }
        #endregion

        #region methods

        [BlockService]
        public void ProcessTick(TickData tick)
        {
            foreach (Guid monitorId in this.innerWeb.BlockHandles)
            {
                this.innerWeb[monitorId].
                    ProcessRequest("ProcessTick", tick);
            }
        }

        [BlockService]
        public bool CheckNewPosition(OrderType type, double orderPrice, String instrument, Guid ownerRule)
        {
            // The new position carries only type, price, instrument and owner rule; Id stays
            // Guid.Empty and the status stays Requested.
            PositionData newPosition = new PositionData();
            newPosition.OrderPrice = orderPrice;
            newPosition.Instrument = instrument;
            newPosition.Type = type;
            newPosition.OwnerRule = ownerRule;            

            // send position request to various monitors
            foreach (Guid monitorId in this.innerWeb.BlockHandles)
            {
                bool res = (bool)this.innerWeb[monitorId].
                    ProcessRequest("CheckNewPosition", newPosition);

                // The first refusal ends the check: later monitors are not asked and nothing is
                // forwarded.
                if (!res)
                {
                    return false;
                }
            }

            // Reached when every monitor agrees, or when the inner web holds no monitors, so an
            // empty web lets every request through.
            this.Connectors["OpenPosition"].ProcessRequest(newPosition);
            return true;                
        }
        #endregion
    }
}
