/*
 * Holds one price quote: instrument, bid, ask and a timestamp read as DateTime ticks. Two quotes
 * are equal when their timestamp and instrument match, whatever their prices. The hash uses the
 * same two fields.
 */
using System;

namespace BRAVEBEX.BaseBlocks.Common
{
    /// <summary>
    /// Holds a tick data
    /// </summary>
    public class TickData
    {
        public override string ToString()
        {
            return String.Format("{0} ({1}/{2}) @ {3}",
                this.Instrument, this.Ask, this.Bid, 
                new DateTime(this.TimeStamp).ToString());
        }

        #region fields
        public String Instrument = null;
        public double Bid = 0;
        public double Ask = 0;
        /// <summary>
        /// -1 marks a quote whose time was never set.
        /// </summary>
        public long TimeStamp = -1;
        #endregion

        #region Constructors
        public TickData()
        {
        }

        public TickData(string inst, double bid, double ask, long ts)
        {
            this.Instrument = inst;
            this.Bid = bid;
            this.Ask = ask;
            this.TimeStamp = ts;
        }
        #endregion


        #region overrides
        public override int  GetHashCode()
        {
 	        // Joins the timestamp text and the instrument: timestamp 5 with instrument "X" hashes
 	        // the string "5X". A null instrument adds nothing to the text.
 	        return (this.TimeStamp.ToString() + this.Instrument).GetHashCode();
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;
            
            TickData tickObj = obj as TickData;
            if (tickObj == null)
                return false;
            return (tickObj.TimeStamp == this.TimeStamp &&
                    tickObj.Instrument == this.Instrument);
        }        
        #endregion
    }
}
