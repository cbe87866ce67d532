using DBML.Interface;
using DBML.Common.Criteria;

namespace DBML.Common.Dynamic
{
	/// <summary>
	/// 动态化管理器
	/// </summary>
	public class DynamicManager:IDynamicManager
	{
		private static DynamicManager instance = new DynamicManager();

		/// <summary>
		/// 获取DynamicManager实例
		/// </summary>
		/// <returns><see cref="DBML.Common.Dynamic.DynamicManager"/>实例</returns>
		public static DynamicManager GetInstance()
		{
			return instance;
		}

		/// <summary>
		/// Protected, so only subclasses can create further instances besides the shared one.
		/// </summary>
		protected DynamicManager() {}

		#region IDynamicManager 成员

		/// <summary>
		/// 依据指定得表名来构造一个IDataRow对象
		/// </summary>
		/// <param name="tableName">数据表名</param>
		/// <returns>构造出的IDataRow对象</returns>
		public DBML.Interface.IDataRow BuildRow(string tableName)
		{
			return new DynamicRow(tableName);
		}

		/// <summary>
		/// 依据指定的表名来创建一个新的IDataRow对象
		/// </summary>
		/// <param name="tableName">数据表名</param>
		/// <returns>新构造出的IDataRow对象</returns>
		public DBML.Interface.IDataRow NewTableRow(string tableName)
		{
			DynamicRow row = new DynamicRow(tableName);
			// Unlike BuildRow, this calls CreateNew before returning the row.
			row.CreateNew();
			return row;
		}

		/// <summary>
		/// 依据指定的表名与主键ID来查找一个IDataRow对象
		/// </summary>
		/// <param name="tableName">数据表名</param>
		/// <param name="id">主键ID</param>
		/// <returns>所找到的IDataRow对象</returns>
		public DBML.Interface.IDataRow SearchRow(string tableName, int id)
		{
			DynamicRow row = new DynamicRow(tableName);
			// The row is always returned; this method never checks whether a match was found.
			row.SearchRow(id);
			return row;
		}

		/// <summary>
		/// 依据指定的表名与查询条件构造来查找一个IDataRow对象
		/// </summary>
		/// <param name="tableName">数据表名</param>
		/// <param name="condition">查询条件</param>
		/// <returns>所找到的IDataRow对象</returns>
		public DBML.Interface.IDataRow SearchRow(string tableName, DBML.Interface.IFieldCollection condition)
		{
			DynamicRow row = new DynamicRow(tableName);
			row.SearchRow(condition);
			return row;
		}

		/// <summary>
		/// 依据指定的表名与查询条件构造来删除一个IDataRow对象
		/// </summary>
		/// <param name="tableName">数据表名</param>
		/// <param name="pk">查询条件</param>
		public void DeleteRow(string tableName, DBML.Interface.IFieldCollection pk)
		{
			DalRow.DeleteRow(tableName,pk);
		}

		/// <summary>
		/// 依据指定的表名与查询条件批量查找IDataRow对象
		/// </summary>
		/// <param name="tableName">数据表名</param>
		/// <param name="criteria">查询条件的字符串表达式</param>
		/// <returns>所找到的IDataRow对象集合</returns>
		public DBML.Interface.IRowCollection SearchRows(string tableName, string criteria)
		{
			return DalRow.GetRows(tableName,criteria,new DynamicRowCollection(tableName)) as DynamicRowCollection;
		}

		/// <summary>
		/// 依据指定的表名与查询条件批量查找IDataRow对象
		/// </summary>
		/// <param name="tableName">数据表名</param>
		/// <param name="scriteria">查询条件对象,DBML.Common.Criteria.SelectCriteria对象实例</param>
		/// <returns>所找到的IDataRow对象集合</returns>
		public DBML.Interface.IRowCollection SearchRows(string tableName, object scriteria)
		{
			// Any argument that is not a SelectCriteria becomes null here rather than throwing,
			// and that null is passed straight on to the query.
			SelectCriteria criteria = scriteria as SelectCriteria;
			// The result is cast with "as", so the caller gets null if GetRows returns anything
			// other than a DynamicRowCollection.
			return DalRow.GetRows(tableName,criteria,new DynamicRowCollection(tableName)) as DynamicRowCollection;
		}
		#endregion
	}
}
