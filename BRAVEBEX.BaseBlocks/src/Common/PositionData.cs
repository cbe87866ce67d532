/*
 * Mutable record of one order or position, passed between rules, position managers, the position
 * store and accounts. A new record starts as a requested market-long order with empty ids and zero
 * prices. The store later sets Id, account and external key on fill, and close price and time on
 * close. The copy constructor copies every field except Id, which stays Guid.Empty until the
 * caller sets it.
 */
using System;
using DCRF.Common.Core;
using DCRF.Common.Primitive;
using DCRF.Common.Interface;

namespace BRAVEBEX.BaseBlocks.Common
{
    public class PositionData
    {        
        #region fields

        /// <summary>
        /// Guid.Empty until the position store assigns an id; the copy constructor leaves it out.
        /// </summary>
        public Guid Id = Guid.Empty;
        public OrderStatus Status = OrderStatus.Requested;
        /// <summary>
        /// Guid of the rule that asked for the position; account managers and monitors select
        /// orders by it.
        /// </summary>
        public Guid OwnerRule = Guid.Empty;
        public Guid OwnerAccount = Guid.Empty;

        public String Instrument = null;
        public OrderType Type = OrderType.MarketLong;
        public double Volume = 0;
        public double OrderPrice = 0;
        public double FillPrice = 0;
        public Int64 OpenTimeStamp = 0;        
        public double StopLoss = 0;
        public double TakeProfit = 0;
        public double ClosePrice = 0;
        public Int64 CloseTimeStamp = 0;
        public Int64 ExpirationTimeStamp;
        public int AllowedSlippage;
        public String Comments = "";
        /// <summary>
        /// Stays null until a fill report supplies the account-side key; a null key at fill time
        /// marks the fill as failed.
        /// </summary>
        public String ExternalKey = null;
        #endregion

        #region constructors

        public PositionData()
        {
        }

        public PositionData(PositionData instance)
        {
            this.Status = instance.Status;
            this.OwnerRule = instance.OwnerRule;
            this.OwnerAccount = instance.OwnerAccount;
            this.Instrument = instance.Instrument;
            this.Type = instance.Type;
            this.Volume = instance.Volume;
            this.OrderPrice = instance.OrderPrice;
            this.FillPrice = instance.FillPrice;
            this.OpenTimeStamp = instance.OpenTimeStamp;
            this.StopLoss = instance.StopLoss;
            this.TakeProfit = instance.TakeProfit;
            this.ClosePrice = instance.ClosePrice;
            this.CloseTimeStamp = instance.CloseTimeStamp;
            this.ExpirationTimeStamp = instance.ExpirationTimeStamp;
            this.AllowedSlippage = instance.AllowedSlippage;
            this.Comments = instance.Comments;
            this.ExternalKey = instance.ExternalKey;
        }
        #endregion

        #region methods

        public double GetFloatingProfit(TickData tick)
        {
            return 0;
        }
        #endregion        
    }
}
