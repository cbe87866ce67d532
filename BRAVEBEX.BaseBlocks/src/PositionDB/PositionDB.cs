/*
 * Tracks every position it has seen in three maps keyed by position id: waiting for a fill, open,
 * and inactive (closed, cancelled or failed). A fourth map indexes each owner rule to its open
 * position ids. OpenPosition assigns an id, parks the order as pending and forwards it.
 * OnPositionFilled moves the order to open, or to inactive when there is no external key.
 * OnPositionUpdated moves open positions to inactive or edits their stop loss and take profit.
 * UpdatePosition only forwards a change request; the maps change only in OnPositionUpdated.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DCRF.Common.Attributes;
using DCRF.Common.Core;
using DCRF.Common.Interface;
using BRAVEBEX.BaseBlocks.Account;
using BRAVEBEX.BaseBlocks.Common;

namespace BRAVEBEX.BaseBlocks.PositionDB
{
    [BlockId(REF)]
    [BlockConnector("UpdatePosition")]
    [BlockConnector("OpenPosition")]
    public class PositionDB : BlockBase
    {
        #region constants

        public new const String REF = "PositionDB";

        #endregion

        /// <summary>
        /// Maps an owner rule to the ids of its open positions. An id is added on a successful fill
        /// and removed on cancel or close. A rule gets an empty list even when its only fill
        /// failed.
        /// </summary>
        private Dictionary<Guid, List<Guid>> ruleOrderMapping = new Dictionary<Guid, List<Guid>>();
        private Dictionary<Guid, PositionData> openOrders = new Dictionary<Guid, PositionData>();
        /// <summary>
        /// Only this map is guarded by a lock, taken in OpenPosition and OnPositionFilled; the
        /// other maps are used without locking.
        /// </summary>
        private Dictionary<Guid, PositionData> pendingFillOrders = new Dictionary<Guid, PositionData>();
        private Dictionary<Guid, PositionData> inactiveOrders = new Dictionary<Guid, PositionData>();

        public PositionDB(Guid id, IContainerBlockWeb parent)
            : base(id, parent)
        {
        }

        [BlockService]
        public Hashtable GetStats(StatLevel level)
        {
            Hashtable result = new Hashtable();
            // Only the Critical level fills the table; any other level gets it back empty.
            if (level == StatLevel.Critical)
            {
                result.Add("Open Position Count", openOrders.Count);
                result.Add("Closed Position Count", inactiveOrders.Count);
                result.Add("Pending Fill Order Count", pendingFillOrders.Count);
            }
            return result;
        }

        /// <summary>
        /// fills pending order.
        /// </summary>
        /// <param name="posId"></param>
        /// <param name="accId"></param>
        /// <param name="extId"></param>
        [BlockService]
        public void OnPositionFilled(Guid posId, Guid accId, String extId)
        {
            PositionData remote = null;
            lock (this.pendingFillOrders)
            {
                // TryGetValue leaves remote null when the id is not pending.
                this.pendingFillOrders.TryGetValue(posId, out remote);
                if (remote != null)
                {
                    this.pendingFillOrders.Remove(posId);
                }
            }
            // An id that is no longer pending was filled before. Its open or inactive record is
            // copied under a fresh id, so each fill report gets its own record. An id found in no
            // map is ignored.
            if (remote == null)
            {
                // position is retried. try to look into other forms
                // by now should be there
                this.openOrders.TryGetValue(posId, out remote);
                if (remote == null)
                {
                    // or possibly inactive
                    this.inactiveOrders.TryGetValue(posId, out remote);
                }
                if (remote == null)
                {
                    return;
                }
                
                // create a new instance for retried orders
                remote = new PositionData(remote);
                                
                // generate new id for the position
                remote.Id = Guid.NewGuid();                
            }

            // The rule key is created before the outcome is known, so failed fills also leave an
            // entry.
            if (!this.ruleOrderMapping.ContainsKey(remote.OwnerRule))
            {
                this.ruleOrderMapping.Add(remote.OwnerRule, new List<Guid>());
            }

            remote.ExternalKey = extId;
            remote.OwnerAccount = accId;
            // Once filled, a pending order becomes the matching market type.
            if (remote.Type == OrderType.PendingLong)
                remote.Type = OrderType.MarketLong;
            if (remote.Type == OrderType.PendingShort)
                remote.Type = OrderType.MarketShort;

            // A null external key marks the fill as failed: the position goes to inactive and is
            // not indexed under its rule. Dictionary.Add throws if the id is already present.
            if (extId != null)
            {
                remote.Status = OrderStatus.Filled;
                this.openOrders.Add(remote.Id, remote);
                this.ruleOrderMapping[remote.OwnerRule].Add(remote.Id);
            }
            else
            {
                remote.Status = OrderStatus.Failed;
                this.inactiveOrders.Add(remote.Id, remote);
            }

        }

        /// <summary>
        /// Updates open position, or update watch.
        /// </summary>
        /// <param name="posId"></param>
        /// <param name="updateType"></param>
        /// <param name="updatedValues"></param>
        [BlockService]
        public void OnPositionUpdated(Guid posId, PositionUpdateType updateType,
            Object[] updatedValues)
        {
            // The indexer throws KeyNotFoundException unless the position is open, so updates for
            // pending or inactive ids fail here.
            PositionData remote = this.openOrders[posId];
            switch (updateType)
            {
                case PositionUpdateType.Cancel:                    
                    {
                        remote.Status = OrderStatus.Cancelled;
                        this.openOrders.Remove(posId);
                        this.ruleOrderMapping[remote.OwnerRule].Remove(posId);
                        this.inactiveOrders.Add(posId, remote);
                        break;
                    }
                // updatedValues[0] must be a boxed double and updatedValues[1] a boxed long; a
                // boxed int fails these unbox casts.
                case PositionUpdateType.CloseStopLoss:
                case PositionUpdateType.CloseTakeProfit:
                case PositionUpdateType.Close:
                    {
                        remote.Status = OrderStatus.Closed;
                        remote.ClosePrice = (Double)updatedValues[0];
                        remote.CloseTimeStamp = (Int64)updatedValues[1];

                        this.openOrders.Remove(posId);
                        this.ruleOrderMapping[remote.OwnerRule].Remove(posId);
                        this.inactiveOrders.Add(posId, remote);
                        break;
                    }
                // Stop loss and take profit edits keep the position open. Update types not listed
                // leave it unchanged.
                case PositionUpdateType.UpdateStopLoss:
                    {
                        remote.StopLoss = (Double)updatedValues[0];
                        break;
                    }
                case PositionUpdateType.UpdateTakeProfit:
                    {
                        remote.TakeProfit = (Double)updatedValues[0];
                        break;
                    }
            }
        }

        /// <summary>
        /// Returns list of orders for one instrument for one rule
        /// </summary>
        /// <param name="ruleId"></param>
        /// <param name="instrument"></param>
        /// <returns></returns>
        [BlockService]
        public List<Guid> GetOpenPositions(Guid ruleId, string instrument)
        {
            List<Guid> orders;
            List<Guid> result = new List<Guid>();
            // A rule with no fills yet yields an empty list.
            if (!this.ruleOrderMapping.TryGetValue(ruleId, out orders))
                return result;
            foreach (Guid uId in orders)
            {
                // Every id in a rule's list is also in openOrders, because both are added and
                // removed together, so this lookup succeeds. Instruments are compared with ordinal
                // string equality.
                if (openOrders[uId].Instrument == instrument)
                {
                    result.Add(uId);
                }
            }
            return result;
        }

        [BlockService]
        public PositionData GetOpenPosition(Guid posId)
        {
            // Throws KeyNotFoundException for ids that are pending or inactive.
            return openOrders[posId];
        }

        [BlockService]
        public void OpenPosition(PositionData order)
        {
            // generate the order id (pos id)
            order.Id = Guid.NewGuid();
            lock (this.pendingFillOrders)
            {
                // The order is registered before it is forwarded, so a fill reported during the
                // forward call already finds it pending.
                this.pendingFillOrders.Add(order.Id, order);
            }

            // now send the order over, receiption will be credited
            // to this position
            this.Connectors["OpenPosition"].ProcessRequest(order);            
        }

        /// <summary>
        /// Updates position
        /// </summary>
        /// <param name="posId"></param>
        /// <param name="updateType"></param>
        /// <param name="updatedValues"></param>
        [BlockService]
        public void UpdatePosition(Guid posId, PositionUpdateType updateType,
            Object[] updatedValues)
        {
            // Throws for ids that are not open. The stored account and external key address the
            // position on the account side, and nothing changes locally here.
            PositionData remote = this.openOrders[posId];
            this.Connectors["UpdatePosition"].ProcessRequest(
                remote.Id, remote.OwnerAccount, 
                remote.ExternalKey,
                updateType, updatedValues);                
        }
    }
}
