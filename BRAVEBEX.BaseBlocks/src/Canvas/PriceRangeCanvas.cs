/*
 * Declares an internal class PriceRangeCanvas that has no members.
 */
using System.Windows.Forms;

namespace BRAVEBEX.BaseBlocks.Canvas
{
    class PriceRangeCanvas
    {
    }
}
