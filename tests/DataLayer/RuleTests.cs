/*
 * Covers the rules the data layer rests on, against a fresh SQLite database per test: cache
 * invalidation on writes, cache limits and concurrent use, storage-processor vetoes, transactions,
 * and errors before initialization or on a closed reader. It also checks the SQL text each
 * criteria kind produces. Criteria tests build the same condition through the concrete classes and
 * through the aliased interface namespace I, casting one mode enum to the other, and compare both
 * outputs with expected strings. Several tests call DBCore.initializeProvider themselves to switch
 * provider, so they rely on the DBCore collection running them one at a time.
 */
using System;
using System.Data;
using System.Globalization;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using DBML;
using DBML.Common;
using DBML.Common.Cache;
using DBML.Common.Concrete;
using DBML.Common.Criteria;
using DBML.Common.Dynamic;
using DBML.Interface.Provider;
using DBML.Provider;
using Xunit;
using I = DBML.Interface.Criteria;

namespace Tests.DataLayer
{
    /// <summary>The rules the data layer's main uses rest on.</summary>
    [Collection("DBCore")]
    public class RuleTests : DbTest
    {
        [Theory]
        [InlineData("insert")]
        [InlineData("update")]
        [InlineData("delete")]
        [InlineData("DeleteRow")]
        public void WritesClearTheCacheOfTheirTableOnly(string write)
        {
            HashtableCacheProvider cache = new HashtableCacheProvider();
            // Re-initializing with this cache makes the searches below store their results in it,
            // keyed by the SELECT text they generate.
            Init(cache, null);
            DynamicRow item = NewItem("nut", 1, false, DateTime.Today);
            // These two searches put one entry for Item and one for Owner into the cache before
            // the write under test runs.
            dm.SearchRows("Item", "Qty > 0");
            dm.SearchRows("Owner", "Id > 0");
            switch (write)
            {
                case "insert": NewItem("bolt", 5, true, DateTime.Today); break;
                case "update": item.SetFieldValue("Qty", 2); item.SaveData(); break;
                case "delete": item.Delete(); break;
                case "DeleteRow":
                    // This path deletes by a key collection built from the row's Id field, not
                    // through the row object.
                    DalFieldCollection key = new DalFieldCollection();
                    key.AddField(item["Id"]);
                    dm.DeleteRow("Item", key);
                    break;
            }
            // The keys are the generated SELECT text, trailing space included. Whichever of the
            // four write paths ran, the Item entry must be gone and the Owner entry must survive.
            Assert.Null(cache.GetEntry("SELECT * FROM Item WHERE Qty > 0 "));
            Assert.NotNull(cache.GetEntry("SELECT * FROM Owner WHERE Id > 0 "));
        }

        [Fact]
        public void CacheLimitsHalveTheCacheAndEachDependency()
        {
            Listener listener = new Listener();
            HashtableCacheProvider cache = new HashtableCacheProvider();
            cache.SetListener(listener);
            Init(cache, null);
            CacheHelper helper = CacheHelper.GetInstance();
            // Five entries are over the limit of four set next. The following add shrinks the
            // cache to 2, as the listener records.
            for (int i = 0; i < 5; i++) helper.AddEntry("t" + i, i, "T");
            helper.SetLimit(4, 0);
            helper.AddEntry("t5", 5, "T");
            Assert.Equal(2, listener.Resized);

            helper.SetLimit(0, 2);
            helper.AddEntry("u0", 0, "U");
            // Adding u0 a second time is followed by a check that both u0 and u1 are still
            // present, so the duplicate must not trigger an eviction under the limit of 2.
            helper.AddEntry("u0", 0, "U");
            helper.AddEntry("u1", 1, "U");
            Assert.Equal(new object[] { 0, 1 }, new[] { helper.GetEntry("u0"), helper.GetEntry("u1") });
            // A third distinct U entry drops u0, the first one added, and keeps u1 and u2.
            helper.AddEntry("u2", 2, "U");
            Assert.Equal(new object[] { null, 1, 2 }, new[] { helper.GetEntry("u0"), helper.GetEntry("u1"), helper.GetEntry("u2") });
        }

        [Fact]
        public void CacheTakesAddsAndClearsFromManyThreads()
        {
            HashtableCacheProvider cache = new HashtableCacheProvider();
            cache.SetCacheLimit(50, 10);
            // Four threads each add 20000 entries under limits of 50 and 10, and each thread
            // clears the cache every 500 adds. The dependency name is "T" plus i % 7, because %
            // binds before +, so i = 9 gives "T2". The test passes only if no exception escapes
            // Parallel.For.
            Parallel.For(0, 4, t =>
            {
                for (int i = 0; i < 20000; i++)
                {
                    cache.AddEntry(t + ":" + i, i, new[] { "T" + i % 7 });
                    if (i % 500 == 0) cache.Clear();
                }
            });
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void StorageProcessorVetoesInsertAndUpdate(bool insert)
        {
            Recorder processor = new Recorder();
            Init(null, processor);
            // This insert runs while both flags are still true, so nut:1 is stored. Writes are
            // vetoed only after it.
            DynamicRow item = NewItem("nut", 1, false, DateTime.Today);
            processor.AllowInsert = processor.AllowUpdate = false;
            if (insert)
                NewItem("bolt", 5, true, DateTime.Today);
            else
            {
                item.SetFieldValue("Qty", 2);
                item.SaveData();
            }
            // group_concat over all rows yields exactly "nut:1" only if the vetoed insert added no
            // row and the vetoed update left Qty at 1.
            Assert.Equal("nut:1", DBCore.getInstance().RunScalar("SELECT group_concat(Name || ':' || Qty) FROM Item"));
        }

        [Fact]
        public void ProviderTransactionRollsBackAndCommits()
        {
            IProvider p = DBCore.getInstance();
            p.BeginTransaction();
            p.Run("INSERT INTO Owner(Name) VALUES('rolled back')");
            p.RoolBacktransaction();
            p.BeginTransaction();
            p.Run("INSERT INTO Owner(Name) VALUES('kept')");
            p.CommitTransaction();
            // Only "kept" in the result shows the first insert was undone and the second
            // committed.
            Assert.Equal("kept", DBCore.getInstance().RunScalar("SELECT group_concat(Name) FROM Owner"));
        }

        [Fact]
        public void DBCoreUsedBeforeInitializeProviderThrows()
        {
            // Reflection clears the private static singleton so DBCore looks uninitialized. The
            // next test's constructor initializes it again.
            typeof(DBCore).GetField("_instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            Assert.Equal("You should first initialize DBCore", Assert.Throws<Exception>(() => DBCore.getInstance()).Message);
            Assert.Throws<Exception>(() => DBCore.GetCacheProvider());
            Assert.Throws<Exception>(() => DBCore.GetStorageProcessor());
            // Even constructing a DynamicRow is expected to throw in this state.
            Assert.Throws<Exception>(() => new DynamicRow("Item"));
        }

        [Fact]
        public void RowsAndBusinessObjectsRefuseAClosedReader()
        {
            // The reader is closed before anything reads it, so both the dynamic row and the
            // Customer constructor must reject it with the same message.
            IDataReader dr = DBCore.getInstance().RunReader("SELECT * FROM Item");
            dr.Close();
            Assert.Equal("Cannot read data from a closed data reader.", Assert.Throws<Exception>(() => new DynamicRow("Item", dr)).Message);
            Assert.Equal("Cannot read data from a closed data reader.", Assert.Throws<Exception>(() => new Customer(dr)).Message);
        }

        [Theory]
        [InlineData(IntCriteriaMode.None, "")]
        [InlineData(IntCriteriaMode.Null, "Qty IS NULL")]
        [InlineData(IntCriteriaMode.NotNull, "NOT(Qty IS NULL)")]
        [InlineData(IntCriteriaMode.OnlyThis, "Qty = 1")]
        [InlineData(IntCriteriaMode.Between, "Qty BETWEEN 1 AND 5")]
        [InlineData(IntCriteriaMode.ThisOrLess, "Qty <= 1")]
        [InlineData(IntCriteriaMode.ThisOrGreater, "Qty >= 1")]
        [InlineData(IntCriteriaMode.NotThis, "Qty != 1")]
        [InlineData(IntCriteriaMode.ThisList, "Qty IN (1,5)", "")]
        public void IntCriteriaSqlPerMode(IntCriteriaMode mode, string sql, string interfaceSql = null)
        {
            IntCriteria c = new IntCriteria("Qty");
            // Set receives 1 and 5 for every mode: single-bound modes use 1 and Between uses both.
            // valueList is set in all cases, but only the ThisList output shows it, as "Qty IN
            // (1,5)". For ThisList the interface class returns an empty string.
            c.Set(mode, 1, 5);
            c.valueList = "1,5";
            I.IntCriteria ic = new I.IntCriteria("Qty");
            // The interface enum is cast from the concrete one, so both enums must give the same
            // numbers to the same modes.
            ic.Set((I.IntCriteriaMode)mode, 1, 5);
            Assert.Equal(sql, c.GetSQLCriteria());
            Assert.Equal(interfaceSql ?? sql, ic.GetSQLCriteria());
        }

        [Fact]
        public void IntCriteriaListGoesIntoSqlAsNumbersOnly()
        {
            IntCriteria c = new IntCriteria("Qty");
            c.SetList("1,five");
            // A list item that is not a number makes GetSQLCriteria throw FormatException, so
            // "five" never reaches the SQL.
            Assert.Throws<FormatException>(() => c.GetSQLCriteria());
        }

        [Fact]
        public void SqlTextIsTheSameUnderACommaCulture()
        {
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            // de-DE uses a comma as decimal separator and its own date pattern. The expected
            // strings show that values and criteria keep a fixed format regardless of culture.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                // Under the SqlServer provider a DateTime is written as "2024/3/5 14:30:00". Under
                // SQLite it takes the zero-padded form seen in DateTimeCriteriaSqlPerMode.
                DBCore.initializeProvider(ProviderType.SqlServer);
                DalField made = new DalField { dataType = enumDataType.DateTime, fValue = new DateTime(2024, 3, 5, 14, 30, 0) };
                DalField price = new DalField { dataType = enumDataType.Double, fValue = 3.5 };
                I.DateTimeCriteria ic = new I.DateTimeCriteria("Made");
                ic.Set(I.DateTimeCriteriaMode.OnlyThis, new DateTime(2024, 3, 1), DateTime.MinValue);
                Assert.Equal(new[] { "2024/3/5 14:30:00", "3.5", "Made = '2024/3/1'" }, new[] { made.AsString(), price.AsString(), ic.GetSQLCriteria() });
            }
            finally
            {
                // The thread's previous culture is restored so later tests on this thread don't
                // run under de-DE.
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        [Fact]
        public void NullFieldsMatchAsIsNull()
        {
            NewItem("nut", 1, false, DateTime.Today);
            DalFieldCollection noOwner = new DalFieldCollection();
            // A field with a name and type but no value stands for NULL. SearchRow must find the
            // item that has no owner, so the condition it builds has to be IS NULL, not = NULL.
            noOwner.AddField(new DalField { name = "OwnerId", dataType = enumDataType.Long });
            Assert.True(((DalRow)dm.SearchRow("Item", noOwner)).IsValidRow);
            // A field with only a name renders padded with spaces and wrapped in parentheses.
            Assert.Equal(" (Name IS NULL) ", new DalField { name = "Name" }.GetAsSQLCriteria());
        }

        [Fact]
        public void FieldCollectionCloneKeepsItsOnlyField()
        {
            DalFieldCollection key = new DalFieldCollection();
            key.AddField(new DalField { name = "Code", fValue = "red" });
            // Clone must carry the single field over, so GetOnlyField on the copy still returns
            // "red".
            Assert.Equal("red", key.Clone().GetOnlyField());
        }

        [Theory]
        [InlineData(BoolCriteriaMode.None, "")]
        [InlineData(BoolCriteriaMode.Null, "Active IS NULL")]
        [InlineData(BoolCriteriaMode.NotNull, "NOT(Active IS NULL)")]
        [InlineData(BoolCriteriaMode.OnlyThis, "Active = 1")]
        [InlineData(BoolCriteriaMode.NotThis, "Active != 1")]
        public void BoolCriteriaSqlPerMode(BoolCriteriaMode mode, string sql)
        {
            BoolCriteria c = new BoolCriteria("Active");
            // True renders as 1 in both classes, for OnlyThis and for NotThis.
            c.Set(mode, true);
            I.BoolCriteria ic = new I.BoolCriteria("Active");
            ic.Set((I.BoolCriteriaMode)mode, true);
            Assert.Equal(sql, c.GetSQLCriteria());
            Assert.Equal(sql, ic.GetSQLCriteria());
        }

        [Theory]
        [InlineData(StringCriteriaMode.None, "", "")]
        [InlineData(StringCriteriaMode.Null, "Name IS NULL", "Name IS NULL")]
        [InlineData(StringCriteriaMode.NotNull, "NOT(Name IS NULL)", "NOT(Name IS NULL)")]
        [InlineData(StringCriteriaMode.OnlyThis, "Name = 'O''Ne*l'", "Name = N'O''Ne*l'")]
        [InlineData(StringCriteriaMode.ThisWilcard, "Name LIKE 'O''Ne%l'", "Name LIKE N'O''Ne%l'")]
        [InlineData(StringCriteriaMode.OnlyThis, "Name = N'O''Ne*l'", "Name = N'O''Ne*l'", ProviderType.SqlServer)]
        public void StringCriteriaSqlPerMode(StringCriteriaMode mode, string sql, string interfaceSql, ProviderType provider = ProviderType.SQLite)
        {
            // The value holds a quote and an asterisk. The quote is doubled in every case, and *
            // becomes % only in ThisWilcard mode. The interface class always adds the N prefix;
            // the concrete class adds it only once this call has switched to SqlServer.
            DBCore.initializeProvider(provider);
            StringCriteria c = new StringCriteria("Name");
            c.Set(mode, "O'Ne*l");
            I.StringCriteria ic = new I.StringCriteria("Name");
            ic.Set((I.StringCriteriaMode)mode, "O'Ne*l");
            Assert.Equal(sql, c.GetSQLCriteria());
            Assert.Equal(interfaceSql, ic.GetSQLCriteria());
        }

        [Theory]
        [InlineData(DateTimeCriteriaMode.None, "", "")]
        [InlineData(DateTimeCriteriaMode.Null, "Made IS NULL", "Made IS NULL")]
        [InlineData(DateTimeCriteriaMode.NotNull, "NOT(Made IS NULL)", "NOT(Made IS NULL)")]
        [InlineData(DateTimeCriteriaMode.OnlyThis, "Made = '2024-03-01 00:00:00'", "Made = '2024/3/1'")]
        [InlineData(DateTimeCriteriaMode.Between, "Made BETWEEN '2024-03-01 00:00:00' AND '2024-03-31 00:00:00'", "Made BETWEEN '2024/3/1' AND '2024/3/31'")]
        [InlineData(DateTimeCriteriaMode.ThisOrLess, "Made <= '2024-03-01 00:00:00'", "Made <= '2024/3/1'")]
        [InlineData(DateTimeCriteriaMode.ThisOrGreater, "Made >= '2024-03-01 00:00:00'", "Made >= '2024/3/1'")]
        [InlineData(DateTimeCriteriaMode.NotThis, "Made != '2024-03-01 00:00:00'", "Made != '2024/3/1'")]
        [InlineData(DateTimeCriteriaMode.OnlyThis, "Made = '2024/3/1'", "Made = '2024/3/1'", ProviderType.SqlServer)]
        public void DateTimeCriteriaSqlPerMode(DateTimeCriteriaMode mode, string sql, string interfaceSql, ProviderType provider = ProviderType.SQLite)
        {
            // Under SQLite the concrete class writes a zero-padded date with a time part. Under
            // SqlServer it writes the "2024/3/1" form, which the interface class uses for both
            // providers.
            DBCore.initializeProvider(provider);
            DateTime from = new DateTime(2024, 3, 1), to = new DateTime(2024, 3, 31);
            DateTimeCriteria c = new DateTimeCriteria("Made");
            // to is read only in Between mode; the other modes use from alone.
            c.Set(mode, from, to);
            I.DateTimeCriteria ic = new I.DateTimeCriteria("Made");
            ic.Set((I.DateTimeCriteriaMode)mode, from, to);
            Assert.Equal(sql, c.GetSQLCriteria());
            Assert.Equal(interfaceSql, ic.GetSQLCriteria());
        }

        [Theory]
        [InlineData("Qty")]
        [InlineData("Name")]
        [InlineData("Active")]
        [InlineData("Made")]
        public void EachCriteriaKindSelectsOnSQLite(string field)
        {
            // Only bolt meets each criterion below: Qty 5 is at least 2, its name starts with b,
            // Active is true, and Made falls in March 2024. nut fails all four.
            NewItem("nut", 1, false, new DateTime(2024, 1, 10, 9, 0, 0));
            NewItem("bolt", 5, true, new DateTime(2024, 3, 5, 14, 30, 0));
            IntCriteria qty = new IntCriteria("Qty");
            qty.Set(IntCriteriaMode.ThisOrGreater, 2, 0);
            StringCriteria name = new StringCriteria("Name");
            name.Set(StringCriteriaMode.ThisWilcard, "b*");
            BoolCriteria active = new BoolCriteria("Active");
            active.Set(BoolCriteriaMode.OnlyThis, true);
            DateTimeCriteria made = new DateTimeCriteria("Made");
            made.Set(DateTimeCriteriaMode.Between, new DateTime(2024, 3, 1), new DateTime(2024, 3, 31));
            SelectCriteria sc = new SelectCriteria { Criteria = new BaseCriteriaCollection() };
            // One criterion per run, chosen by the field name, so each kind is checked on its own
            // against SQLite.
            sc.Criteria.AddCriteria(field, field == "Qty" ? qty : field == "Name" ? name : field == "Active" ? (BaseCriteria)active : made);

            // Assert.Single fails unless exactly one row comes back.
            DynamicRow found = (DynamicRow)Assert.Single(dm.SearchRows("Item", sc));
            Assert.Equal("bolt", found.GetFieldValue("Name"));
        }
    }
}
