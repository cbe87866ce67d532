/*
 * Checks TextListCanvas and CanvasWindow on a real Form: a canvas fills its container with a
 * ListBox, and a canvas bound to a Quant writes one line per tick.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using BRAVEBEX.BaseBlocks.Canvas;
using BRAVEBEX.BaseBlocks.Common;
using DCRF.Common.Core;
using DCRF.Common.Interface;
using DCRF.Common.Kernel.Core;
using DCRF.Common.Primitive;
using QuantHost;
using Tests.Trading;
using Xunit;

namespace Tests.Visual
{
    /// <summary>
    /// xUnit runs the tests of one collection one after another, so forms never overlap.
    /// </summary>
    [Collection("Visual")]
    public class CanvasTests : IDisposable
    {
        private Form form = new Form();

        public CanvasTests()
        {
            // The handle is made on this thread, so the canvas' Invoke runs here.
            IntPtr handle = form.Handle;
        }

        public void Dispose()
        {
            form.Dispose();
        }

        [Fact]
        public void CanvasPutsItsListBoxInTheContainer()
        {
            // Only TextListCanvas is registered, so this web can build just that block type.
            RuntimeBlockBroker broker = new RuntimeBlockBroker();
            broker.AddBlock<TextListCanvas>();
            IBlockWeb web = new BlockWeb("top", broker);
            Guid canvas = web.AddBlock(CID.New("TextListCanvas"));

            // Attaching the container is what adds the list to the form.
            web[canvas]["ContainerWinControl"].AttachValue(form);

            ListBox list = Assert.IsType<ListBox>(Assert.Single(form.Controls.Cast<Control>()));
            Assert.Equal(DockStyle.Fill, list.Dock);
        }

        [Fact]
        public void BoundVisualizerWritesALinePerTickWithTheIndicatorValue()
        {
            Quant quant = new Quant();
            IBlockWeb bossWeb = quant.BossWeb;
            Guid tickManager = quant.Id("GetTickServerId");
            // Period 1, so each value follows the latest close, here the bid.
            quant.Manager("GetIndicatorManagerId").ProcessRequest("GetIndicatorReference", CID.New("MovingAverage"),
                new object[] { 0, 1, 0, BarPriceType.Close }, new[] { "EURUSD" });
            CanvasWindow.Bind(quant.Boss, form);

            foreach (double bid in new[] { 1.25, 1.5 })
            {
                TickData tick = new TickData("EURUSD", bid, bid + 0.0002, (long)(bid * 100));
                // The events are raised directly on the tick manager instead of through a run, so
                // everything happens on this thread.
                bossWeb[tickManager]["NewTick"].Raise(tick);
                bossWeb[tickManager]["AfterNewTick"].Raise(tick);
            }

            ListBox list = (ListBox)form.Controls[0];
            // The expected items use current-culture ToString.
            Assert.Equal(new object[] { 1.25.ToString(), 1.5.ToString() }, list.Items.Cast<object>());
        }
    }
}
