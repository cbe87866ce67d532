/*
 * An account block that fills every order at once. Opening a position raises PositionFilled with
 * the order's id, this account's id and a fixed text. An update is sent straight back out through
 * PositionUpdated.
 */
using System;

using DCRF.Common.Interface;
using DCRF.Common.Attributes;

using BRAVEBEX.BaseBlocks.Common;

namespace BRAVEBEX.BaseBlocks.Account.Impl
{
    [BlockId("DummyAccount")]
    public class DummyAccount : AccountBase
    {
        public DummyAccount(Guid id, IContainerBlockWeb parent)
            : base(id, parent)
        {
        }

        [BlockService]
        public void OpenPosition(PositionData order)
        {
            Connectors["PositionFilled"].Raise(order.Id, Id, "test");
        }

        [BlockService]
        public void UpdatePosition(Guid posId, string extId, PositionUpdateType updateType, object[] updatedValues)
        {
            Connectors["PositionUpdated"].Raise(posId, updateType, updatedValues);
        }
    }
}
