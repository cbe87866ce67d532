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
		// the names the providers and rows call the members above by
		, typeInt = Number, typeByte = Byte, typeString = String, typeFloat = Float, typeDouble = Double, typeBool = Bool
		, typeDate = DateTime, typeDecimal = Decimal, typeLong = Long, typeShort = Int16, typeImage = Image, typeUnknown = Unknown
		, INT = Number, BYTE = Byte, STRING = String, FLOAT = Float, DOUBLE = Double, BOOLEAN = Bool
		, DATETIME = DateTime, DECIMAL = Decimal, LONG = Long, IMAGE = Image, OBJECT = Unknown, OTHER = Unknown
		, STR = String, BOOL = Bool, ULONG = Long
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
