/*
 * Base fixture for data-layer tests. Each instance points DBCore at its own temporary SQLite file,
 * creates the Owner, Item and Tag tables and the ActiveItem view, and deletes the file on Dispose.
 * A subclass can call Init again to swap in a cache provider or storage processor on the same
 * file. NewItem inserts a saved Item row through the dynamic-row API. Recorder and Listener are
 * test doubles that log which storage and cache callbacks fired.
 */
using System;
using System.Collections.Generic;
using System.IO;
using DBML;
using DBML.Common.Cache;
using DBML.Common.Dynamic;
using DBML.Common.Interface;

namespace Tests.DataLayer
{
    /// <summary>
    /// A fresh SQLite file per test with DBCore on it. DBCore is one static instance, so every
    /// class deriving from this one is in the collection "DBCore" and runs one test at a time.
    /// </summary>
    public abstract class DbTest : IDisposable
    {
        /// <summary>
        /// A new GUID in the name gives every test instance its own database file, so no test sees
        /// rows another left behind; the "N" format drops the hyphens.
        /// </summary>
        protected readonly string file = Path.Combine(Path.GetTempPath(), "dbml-" + Guid.NewGuid().ToString("N") + ".db");
        /// <summary>
        /// Field initializers run before the constructor body, so this instance is taken before
        /// Init points DBCore at file.
        /// </summary>
        protected readonly DynamicManager dm = DynamicManager.GetInstance();

        protected DbTest()
        {
            // Null cache and processor give a plain provider. Tests that need either call Init
            // again, which re-initializes DBCore on this same file, so the tables created below
            // are still there.
            Init(null, null);
            DBCore.getInstance().Run(
                "CREATE TABLE Owner (Id INTEGER PRIMARY KEY, Name VARCHAR(30) NOT NULL DEFAULT 'none');" +
                "CREATE TABLE Item (Id INTEGER PRIMARY KEY, Name TEXT, Qty INT, Active BOOLEAN, Made DATETIME, OwnerId INTEGER REFERENCES Owner(Id));" +
                "CREATE TABLE Tag (Code TEXT PRIMARY KEY, Label TEXT);" +
                "CREATE VIEW ActiveItem AS SELECT * FROM Item WHERE Active = 1");
        }

        protected void Init(ICacheProvider cache, IStorageProcessor processor)
        {
            // DBCore.file is static, so it is set to this test's file on every Init before the
            // provider is initialized.
            DBCore.file = file;
            DBCore.initializeProvider(ProviderType.SQLite, cache, processor);
        }

        protected DynamicRow NewItem(string name, int qty, bool active, DateTime made, object ownerId = null)
        {
            DynamicRow row = (DynamicRow)dm.NewTableRow("Item");
            row.SetFieldValue("Name", name);
            row.SetFieldValue("Qty", qty);
            row.SetFieldValue("Active", active);
            row.SetFieldValue("Made", made);
            // ownerId defaults to null, which leaves OwnerId empty; NullFieldsMatchAsIsNull relies
            // on this.
            row.SetFieldValue("OwnerId", ownerId);
            // The saved row is returned so tests can later update or delete it, or read its
            // generated Id.
            row.SaveData();
            return row;
        }

        public void Dispose()
        {
            // Only the database file is removed. DBCore stays initialized until the next test's
            // constructor re-points it.
            File.Delete(file);
        }
    }

    public class Recorder : IStorageProcessor
    {
        /// <summary>
        /// Both flags start true so rows save normally; a test sets them to false to make the
        /// processor veto writes.
        /// </summary>
        public bool AllowInsert = true, AllowUpdate = true;
        public List<string> Log = new List<string>();

        /// <summary>
        /// Each hook appends "verb table" to Log. The insert and update hooks return the matching
        /// Allow flag as their answer, while the select and delete hooks return nothing.
        /// </summary>
        public bool ProcessOnInsert(IValueObject row) { Log.Add("insert " + row.TableName); return AllowInsert; }
        public bool ProcessOnUpdate(IValueObject row) { Log.Add("update " + row.TableName); return AllowUpdate; }
        public void ProcessOnSelect(IValueObject row) { Log.Add("select " + row.TableName); }
        public void ProcessOnDelete(IValueObject row) { Log.Add("delete " + row.TableName); }
    }

    public class Listener : ICacheListener
    {
        public List<string> Hits = new List<string>();
        /// <summary>
        /// -1 means CacheResize has not been called; otherwise this holds the last size reported.
        /// </summary>
        public int Resized = -1;

        public void CacheHit(string key) { Hits.Add(key); }
        public void CacheMiss(string key) { }
        public void CacheResize(int size) { Resized = size; }
        public void AddCacheEntry(string key) { }
    }
}
