/*
 * Routes position requests to the account blocks held in its own inner web. OpenPosition asks
 * every inner account, through CanHandlePosition, whether it takes orders from the order's owner
 * rule, and forwards the order to each account that answers true. One order can therefore reach
 * several accounts or none. UpdatePosition and GetAccountInfo go straight to the single account
 * addressed by its id.
 */
using System;
using BRAVEBEX.BaseBlocks.Common;
using DCRF.Common.Attributes;
using DCRF.Common.Core;
using DCRF.Common.Interface;

namespace BRAVEBEX.BaseBlocks.Account
{
    [BlockId(REF)]
    [BlockConnector("PositionUpdated")]
    [BlockConnector("PositionFilled")]
    public class AccountManager : BlockBase
    {
        #region constants

        public new const string REF = "AccountManager";

        #endregion

        public AccountManager(Guid id, IContainerBlockWeb parent)
            : base(id, parent)
        {
        }

        public override void InitBlock()
        {
            // Each service below finds its accounts through this inner web, so InitBlock must run
            // before any of them is called.
            this.innerWeb = new BlockWeb("AccountM", this.blockWeb, this);
        }
        #region methods

        [BlockService]
        public void OpenPosition(PositionData order)
        {
            // should delegate open position request to multiple lower level account managers, who would decide the position

            foreach (Guid accountId in this.innerWeb.BlockHandles)
            {
                // get hanlder portion form open position

                IBlock accountM = this.innerWeb[accountId];
                // The reply is unboxed to bool, so an account must return a bool here. A false
                // answer skips only that account and does not end the loop.
                if ((bool)accountM.ProcessRequest("CanHandlePosition", 
                    order.OwnerRule))
                {                    
                    accountM.ProcessRequest("OpenPosition", order);  
                }
            }
        }

        /// <summary>
        /// Injects position update commands into accounts
        /// </summary>
        /// <param name="posId"></param>
        /// <param name="accId"></param>
        /// <param name="extId"></param>
        /// <param name="updateType"></param>
        /// <param name="updatedValues"></param>
        [BlockService]
        public void UpdatePosition(Guid posId, Guid accId, string extId, PositionUpdateType updateType, Object[] updatedValues)
        {
            IBlock account = this.innerWeb[accId];
            account.ProcessRequest("UpdatePosition", posId, extId, updateType, updatedValues);
        }

        [BlockService]
        public string GetAccountInfo(Guid accId, AccountInfoMode mode, Object parameter)
        {
            IBlock account = this.innerWeb[accId];
            // The result is cast to String, so a null reply passes through and a reply of any
            // other type throws.
            return (String)account.ProcessRequest("GetAccountInfo", mode, parameter);
        }


        #endregion
    }
}
