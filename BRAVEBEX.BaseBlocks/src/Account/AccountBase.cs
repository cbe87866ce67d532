/*
 * Answers whether a position may be handled by this account: CanHandlePosition is true only when
 * the rule id is among the Guid values held by the Rules connector.
 */
using System;
using System.Collections.Generic;

using DCRF.Common.Core;
using DCRF.Common.Interface;
using DCRF.Common.Attributes;
using DCRF.Common.Connection;

using BRAVEBEX.BaseBlocks.Common;

namespace BRAVEBEX.BaseBlocks.Account
{
    [BlockConnector("Rules", null, typeof(Guid), "Rule")]
    public class AccountBase : BlockBase
    {
        public AccountBase(Guid id, IContainerBlockWeb parent) : base(id, parent) { }

        [BlockService]
        public Boolean CanHandlePosition(Guid ruleId)
        {
            return Connectors["Rules"].ValueArray.Contains(ruleId);
        }
    }
}
