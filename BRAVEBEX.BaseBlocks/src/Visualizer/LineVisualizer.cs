/*
 * Internal class with only an empty constructor and no state or behaviour.
 */
using DCRF.Common.Core;
using DCRF.Common.Attributes;
using DCRF.Common.Interface;
using DCRF.Common.Primitive;

namespace BRAVEBEX.BaseBlocks.Visualizer
{
    class LineVisualizer
    {
        public LineVisualizer()
        {
        }
    }
}
