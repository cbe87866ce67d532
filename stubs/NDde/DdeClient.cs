// Stand-in for NDde (Windows DDE client library) playing the MetaTrader terminal's DDE server:
// StartAdvise publishes each line of the quotes file named by the environment variable
// NDDE_QUOTES_FILE ("date time bid ask" per line, as the terminal sends for one item) to the
// Advise handlers, on a background thread, then stops.
using System;
using System.IO;
using System.Threading;

namespace NDde.Client
{
    public class DdeAdviseEventArgs : EventArgs
    {
        private string text;

        internal DdeAdviseEventArgs(string text)
        {
            this.text = text;
        }

        public string Text
        {
            get { return text; }
        }
    }

    public class DdeClient : IDisposable
    {
        private const string QuotesFileVariable = "NDDE_QUOTES_FILE";

        private string service;
        private string topic;
        private string quotesFile = null;
        private volatile bool advising = false;

        public event EventHandler<DdeAdviseEventArgs> Advise;

        public DdeClient(string service, string topic)
        {
            this.service = service;
            this.topic = topic;
        }

        public void Connect()
        {
            // No quotes file plays a server that is not running.
            string path = Environment.GetEnvironmentVariable(QuotesFileVariable);
            if (path == null || !File.Exists(path))
                throw new InvalidOperationException("The client failed to connect to " + service + "|" + topic
                    + ": " + QuotesFileVariable + " names no quotes file (" + path + ").");
            quotesFile = path;
        }

        public void StartAdvise(string item, int format, bool hot, int timeout)
        {
            if (quotesFile == null)
                throw new InvalidOperationException("The client is not connected.");
            string[] lines = File.ReadAllLines(quotesFile);
            advising = true;
            Thread publisher = new Thread(delegate()
            {
                foreach (string line in lines)
                {
                    if (!advising)
                        return;
                    EventHandler<DdeAdviseEventArgs> handler = Advise;
                    if (line.Trim() != "" && handler != null)
                        handler(this, new DdeAdviseEventArgs(line.Trim()));
                }
            });
            publisher.IsBackground = true;
            publisher.Start();
        }

        public void StopAdvise(string item, int timeout)
        {
            advising = false;
        }

        public void Disconnect()
        {
            advising = false;
            quotesFile = null;
        }

        public void Dispose()
        {
            Disconnect();
        }
    }
}
