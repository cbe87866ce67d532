/*
 * An internal class whose only member is an empty parameterless constructor.
 */
using System.Windows.Forms;

namespace BRAVEBEX.BaseBlocks.Visualizer
{
    class CandlestickVisualizer
    {
        public CandlestickVisualizer()
        {
        }
    }
}
