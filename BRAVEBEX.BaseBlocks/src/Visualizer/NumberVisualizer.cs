/*
 * A visualizer that, on SourceUpdated, reads the data source's current value rather than the
 * update's arguments. It then asks the target canvas block to create a Text object holding that
 * value.
 */
using System;

using DCRF.Common.Interface;
using DCRF.Common.Connection;
using DCRF.Common.Attributes;
using DCRF.Common.Core;

namespace BRAVEBEX.BaseBlocks.Visualizer
{
    [BlockId("NumberVisualizer")]
    public class NumberVisualizer : VisualizerBase
    {
        public NumberVisualizer(Guid id, IContainerBlockWeb parent) : base(id, parent)
        {
        }

        public override void SourceUpdated(params object[] args)
        {
            object value = dataSourceValue.GetValue();
            IBlock canvasBlock = targetCanvas.GetBlock();

            canvasBlock.ProcessRequest("CreateObject", Canvas.CanvasObjectType.Text, value);
        }
    }
}
