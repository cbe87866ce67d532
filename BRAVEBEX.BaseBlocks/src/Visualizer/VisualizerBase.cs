/*
 * Base for visualizer blocks that take data from a source and draw on a target canvas. The
 * constructor wraps the DataSource connector and the outbound TargetCanvas connector, which
 * carries a Guid. BindToSourceNotifier attaches this block's SourceUpdated service to a connector
 * on the source block.
 */
using System;
using DCRF.Common.Attributes;
using DCRF.Common.Core;
using DCRF.Common.Interface;

namespace BRAVEBEX.BaseBlocks.Visualizer
{    
    [BlockConnector(VisualizerBase.DataSourceConnectorKey)]
    [BlockConnector(VisualizerBase.TargetCanvasConnectorKey, BlockConnectorType.Out, false, typeof(Guid))]
    public abstract class VisualizerBase : BlockBase
    {
        #region constants
        public const string DataSourceConnectorKey = "DataSource";
        public const string TargetCanvasConnectorKey = "TargetCanvas";
        #endregion

        protected BlockReferenceWrapper targetCanvas = null;
        protected BlockPropertyWrapper<object> dataSourceValue = null;
    
        public VisualizerBase(Guid id, IContainerBlockWeb parent)
            : base(id, parent)
        {
            // Both wrappers are built in the constructor, so they exist before any binding or
            // update arrives.
            this.targetCanvas = new BlockReferenceWrapper(this, TargetCanvasConnectorKey);
            this.dataSourceValue = new BlockPropertyWrapper<object>(this, DataSourceConnectorKey);
        }

        #region methods
        /// <summary>
        /// Each subclass decides how the arguments sent by a bound source are shown.
        /// </summary>
        [BlockService]
        public abstract void SourceUpdated(params object[] args);

        /// <summary>
        /// Binds to source notifier
        /// </summary>
        /// <param name="sourceId"></param>
        /// <param name="connectorKey"></param>
        [BlockService]
        public virtual void BindToSourceNotifier(Guid sourceId, string connectorKey)
        {
            // find source block
            this.blockWeb[sourceId][connectorKey].AttachEndPoint(this.Id, "SourceUpdated");
        }
        #endregion
    }
}
