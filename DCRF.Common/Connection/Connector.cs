using System;
using System.Collections.Generic;
using DCRF.Common.Interface;

namespace DCRF.Common.Connection
{
    public delegate void EndPointDelegate(string endpointKey, string connectorKey);

    /// <summary>
    /// A named link from a block or a web to end points: a block's service, another block's
    /// connector (a chain) or a plain value. The blocks an end point names are found through the
    /// owner's web when it is used, so they may live in other webs.
    /// </summary>
    public class Connector
    {
        private class EndPoint
        {
            public string Key = Guid.NewGuid().ToString();
            public Guid BlockId;
            public string Service;
            public string ChainKey;
            public object Value;
        }

        private string key;
        private IBlockWeb web;
        private List<EndPoint> endPoints = new List<EndPoint>();

        /// <summary>
        /// Raised after any end point or value is attached.
        /// </summary>
        public event EndPointDelegate EndPointAttached;

        public Connector(string key, IBlockWeb web)
        {
            this.key = key;
            this.web = web;
        }

        public void AttachEndPoint(Guid blockId, string service)
        {
            attach(new EndPoint() { BlockId = blockId, Service = service });
        }

        /// <summary>
        /// Forwards whatever reaches this connector to the named connector of that block.
        /// </summary>
        public void ChainEndPoint(Guid blockId, string connectorKey)
        {
            attach(new EndPoint() { BlockId = blockId, ChainKey = connectorKey });
        }

        /// <summary>
        /// Attaches a plain value; requests answer it and raises pass it by.
        /// </summary>
        public void AttachValue(object value)
        {
            attach(new EndPoint() { Value = value });
        }

        private void attach(EndPoint endPoint)
        {
            lock (endPoints)
            {
                endPoints.Add(endPoint);
            }
            EndPointDelegate handler = EndPointAttached;
            if (handler != null)
                handler(endPoint.Key, key);
        }

        private EndPoint[] snapshot()
        {
            lock (endPoints)
            {
                return endPoints.ToArray();
            }
        }

        private object process(EndPoint endPoint, object[] args)
        {
            if (endPoint.ChainKey != null)
                return web[endPoint.BlockId][endPoint.ChainKey].ProcessRequest(args);
            if (endPoint.Service != null)
                return web[endPoint.BlockId].ProcessRequest(endPoint.Service, args);
            return endPoint.Value;
        }

        /// <summary>
        /// Calls every service end point and raises every chained connector.
        /// </summary>
        public void Raise(params object[] args)
        {
            foreach (EndPoint endPoint in snapshot())
            {
                if (endPoint.ChainKey != null)
                    web[endPoint.BlockId][endPoint.ChainKey].Raise(args);
                else if (endPoint.Service != null)
                    web[endPoint.BlockId].ProcessRequest(endPoint.Service, args);
            }
        }

        /// <summary>
        /// The first end point's answer, or null with none attached.
        /// </summary>
        public object ProcessRequest(params object[] args)
        {
            EndPoint[] all = snapshot();
            return all.Length == 0 ? null : process(all[0], args);
        }

        /// <summary>
        /// One answer or value per end point, in the order they were attached.
        /// </summary>
        public List<object> ProcessRequestAll(params object[] args)
        {
            List<object> result = new List<object>();
            foreach (EndPoint endPoint in snapshot())
                result.Add(process(endPoint, args));
            return result;
        }

        public List<object> ProcessSingleEndPoint(string endpointKey, params object[] args)
        {
            List<object> result = new List<object>();
            foreach (EndPoint endPoint in snapshot())
            {
                if (endPoint.Key == endpointKey)
                    result.Add(process(endPoint, args));
            }
            return result;
        }

        public object Value
        {
            get { return ProcessRequest(); }
        }

        public List<object> ValueArray
        {
            get { return ProcessRequestAll(); }
        }
    }

    /// <summary>
    /// The connectors of a block or a web, made on first use of a key.
    /// </summary>
    public class ConnectorCollection
    {
        private IBlockWeb web;
        private Dictionary<string, Connector> connectors = new Dictionary<string, Connector>();

        public ConnectorCollection(IBlockWeb web)
        {
            this.web = web;
        }

        public Connector this[string key]
        {
            get
            {
                lock (connectors)
                {
                    Connector connector;
                    if (!connectors.TryGetValue(key, out connector))
                    {
                        connector = new Connector(key, web);
                        connectors.Add(key, connector);
                    }
                    return connector;
                }
            }
        }
    }
}
