/*
 * An internal class whose only member is an empty parameterless constructor.
 */
using System.Windows.Forms;
using System.Collections.Concurrent;

namespace BRAVEBEX.BaseBlocks.Canvas
{
    class PriceDensityCanvas
    {
        public PriceDensityCanvas()
        {
        }
    }
}
