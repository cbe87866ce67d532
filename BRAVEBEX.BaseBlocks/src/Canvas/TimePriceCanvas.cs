/*
 * A class tagged with the block id in REF that has only an empty constructor.
 */
using DCRF.Common.Attributes;

namespace BRAVEBEX.BaseBlocks.Canvas
{
    [BlockId(REF)]
    public class TimePriceCanvas
    {
        #region constants

        public new const string REF = "TimePriceCanvas";

        #endregion

        public TimePriceCanvas()
        {
        }
    }
}
