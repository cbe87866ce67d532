/*
 * Shows canvas text objects as lines of a ListBox held by the CanvasBase base class.
 */
using System;

using DCRF.Common.Core;
using DCRF.Common.Interface;
using DCRF.Common.Primitive;
using DCRF.Common.Attributes;
using System.Windows.Forms;

namespace BRAVEBEX.BaseBlocks.Canvas
{
    [BlockId("TextListCanvas")]
    public class TextListCanvas : CanvasBase<ListBox>
    {
        public TextListCanvas(Guid id, IContainerBlockWeb parent) : base(id, parent) { }

        #region ICanvas Members

        /// <summary>
        /// Only Text objects are shown; their first spec is added as one list line. Other types are
        /// ignored, and null comes back either way, so callers get no handle to the new line.
        /// </summary>
        public override object CreateObject(int type, params object[] specs)
        {
            if (type == (int)CanvasObjectType.Text)
            {
                myCtl.Items.Add(specs[0].ToString());
            }

            return null;
        }

        public override void DeleteObject(object id)
        {
            throw new NotImplementedException();
        }

        public override void UpdateObject(object id, String key, object newValue)
        {
            throw new NotImplementedException();
        }

        public override object ReadObject(object id, string key)
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
