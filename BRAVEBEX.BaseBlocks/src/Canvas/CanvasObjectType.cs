/*
 * Kinds of object a canvas block can be asked to create. Text is the only member, and
 * NumberVisualizer uses it.
 */
using System.Windows.Forms;

using DCRF.Common.Connection;
using DCRF.Common.Interface;
using DCRF.Common.Primitive;
using DCRF.Common.Attributes;
using DCRF.Common.Core;
using DCRF.Common.Support;

using BRAVEBEX.BaseBlocks.Common;

namespace BRAVEBEX.BaseBlocks.Canvas
{
    public enum CanvasObjectType
    {
        Text,
    }
}
