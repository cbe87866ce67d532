/*
 * An internal class whose only member is an empty parameterless constructor.
 */
using System.Windows.Forms;

namespace BRAVEBEX.BaseBlocks.Canvas
{
    class CircleMACanvas
    {
        public CircleMACanvas()
        {

        }
    }
}
