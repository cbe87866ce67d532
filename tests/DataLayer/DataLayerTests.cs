/*
 * Exercises the DBML data layer against an SQLite provider through the calls a caller uses: DBCore
 * hands out providers and holds the cache provider and storage processor that Init installs, rows
 * (DynamicRow, a DalRow subclass, business objects) are saved, searched, changed and deleted, and
 * the two SelectCriteria families build SELECT text. Each test makes its data with NewItem or
 * NewTableRow and then checks the database with raw SQL through DBCore.getInstance(), so the row
 * classes are checked against what was stored rather than against their own state. DBCore's
 * provider, cache and processor are static, so the Collection attribute keeps these tests from
 * running in parallel with others of that collection.
 */
using System;
using System.Collections;
using System.Data;
using System.Linq;
using DBML;
using DBML.Common;
using DBML.Common.Cache;
using DBML.Common.Concrete;
using DBML.Common.Criteria;
using DBML.Common.Dynamic;
using DBML.Common.Interface;
using DBML.Common.Provider;
using DBML.Interface;
using DBML.Interface.Provider;
using DBML.Provider;
using Xunit;
using I = DBML.Interface.Criteria;

namespace Tests.DataLayer
{
    /// <summary>A business object as a caller writes one.</summary>
    public class Customer : BaseBusinessObject
    {
        public Customer() { }
        /// <summary>
        /// Reads the reader's current record, so the caller must call Read first.
        /// </summary>
        public Customer(IDataReader dr) { InnerInitFromReader(dr); }
        /// <summary>
        /// Takes its fields from any value object, such as the DynamicRow the test passes in.
        /// </summary>
        public Customer(IValueObject vo) { BaseInitFrom(vo); }
        /// <summary>
        /// Writes this object's fields into the value object; the test still saves that row itself.
        /// </summary>
        public void CopyTo(IValueObject vo) { BaseCopyTo(vo); }
    }

    /// <summary>A row class that defines only some of Item's columns.</summary>
    public class ItemName : DalRow
    {
        /// <summary>
        /// Holds only Id and Name of an Item row, looked up by its id.
        /// </summary>
        public ItemName(int id)
        {
            tableName = "Item";
            // Two slots, filled by index 0 and 1 below.
            InitFields(2);
            DefineField(0, "Id", enumDataType.Long, null, true);
            DefineField(1, "Name", enumDataType.String, null, false);
            // findRow comes last, once the table name, fields and key it searches with are set.
            DefinePKField("Id");
            findRow(id);
        }
    }

    /// <summary>The data layer's main uses, through the library as a caller uses it.</summary>
    [Collection("DBCore")]
    public class DataLayerTests : DbTest
    {
        [Fact]
        public void InitializeProviderWithCacheAndProcessorHandsOutClones()
        {
            HashtableCacheProvider cache = new HashtableCacheProvider();
            Recorder processor = new Recorder();
            Init(cache, processor);

            // Two calls give two distinct provider objects over one database, so a row inserted
            // through a is counted through b.
            IProvider a = DBCore.getInstance(), b = DBCore.getInstance();
            Assert.IsType<SQLiteProvider>(a);
            Assert.NotSame(a, b);
            Assert.Equal(ProviderType.SQLite, DBCore.ProviderType);
            Assert.Same(cache, DBCore.GetCacheProvider());
            Assert.Same(processor, DBCore.GetStorageProcessor());
            a.Run("INSERT INTO Owner(Name) VALUES('ann')");
            Assert.Equal(1L, b.RunLong("SELECT COUNT(*) FROM Owner"));
        }

        [Fact]
        public void RowSavedFoundChangedDeleted()
        {
            DateTime made = new DateTime(2024, 3, 5, 14, 30, 0);
            DynamicRow row = NewItem("bolt", 3, true, made);
            // Id is Item's identity column, filled in when NewItem's row was saved; AsLong gives a
            // long, narrowed to int for SearchRow.
            int id = (int)row["Id"].AsLong();
            Assert.True(id > 0);

            DynamicRow found = (DynamicRow)dm.SearchRow("Item", id);
            Assert.True(found.IsValidRow);
            // Values come back typed by column: Id as long, Qty as int, Made as DateTime, and the
            // unset OwnerId as null.
            Assert.Equal(new object[] { (long)id, "bolt", 3, true, made, null },
                new[] { "Id", "Name", "Qty", "Active", "Made", "OwnerId" }.Select(found.GetFieldValue));

            found.SetFieldValue("Qty", 7);
            found.SetFieldValue("Name", null);
            found.SaveData();
            Assert.Equal(new object[] { 7, null }, new[] { "Qty", "Name" }.Select(dm.SearchRow("Item", id).GetFieldValue));
            found.Delete();
            // After Delete the search yields a row whose IsValidRow is false, not null, since the
            // cast result is dereferenced.
            Assert.False(((DalRow)dm.SearchRow("Item", id)).IsValidRow);

            // a text key that is no identity: saved as given, found by the row's key fields
            DynamicRow tag = (DynamicRow)dm.NewTableRow("Tag");
            tag.SetFieldValue("Code", "red");
            tag.SetFieldValue("Label", "first");
            tag.SaveData();
            // Tag's key Code is text and no identity, so the row is found by its PrimaryKeyFields
            // rather than an int id.
            DynamicRow foundTag = (DynamicRow)dm.SearchRow("Tag", tag.PrimaryKeyFields);
            Assert.Equal("first", foundTag.GetFieldValue("Label"));
            foundTag.SetFieldValue("Label", "second");
            foundTag.SaveData();
            // RunScalar reads the first row; red:second proves the save updated the one Tag row
            // rather than adding a second.
            Assert.Equal("red:second", DBCore.getInstance().RunScalar("SELECT Code || ':' || Label FROM Tag"));
            foundTag.Delete();
            Assert.False(((DalRow)dm.SearchRow("Tag", tag.PrimaryKeyFields)).IsValidRow);
        }

        [Fact]
        public void RowsOfADateKeyADataTableAndASmallerRowClass()
        {
            // Made here to have a DATETIME primary key.
            DBCore.getInstance().Run("CREATE TABLE Meeting (Held DATETIME PRIMARY KEY, Note TEXT)");
            DynamicRow meeting = (DynamicRow)dm.NewTableRow("Meeting");
            meeting.SetFieldValue("Held", new DateTime(2024, 3, 5, 14, 30, 0));
            meeting.SetFieldValue("Note", "first");
            meeting.SaveData();
            meeting.SetFieldValue("Note", "second");
            // The second SaveData of the same row updates by the date key, so the one stored row
            // reads second.
            meeting.SaveData();
            Assert.Equal("second", DBCore.getInstance().RunScalar("SELECT Note FROM Meeting"));

            int id = (int)NewItem("nut", 1, false, DateTime.Today)["Id"].AsLong();
            Assert.Equal("nut", new ItemName(id).GetFieldValue("Name"));

            DataTable dt = new DataTable("Item");
            using (IDataReader dr = DBCore.getInstance().RunReader("SELECT * FROM Item"))
            {
                dt.Load(dr);
            }
            // Names Id as the table's key before DynamicRow wraps a row of it.
            dt.PrimaryKey = new[] { dt.Columns["Id"] };
            DynamicRow fromTable = new DynamicRow(dt, dt.Rows[0]);
            fromTable.SetFieldValue("Qty", 9);
            fromTable.SaveData();
            // Only nut exists in this test, so the scalar reads nut:9 after the save.
            Assert.Equal("nut:9", DBCore.getInstance().RunScalar("SELECT Name || ':' || Qty FROM Item"));
        }

        [Fact]
        public void SearchRowsByStringAndRelatedRows()
        {
            DynamicRow owner = (DynamicRow)dm.NewTableRow("Owner");
            owner.SetFieldValue("Name", "ann");
            owner.SaveData();
            NewItem("nut", 1, false, DateTime.Today, owner["Id"].AsLong());
            NewItem("bolt", 5, true, DateTime.Today);
            DynamicRow tag = (DynamicRow)dm.NewTableRow("Tag");
            tag.SetFieldValue("Code", "t1");
            tag.SetFieldValue("Label", "ann");
            tag.SaveData();

            // Both items have Qty above zero (1 and 5), so the string filter matches 2.
            Assert.Equal(2, dm.SearchRows("Item", "Qty > 0").Count);
            // Matches this owner's Id against Item.OwnerId; only nut was given the owner's id.
            DynamicRow related = (DynamicRow)Assert.Single(owner.GetRelatedRows("Item", "Id", "OwnerId"));
            Assert.Equal("nut", related.GetFieldValue("Name"));
            // The relation needs no foreign key: Owner.Name ann matches Tag.Label ann.
            Assert.Equal("t1", ((DynamicRow)Assert.Single(owner.GetRelatedRows("Tag", "Name", "Label"))).GetFieldValue("Code"));
        }

        [Fact]
        public void RepeatQueriesServedFromCacheUntilTheTableIsWritten()
        {
            Listener listener = new Listener();
            HashtableCacheProvider cache = new HashtableCacheProvider();
            cache.SetListener(listener);
            Init(cache, null);
            NewItem("nut", 1, false, DateTime.Today);

            IRowCollection first = dm.SearchRows("Item", "Qty > 0");
            // The delete goes straight to the provider, so the repeat search returns the same
            // cached collection and the listener records one hit with the generated SQL, trailing
            // space included.
            DBCore.getInstance().Run("DELETE FROM Item");
            Assert.Same(first, dm.SearchRows("Item", "Qty > 0"));
            Assert.Equal(new[] { "SELECT * FROM Item WHERE Qty > 0 " }, listener.Hits);

            // Saving through a row writes Item, which drops the cached result; the next search
            // reads the table, where only bolt is left after the delete.
            NewItem("bolt", 5, true, DateTime.Today);
            Assert.Equal("bolt", ((DynamicRow)Assert.Single(dm.SearchRows("Item", "Qty > 0"))).GetFieldValue("Name"));
        }

        [Fact]
        public void RowsServedFromTheCacheKeepTheirOwnFields()
        {
            Init(new HashtableCacheProvider(), null);
            int id = (int)NewItem("nut", 1, false, DateTime.Today)["Id"].AsLong();
            DynamicRow first = (DynamicRow)dm.SearchRow("Item", id);
            DynamicRow second = (DynamicRow)dm.SearchRow("Item", id);
            first.SetFieldValue("Qty", 9);
            // Searches for one id hand out rows with their own fields: first's unsaved Qty of 9
            // leaves second and a fresh search at 1.
            Assert.Equal(new object[] { 1, 1 }, new[] { second.GetFieldValue("Qty"), dm.SearchRow("Item", id).GetFieldValue("Qty") });
        }

        [Fact]
        public void StorageProcessorCalledOnEveryAccess()
        {
            Recorder processor = new Recorder();
            Init(null, processor);
            DynamicRow row = NewItem("nut", 1, false, DateTime.Today);
            DynamicRow found = (DynamicRow)dm.SearchRow("Item", (int)row["Id"].AsLong());
            found.SetFieldValue("Qty", 2);
            found.SaveData();
            found.Delete();
            // One entry per access, in call order: NewItem inserts, SearchRow selects, SaveData
            // updates, Delete deletes.
            Assert.Equal(new[] { "insert Item", "select Item", "update Item", "delete Item" }, processor.Log);
        }

        [Fact]
        public void SelectCommandOfBothCriteriaSets()
        {
            // This form puts LIMIT at the end; the I-prefixed set below builds the same query with
            // TOP.
            SelectCriteria sc = new SelectCriteria { topX = "5", isDistinct = true, fields = new ArrayList { "Name", "Qty" }, groupBy = "Name", having = "COUNT(*) > 1", orderBy = "Name" };
            sc.Criteria = new BaseCriteriaCollection { IsAnd = false };
            IntCriteria qty = new IntCriteria("Qty");
            qty.Set(IntCriteriaMode.OnlyThis, 1, 0);
            sc.Criteria.AddCriteria("Qty", qty);
            // An unset DateTimeCriteria adds nothing: the WHERE holds only Qty = 1, so IsAnd false
            // joins no second term.
            sc.Criteria.AddCriteria("Made", new DateTimeCriteria("Made"));
            I.SelectCriteria isc = new I.SelectCriteria { topX = "5", isDistinct = true, fields = new ArrayList { "Name", "Qty" }, groupBy = "Name", having = "COUNT(*) > 1", orderBy = "Name" };
            isc.Criteria = new I.BaseCriteriaCollection { IsAnd = false };
            I.IntCriteria iqty = new I.IntCriteria("Qty");
            iqty.Set(I.IntCriteriaMode.OnlyThis, 1, 0);
            isc.Criteria.AddCriteria("Qty", iqty);
            isc.Criteria.AddCriteria("Made", new I.DateTimeCriteria("Made"));

            // Spacing is part of the expected text; {0} takes TOP 5 and {1} takes LIMIT 5.
            string expected = "SELECT  DISTINCT {0}Name,Qty FROM Item WHERE (Qty = 1)  GROUP BY Name  HAVING COUNT(*) > 1  ORDER BY Name {1}";
            Assert.Equal(string.Format(expected, "", " LIMIT 5 "), sc.GetSelectCommand("Item"));
            Assert.Equal(string.Format(expected, " TOP 5 ", ""), isc.GetSelectCommand("Item"));
            // A strCriteria takes the place of the criteria collection and goes in without
            // parentheses.
            sc.strCriteria = isc.strCriteria = "Qty > 2";
            Assert.Contains(" WHERE Qty > 2  GROUP BY", sc.GetSelectCommand("Item"));
            Assert.Contains(" WHERE Qty > 2  GROUP BY", isc.GetSelectCommand("Item"));

            foreach (int qtyMade in new[] { 2, 9, 5 }) NewItem("n" + qtyMade, qtyMade, true, DateTime.Today);
            // Qty 2, 9 and 5 ordered by Qty DESC and limited to 2 give 9 then 5.
            Assert.Equal(new object[] { 9, 5 }, dm.SearchRows("Item", (object)new SelectCriteria { topX = "2", orderBy = "Qty DESC" }).Cast<DynamicRow>().Select(r => r.GetFieldValue("Qty")));
        }

        [Fact]
        public void BusinessObjectFromReaderTableRowAndValueObjectAndBack()
        {
            DynamicRow row = NewItem("bolt", 5, true, DateTime.Today);
            IProvider provider = DBCore.getInstance();
            using (IDataReader dr = provider.RunReader("SELECT * FROM Item"))
            {
                dr.Read();
                Customer fromReader = new Customer(dr);
                Assert.Equal("bolt", fromReader["Name"]);
                Assert.Equal(typeof(int), fromReader.GetFieldType("Qty"));
            }
            DataTable dt = new DataTable();
            using (IDataReader dr = provider.RunReader("SELECT * FROM Item"))
            {
                dt.Load(dr);
            }
            // The schema comes from the table's columns, so InitFromRow can type even a null
            // value.
            BaseBusinessObject fromRow = BaseBusinessObject.InitFromRow(dt.Rows[0], BaseBusinessObject.InitSchemaFromTable(dt));
            Assert.Equal(5, fromRow.GetFieldValue("Qty"));
            Assert.Equal(typeof(long), fromRow.GetFieldType("OwnerId")); // null, yet typed by its column

            // Round trip: copy the row into a business object, change Qty, copy it back, then save
            // the DynamicRow.
            Customer fromRowObject = new Customer(row);
            fromRowObject["Qty"] = 9;
            fromRowObject.CopyTo(row);
            row.SaveData();
            Assert.Equal(9, dm.SearchRow("Item", (int)row["Id"].AsLong()).GetFieldValue("Qty"));
        }

        [Fact]
        public void SchemaAsRowsReadIt()
        {
            IProvider p = DBCore.getInstance();
            // Views are asked for by schema name, here main.
            Assert.Equal(new[] { "Item", "Owner", "Tag" }, p.Tables().Select(t => t.tableName));
            Assert.Equal("ActiveItem", Assert.Single(p.Views("main")).tableName);

            DBField[] cols = p.Columns("Item");
            Assert.Equal(new[] { "Id", "Name", "Qty", "Active", "Made", "OwnerId" }, cols.Select(c => c.name));
            // Qty is typed Number in the schema, though its values read back as int.
            Assert.Equal(new[] { enumDataType.Long, enumDataType.String, enumDataType.Number, enumDataType.Bool, enumDataType.DateTime, enumDataType.Long },
                cols.Select(c => c.dataType).ToArray());
            Assert.True(cols[0].isPrimary && cols[0].isIdentity);
            Assert.True(cols[5].isForeign && !cols[5].isPrimary);
            Assert.Equal("Owner", cols[5].foreignTable);

            DBField name = p.Column("Owner", "Name");
            // Owner.Name has length 30, is not nullable, and its default keeps the quotes of the
            // SQL literal.
            Assert.Equal(30, name.length);
            Assert.False(name.isNullable);
            Assert.Equal("'none'", name.defaultValue);
            DBField code = Assert.Single(p.PrimaryKeyColumns("Tag"));
            Assert.True(code.name == "Code" && !code.isIdentity);
            Assert.Equal("OwnerId", Assert.Single(p.ForeignKeyColumns("Item")).name);
            // Each referencing table comes back with its column as a string pair.
            Assert.Equal(new[] { "Item", "OwnerId" }, (string[])Assert.Single(p.ForeignTables("Owner")));
        }
    }
}
