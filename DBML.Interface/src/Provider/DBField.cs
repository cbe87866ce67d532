/*
 * Schema description of one column: name, default, mapped data type, length, and flags for
 * nullability, identity, primary and foreign keys, plus the referenced table.
 */
using System;

namespace DBML.Interface.Provider
{
	public enum enumDataType
	{
		Number
		, Byte
		, String
		, Float
		, Double
		, Bool
		, DateTime
		, Decimal
		, Long
		, Int16
		, Image
		, Unknown
	}

	public class DBField
	{
		public DBField()
		{}

		public string name;
		public string defaultValue;
		public enumDataType dataType;
		public int length;
		public bool isNullable;
		public bool isIdentity;
		public bool isForeign;
		public bool isPrimary;
		public string foreignTable;
	}
}
