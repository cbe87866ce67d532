/*
 * A public class whose only member is an empty parameterless constructor.
 */
using BRAVEBEX.BaseBlocks.Common;

namespace BRAVEBEX.BaseBlocks.Tick
{
    public class TickSourceBase
    {
        public TickSourceBase()
        {
        }
    }
}
