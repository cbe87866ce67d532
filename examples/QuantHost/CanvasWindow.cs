using System;
using System.Threading;
using System.Windows.Forms;

using DCRF.Common.Interface;
using DCRF.Common.Primitive;

using BRAVEBEX.BaseBlocks.Indicator.Impl;

namespace QuantHost
{
    /// <summary>
    /// The window of the --window option: a TextListCanvas in the canvas manager's web holds its
    /// list in the form, and a NumberVisualizer in the visualizer manager's web writes the rule's
    /// MovingAverage value there after every tick. The form runs on a UI thread of its own.
    /// </summary>
    public class CanvasWindow
    {
        private Form form;
        private Thread uiThread;
        private int closeAfterSeconds;

        /// <summary>
        /// Opens the window if the arguments hold --window (null otherwise); a number after it
        /// closes the window that many seconds after the ticks, else it stays until closed.
        /// </summary>
        public static CanvasWindow Open(string[] args, IBlock boss, string instrument)
        {
            int at = Array.IndexOf(args, "--window");
            if (at < 0)
                return null;
            CanvasWindow window = new CanvasWindow();
            if (at + 1 < args.Length)
                Int32.TryParse(args[at + 1], out window.closeAfterSeconds);
            ManualResetEvent shown = new ManualResetEvent(false);
            window.uiThread = new Thread(delegate()
            {
                window.form = new Form();
                window.form.Text = instrument + " MovingAverage";
                window.form.Shown += delegate { shown.Set(); };
                Application.Run(window.form);
            });
            window.uiThread.Start();
            shown.WaitOne();
            Bind(boss, window.form);
            return window;
        }

        /// <summary>
        /// QuantBoss has no id service for its two GeneralManagers: each is the block whose inner
        /// web has that name. The MovingAverage is the one in the indicator manager's web; the
        /// canvas' list goes into the container.
        /// </summary>
        public static void Bind(IBlock boss, Control container)
        {
            IBlockWeb bossWeb = Program.InnerWeb(boss);
            IBlockWeb visualizerWeb = null, canvasWeb = null;
            foreach (Guid id in bossWeb.BlockHandles)
            {
                IBlockWeb web = Program.InnerWeb(bossWeb[id]);
                if (web != null && web.Id == "VisualizerManagerWeb") visualizerWeb = web;
                if (web != null && web.Id == "CanvasManagerWeb") canvasWeb = web;
            }
            IBlockWeb indicatorWeb = Program.InnerWeb(Program.Manager(boss, "GetIndicatorManagerId"));
            Guid ma = indicatorWeb.BlockHandles.Find(delegate(Guid id) { return indicatorWeb[id] is MovingAverage; });

            Guid canvas = canvasWeb.AddBlock(CID.New("TextListCanvas"));
            canvasWeb[canvas]["ContainerWinControl"].AttachValue(container);
            Guid visualizer = visualizerWeb.AddBlock(CID.New("NumberVisualizer"));
            visualizerWeb[visualizer]["TargetCanvas"].AttachValue(canvas);
            visualizerWeb[visualizer]["DataSource"].AttachEndPoint(ma, "GetIndicatorValue");
            visualizerWeb[visualizer].ProcessRequest("BindToSourceNotifier", Program.ManagerId(boss, "GetTickServerId"), "AfterNewTick");
        }

        /// <summary>
        /// Once the ticks are done: waits until the window is closed, or closes it after the seconds
        /// given.
        /// </summary>
        public void WaitClosed()
        {
            if (closeAfterSeconds > 0 && !uiThread.Join(closeAfterSeconds * 1000))
                form.Invoke(new MethodInvoker(form.Close));
            uiThread.Join();
        }
    }
}
