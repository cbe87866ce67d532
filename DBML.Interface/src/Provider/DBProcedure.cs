/*
 * Schema description of a stored procedure: its name and its parameters, each with a type, size,
 * SQL type name and direction.
 */
using System.Data;

namespace DBML.Interface.Provider
{
	public class DBProcedure
	{
		public string name;
		public DBProcedureParameter[] parameters;
	}

	public class DBProcedureParameter
	{
		public enumDataType dataType;
		public string parameterName;
		public int size;
		public string sqlType;
		public ParameterDirection direction;
	}
}
