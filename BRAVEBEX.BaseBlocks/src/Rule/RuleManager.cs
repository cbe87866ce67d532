/*
 * Hosts rule blocks in an inner web, passes each tick to every rule and then logs the tick to the
 * console. InitBlock chains the inner web's GetIndicatorReference to this block's endpoint of that
 * name.
 */
using System;
using BRAVEBEX.BaseBlocks.Common;
using DCRF.Common.Core;
using DCRF.Common.Attributes;
using DCRF.Common.Interface;
using DCRF.Common.Primitive;

namespace BRAVEBEX.BaseBlocks.Rule
{
    [BlockId(RuleManager.REF)]
    [BlockConnector("GetIndicatorValue")]
    [BlockConnector("GetIndicatorReference")]
    [BlockConnector("CheckNewPosition")]
    public class RuleManager : BlockBase
    {
        #region constants

        public const string REF = "RuleManager";

        #endregion

        public RuleManager(Guid id, IContainerBlockWeb parent)
            : base(id, parent)
        {
        }

        #region overrides

        public override void InitBlock()
        {
            // Rules live in this inner web, so ProcessTick reaches only blocks added to it after
            // InitBlock.
            this.innerWeb = new BlockWeb("RuleM", this.blockWeb, this);

            // let the inner service handle queries
            this.innerWeb["GetIndicatorReference"].ChainEndPoint(this.Id, "GetIndicatorReference");
        }
        #endregion

        #region util methods

        [BlockService]
        public void ProcessTick(TickData tick)
        {
            foreach (Guid ruleId in this.innerWeb.BlockHandles)
            {
                this.innerWeb[ruleId].ProcessRequest("ProcessTick", tick);
            }

            // Logging comes after all rules have handled the tick.
            Console.WriteLine("RM - Got tick: {0}", tick);
        }
        #endregion
    }
}
