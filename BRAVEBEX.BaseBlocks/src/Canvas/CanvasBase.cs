/*
 * Base for blocks that draw into a Windows Forms control of type T, placed inside a container
 * control received over the ContainerWinControl connector. The constructor wraps that connector
 * and InitBlock subscribes to its attach event. Each attach creates a fresh T and docks it into
 * the container on the container's UI thread. Derived classes supply the services that create,
 * delete, update and read drawn objects.
 */
using System;
using DCRF.Common.Core;
using DCRF.Common.Attributes;
using DCRF.Common.Interface;
using System.Windows.Forms;
using DCRF.Common.Connection;
using DCRF.Common.Primitive;

namespace BRAVEBEX.BaseBlocks.Canvas
{   
    [BlockConnector("ContainerWinControl", typeof(Control))]    
    public abstract class CanvasBase<T> : BlockBase
        where T : Control, new()
    {
        protected T myCtl = default(T);
        protected BlockPropertyWrapper<System.Windows.Forms.Control> containerWinControl = null;

        #region constructors

        public CanvasBase(Guid id, IContainerBlockWeb parent)
            : base(id, parent)
        {
            this.containerWinControl = new BlockPropertyWrapper<Control>(this, "ContainerWinControl");
        }
        #endregion

        public override void InitBlock()
        {
            base.InitBlock();
            // Subscribing here relies on the wrapper built in the constructor; no T exists until
            // an endpoint is attached.
            this.containerWinControl.Connector.EndPointAttached += 
                new EndPointDelegate(Connector_EndPointAttached);
        }

        void Connector_EndPointAttached(String endpointKey, String connectorKey)
        {
            // create a new one
            myCtl = new T();
            Control targetControl = this.containerWinControl.GetValue();
            // Invoke runs the add on the thread that owns targetControl, as Windows Forms
            // requires. Each attach replaces the myCtl reference without removing a control added
            // earlier.
            targetControl.Invoke(new MethodInvoker(delegate
            {
                targetControl.Controls.Add(this.myCtl);
                this.myCtl.Dock = DockStyle.Fill;
            }));
        }

        #region methods

        [BlockService]
        public abstract Object CreateObject(int type, params Object[] specs);

        [BlockService]
        public abstract void DeleteObject(Object id);

        [BlockService]
        public abstract void UpdateObject(Object id, String key, Object newValue);

        [BlockService]
        public abstract Object ReadObject(Object id, String key);        
        #endregion        
    }
}
