using System;
using System.Collections.Generic;

using DCRF.Common.Attributes;
using DCRF.Common.Interface;
using DCRF.Common.Primitive;
using DCRF.Common.Connection;

using BRAVEBEX.BaseBlocks.Common;

namespace BRAVEBEX.BaseBlocks.Position.Impl
{
    /// <summary>
    /// A position approvement algorithm which allows only one position per rule and instrument.
    /// </summary>
    [BlockId("SinglePosition")]
    public class SinglePosition : MonitorBase
    {
        public SinglePosition(Guid id, IContainerBlockWeb parent) : base(id, parent) { }

        /// <summary>
        /// Checks if the specified position can be started by checking if there is an open position owned by the specified rule passed in on its instrument.
        /// </summary>
        /// <param name="position">The position</param>
        /// <returns>True if the new position can be started</returns>
        [BlockService]
        public override bool innerCheckNewPosition(PositionData position)
        {
            // The rule's open positions on this instrument come back as a list; any entry blocks
            // the new position.
            List<Guid> openPositions = (List<Guid>)Connectors["GetOpenPositions"].ProcessRequest(position.OwnerRule, position.Instrument);
            if (openPositions.Count == 0)
                return true;
            else
                return false;
        }
    }
}
