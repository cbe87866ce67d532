/*
 * Replays quotes for one instrument from text files named INSTRUMENT_YYYYMMDD. Reset gathers files
 * from the Files and Folders connectors and sorts them by name. It checks that each file matches
 * the instrument and continues the sequence of days, and marks the source invalid on any break.
 * GetNextTick then reads the files one line at a time in that order, moving to the next file when
 * one runs out. Reset must run before the first tick, because nothing else loads the file list.
 */
using System;
using System.Collections.Generic;
using DCRF.Common.Attributes;
using DCRF.Common.Core;
using DCRF.Common.Interface;
using System.IO;
using BRAVEBEX.BaseBlocks.Common;
using DCRF.Common.Primitive;

namespace BRAVEBEX.BaseBlocks.Tick.Impl
{
    [BlockIdAttribute("TickFileSource")]
    [BlockConnector("Instrument")]
    [BlockConnector("Files")]
    [BlockConnector("Folders")]
    public class TickFileSource : BlockBase
    {
        #region private properties

        private StreamReader reader = null;
        /// <summary>
        /// Date of the last accepted file; MinValue means none yet, so the first file skips the gap
        /// check.
        /// </summary>
        private DateTime lastDateObject = DateTime.MinValue;
        /// <summary>
        /// Position in files of the file being read: -1 before the first read, files.Count once all
        /// files are used.
        /// </summary>
        private int activeIndex = -1;
        private int activeDate = -1;
        private bool eof = false;
        private List<String> files = new List<string>();
        /// <summary>
        /// Cleared by any file that fails the date or instrument check, which makes IsActive false
        /// and stops all reading.
        /// </summary>
        private bool isValid = true;
        #endregion

        public TickFileSource(Guid id, IContainerBlockWeb parent)
            : base(id, parent)
        {
        }

        public override void InitBlock()
        {
        }

        #region util methods

        private String instrument
        {
            get
            {
                return (String)this.Connectors["Instrument"].Value;
            }
        }

        private String getFileInfo(String fPath, out int dt)
        {
            String fName = Path.GetFileNameWithoutExtension(fPath);
            String[] parts = fName.Split('_');
            // A name without an underscore, or with a non-numeric second part, throws. Anything
            // after a second underscore is ignored.
            dt = Int32.Parse(parts[1]);

            return parts[0];
        }

        /// <summary>
        /// add file from a path
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        private bool addFile(String path)
        {
            // extract instrument and date
            int dt;
            String instType = getFileInfo(path, out dt);
            // dt is read as YYYYMMDD: day = dt % 100, month = (dt / 100) % 100, year = dt / 10000.
            // The DateTime constructor throws if these make no calendar date.
            int day = dt % 100;
            int month = (dt / 100) % 100;
            int year = (dt / 10000); 

            // test validity date
            DateTime date = new DateTime(year, month, day);
            if(this.lastDateObject != DateTime.MinValue)
            {
                // allow weekend gaps
                if (lastDateObject.AddDays(1) != date)
                {
                    // A file must fall on the day after the previous one unless it is a Monday or
                    // a Sunday. Friday then Monday passes, Tuesday then Thursday fails, and a
                    // Monday passes after any gap.
                    if (date.DayOfWeek != DayOfWeek.Monday && date.DayOfWeek != DayOfWeek.Sunday)
                    {
                        return false;
                    }
                }
            }

            // test validity inst
            if (instType != this.instrument)
            {
                return false;
            }

            // Only accepted files move lastDateObject forward, so the file after a rejected one is
            // checked against the last good date.
            lastDateObject = date;
            files.Add(path);
            return true;
        }

        #endregion

        #region methods
        
        /// <summary>
        /// Resets the source, reloads the files and determines if data is continuous
        /// </summary>
        [BlockService]
        public void Reset()
        {
            if (this.reader != null) this.reader.Close();
            this.activeIndex = -1;
            this.activeDate = -1;
            
            this.lastDateObject = DateTime.MinValue;
            this.reader = null;
            this.isValid = true;
            this.eof = false;

            this.addFiles();
        }

        private void addFiles()
        {   
            this.files.Clear();

            // add files and folders
            List<Object> fileList = this.Connectors["Files"].ProcessRequestAll();
            List<Object> fileFolders = this.Connectors["Folders"].ProcessRequestAll();

            foreach (String folder in fileFolders)
            {
                fileList.AddRange(Directory.GetFiles(folder));
            }

            // sort files
            Dictionary<string, string> dicoPaths = new Dictionary<string, string>();
            string[] filenameOnly = new String[fileList.Count];
            int index = 0;
            foreach (string path in fileList)
            {
                String name = Path.GetFileNameWithoutExtension(path);
                // Dictionary.Add throws when two paths share a file name, such as the same day
                // found in two folders.
                dicoPaths.Add(name, path);
                filenameOnly[index++] = name;
            }
            // Names start with the instrument and end in YYYYMMDD, so sorting them orders one
            // instrument's files by date.
            Array.Sort(filenameOnly);
            index = 0;
            foreach (string fName in filenameOnly)
            {
                string path = dicoPaths[fName];
                if(!this.addFile(path)) 
                    this.isValid = false;
            }
        }

        [BlockService]
        public TickData GetNextTick()
        {
            if(!this.IsActive())
                return null;
            // The first call (index -1) or an exhausted file moves on to the next file. IsActive
            // is checked again because the index may now be past the end.
            if (this.activeIndex == -1 || this.eof)
            {
                this.activeIndex++;
                if (!this.IsActive()) return null;

                String fName = this.files[this.activeIndex];

                // extract the info
                this.getFileInfo(fName, out this.activeDate);
                
                // get next reader
                if (this.reader != null) this.reader.Close();
                this.reader = new StreamReader(fName);
                this.eof = false;
            }

            String line = reader.ReadLine();
            
            // get new date
            if (line == null)
            {
                this.eof = true;
                // An exhausted file is closed, then recurses once to open the next file and read its
                // first line.
                this.reader.Close();
                return this.GetNextTick();
            }

            // parse the line
            String[] records = line.Split(' ');
            // Each line holds a timestamp, bid and ask separated by single spaces. Double.Parse
            // follows the current culture's decimal separator.
            long ts = Int64.Parse(records[0]);
            double bid = Double.Parse(records[1]);
            double ask = Double.Parse(records[2]);
            return new TickData(this.instrument, bid, ask, ts);
        }
        
        [BlockService]
        public bool IsActive()
        {
            // After the last file activeIndex equals files.Count with eof set, which ends the
            // stream; a source without files is never active.
            if (this.files.Count == 0 || (this.eof && this.activeIndex == this.files.Count))
                return false;
            // An invalid file set keeps the source inactive until Reset rebuilds the list.
            if (!this.isValid)
                return false;
            return true;
        }
        #endregion

    }
}
