/*
 * Base for rule blocks that receive ticks and act only on the instruments listed on the
 * Instruments connector.
 */
using System;
using System.Collections.Generic;
using DCRF.Common.Core;
using DCRF.Common.Attributes;
using DCRF.Common.Interface;
using BRAVEBEX.BaseBlocks.Common;
using DCRF.Common.Primitive;

namespace BRAVEBEX.BaseBlocks.Rule
{   
    [BlockConnector("Instruments")]
    public abstract class RuleBase : BlockBase
    {
        #region constructors

        public RuleBase(Guid id, IContainerBlockWeb parent)
            : base(id, parent)
        {
        }
        #endregion

        #region methods

        // To be implemented in derived class
        [BlockService]
        public abstract void ProcessTick(TickData tick);

        #endregion
        
        #region util methods
        
        protected bool canAcceptInstrument(String tickInstrument)
        {
            // The list is rebuilt from the connector on every call, so a change to the instruments
            // applies from the next tick. Every connector value must be a string.
            List<String> controlList = new List<string>();
            foreach (object instrument in this.Connectors["Instruments"].ValueArray)
            {
                controlList.Add((string)instrument);
            }

            // Matching itself is left to CommonLogic.InstrumentIsMatch.
            return CommonLogic.InstrumentIsMatch(tickInstrument, controlList);
        }
        #endregion
    }
}
