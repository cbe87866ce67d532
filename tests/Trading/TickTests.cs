/*
 * Checks tick sources through the tick manager: which sets of files a TickFileSource accepts, the
 * date order it reads them in, deleting sources, a source with nothing to read, and an MT4Source
 * fed from a quotes file. Counts come from the tick manager's stats after a run.
 */
using System;
using System.Collections;
using System.IO;
using BRAVEBEX.BaseBlocks.Common;
using DCRF.Common.Interface;
using DCRF.Common.Primitive;
using Xunit;

namespace Tests.Trading
{
    public class TickTests
    {
        [Theory]
        [InlineData("EURUSD_20120302 EURUSD_20120305", 6)] // Friday, then Monday: weekend gap
        [InlineData("EURUSD_20120305 EURUSD_20120306", 6)]
        [InlineData("EURUSD_20120305 EURUSD_20120307", 0)] // Tuesday missing: source invalid
        [InlineData("EURUSD_20120305 GBPUSD_20120306", 0)] // another instrument's file
        public void TickFileSourceNeedsContinuousDatesOfItsInstrument(string files, int ticks)
        {
            Quant q = new Quant();
            q.AddSource("TickFileSource", "EURUSD", "Folders", Quant.TickFolder(files, 1.30, 1.31, 1.32));

            Assert.Equal(ticks, q.Run()["Tick Count"]);
        }

        [Fact]
        public void TickFileSourceReadsFilesAndFoldersInDateOrder()
        {
            Quant q = new Quant();
            // TickFolder makes a new folder each time, so the file's path is built from the
            // returned one.
            string file = Path.Combine(Quant.TickFolder("EURUSD_20120302", 1.1), "EURUSD_20120302.txt");
            // Folders are given out of date order; with the file, the days are 0302, 0305 and
            // 0306.
            Guid source = q.AddSource("TickFileSource", "EURUSD", "Folders",
                Quant.TickFolder("EURUSD_20120306", 1.3), Quant.TickFolder("EURUSD_20120305", 1.2));
            Quant.Inner(q.Manager("GetTickServerId"))[source]["Files"].AttachValue(file);
            Guid price = Reference(q, "Price", PriceTypes.Bid);

            Assert.Equal(3, q.Run()["Tick Count"]);
            IBlock indicators = q.Manager("GetIndicatorManagerId");
            // Index 0, the latest, is 1.3 from 6 March; index 2 is 1.1 from 2 March, so the Files
            // entry was read first.
            Assert.Equal(1.3, indicators.ProcessRequest("GetIndicatorValue", price, 0));
            Assert.Equal(1.1, indicators.ProcessRequest("GetIndicatorValue", price, 2));
        }

        [Fact]
        public void DeletedSourceGivesNoTicks()
        {
            Quant q = new Quant();
            Guid eur = q.AddSource("TickFileSource", "EURUSD", "Folders", Quant.TickFolder("EURUSD_20120305", 1.1, 1.2));
            q.AddSource("TickFileSource", "GBPUSD", "Folders", Quant.TickFolder("GBPUSD_20120305", 1.5, 1.6, 1.7));

            q.Manager("GetTickServerId").ProcessRequest("DeleteSource", eur);
            Hashtable stats = q.Run();

            // Only the GBPUSD source and its three ticks remain.
            Assert.Equal(1, stats["Source Count"]);
            Assert.Equal(3, stats["Tick Count"]);
        }

        [Fact]
        public void SourceWithoutFilesIsInactiveAndGivesNoTick()
        {
            Quant q = new Quant();
            IBlock source = Quant.Inner(q.Manager("GetTickServerId"))[q.AddSource("TickFileSource", "EURUSD", "Folders")];

            // Reset first, as the tick manager does before a run.
            source.ProcessRequest("Reset");

            Assert.Null(source.ProcessRequest("GetNextTick"));
            Assert.False((bool)source.ProcessRequest("IsActive"));
        }

        [Fact]
        public void DeletingTheLastSourceAfterItsTurnLeavesTheOthersTicking()
        {
            Quant q = new Quant();
            q.AddSource("TickFileSource", "EURUSD", "Folders", Quant.TickFolder("EURUSD_20120305", 1.1, 1.2));
            Guid gbp = q.AddSource("TickFileSource", "GBPUSD", "Folders", Quant.TickFolder("GBPUSD_20120305", 1.5, 1.6));
            Assert.Equal(4, q.Run()["Tick Count"]); // the last turn was the GBPUSD source's

            q.Manager("GetTickServerId").ProcessRequest("DeleteSource", gbp);

            // A second Run on the same Quant resets the manager; only EURUSD's two ticks remain.
            Assert.Equal(2, q.Run()["Tick Count"]);
        }

        [Fact]
        public void MT4SourceDeliversTheTerminalsQuotesThroughTheTickManager()
        {
            string quotes = Path.GetTempFileName();
            File.WriteAllLines(quotes, new string[] { "2012.03.05 09:00 1.3010 1.3012", "2012.03.05 09:01 1.3020 1.3022" });
            // The variable is set before the Quant and its source are built.
            Environment.SetEnvironmentVariable("NDDE_QUOTES_FILE", quotes);
            Quant q = new Quant();
            Guid source = q.AddSource("MT4Source", "EURUSD", "Instrument");
            Guid price = Reference(q, "Price", PriceTypes.Bid);
            IBlock ticks = q.Manager("GetTickServerId");
            ticks.ProcessRequest("Reset");
            ticks.ProcessRequest("Start");

            // Waits on the tick count, because the status never reaches Stopped while this source
            // is present.
            q.WaitTicks(delegate(Hashtable s) { return (int)s["Tick Count"] == 2; });
            IBlock indicators = q.Manager("GetIndicatorManagerId");
            double last = (double)indicators.ProcessRequest("GetIndicatorValue", price, 0);
            double first = (double)indicators.ProcessRequest("GetIndicatorValue", price, 1);
            // A live source never runs dry: Reset ends the thread, then a run without the source ends.
            ticks.ProcessRequest("Reset");
            ticks.ProcessRequest("DeleteSource", source);
            ticks.ProcessRequest("Start");
            q.WaitTicks(delegate(Hashtable s) { return (string)s["Status"] == "Stopped"; });

            // Asserts come after shutdown so the tick thread is ended even when a value is wrong.
            Assert.Equal(1.3020, last);
            Assert.Equal(1.3010, first);
        }

        /// <summary>
        /// Asks for an indicator on EURUSD only.
        /// </summary>
        internal static Guid Reference(Quant q, string type, params object[] args)
        {
            return (Guid)q.Manager("GetIndicatorManagerId").ProcessRequest("GetIndicatorReference", CID.New(type), args, new string[] { "EURUSD" });
        }
    }
}
