/*
 * Creates a Customer table in the given SQLite file if it is absent. It then inserts one row,
 * reads it back by id and by a city criterion, changes it and deletes it, printing the row at each
 * step.
 */
using System;
using DBML;
using DBML.Common;
using DBML.Common.Cache;
using DBML.Common.Criteria;
using DBML.Common.Dynamic;

namespace DataLayerExample
{
	/// <summary>
	/// The data layer as a caller uses it: DBCore on a SQLite file with a cache, one table handled
	/// through DynamicRow and DynamicManager.
	/// </summary>
	class Program
	{
		static int Main(string[] args)
		{
			// Exits with 1 unless exactly one path is given.
			if (args.Length != 1)
			{
				Console.Error.WriteLine("usage: mono DataLayerExample.exe <sqlite file>");
				return 1;
			}
			DBCore.file = args[0];
			DBCore.initializeProvider(ProviderType.SQLite, new HashtableCacheProvider(), null);
			// Id is an INTEGER PRIMARY KEY, so SQLiteProvider.Columns marks it as the identity;
			// running again on the same file keeps the table and its rows.
			DBCore.getInstance().Run("CREATE TABLE IF NOT EXISTS Customer (Id INTEGER PRIMARY KEY, Name VARCHAR(50) NOT NULL, City TEXT, Joined DATETIME)");
			DynamicManager manager = DynamicManager.GetInstance();

			DynamicRow row = (DynamicRow)manager.NewTableRow("Customer");
			row.SetFieldValue("Name", "Ada Lovelace");
			row.SetFieldValue("City", "London");
			row.SetFieldValue("Joined", new DateTime(2024, 3, 5));
			row.SaveData();
			// SearchRow takes the id as an int, so the long is narrowed.
			int id = (int)row["Id"].AsLong();
			Console.WriteLine("saved:    " + Show(row));

			Console.WriteLine("by id:    " + Show((DynamicRow)manager.SearchRow("Customer", id)));

			SelectCriteria criteria = new SelectCriteria();
			criteria.Criteria = new BaseCriteriaCollection();
			StringCriteria city = new StringCriteria("City");
			city.Set(StringCriteriaMode.OnlyThis, "London");
			criteria.Criteria.AddCriteria("City", city);
			foreach (DynamicRow found in manager.SearchRows("Customer", criteria))
			{
				Console.WriteLine("in London: " + Show(found));
			}

			row.SetFieldValue("City", "Paris");
			row.SaveData();
			Console.WriteLine("changed:  " + Show((DynamicRow)manager.SearchRow("Customer", id)));

			row.Delete();
			// IsValidRow on the row that SearchRow returns shows whether the deleted id is still
			// found.
			Console.WriteLine("deleted:  row " + id + " found: " + ((DalRow)manager.SearchRow("Customer", id)).IsValidRow);
			return 0;
		}

		static string Show(DynamicRow row)
		{
			// Joined is written as year-month-day, without the time.
			return string.Format("Id={0} Name={1} City={2} Joined={3:yyyy-MM-dd}",
				row["Id"].fValue, row["Name"].fValue, row["City"].fValue, row["Joined"].fValue);
		}
	}
}
