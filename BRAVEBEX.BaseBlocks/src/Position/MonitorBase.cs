/*
 * Base for position monitors that judge new positions only for the rules wired to their Rules
 * connector.
 */
using System;
using System.Collections.Generic;
using DCRF.Common.Core;
using DCRF.Common.Attributes;
using DCRF.Common.Interface;
using BRAVEBEX.BaseBlocks.Common;
using DCRF.Common.Primitive;

namespace BRAVEBEX.BaseBlocks.Position
{
    [BlockConnector("Rules")]
    public abstract class MonitorBase : BlockBase
    {
        #region constructors

        public MonitorBase(Guid id, IContainerBlockWeb parent)
            : base(id, parent)
        {
        }
        #endregion

        #region methods
        /// <summary>
        /// The default accepts every position; subclasses override it to refuse some.
        /// </summary>
        public virtual bool innerCheckNewPosition(PositionData position)
        {
            return true;
        }

        [BlockService]
        public bool CheckNewPosition(PositionData position)
        {
            // check whether this is applicable for this rule
            List<object> rules = this.Connectors["Rules"].ValueArray;
            // Positions from rules not listed pass with true, so a monitor never blocks other
            // rules' orders. Contains compares the boxed Guids by value.
            if (!rules.Contains(position.OwnerRule))
                return true;

            return this.innerCheckNewPosition(position);
        }

        [BlockService] 
        public virtual void ProcessTick(TickData tick)
        {
        }
        #endregion
    }
}
