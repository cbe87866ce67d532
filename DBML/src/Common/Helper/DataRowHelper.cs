using System;
using DBML.Interface.Provider;

namespace DBML.Common.Helper
{
	/// <summary>
	/// 	<para>
	/// 		This class defines some methods that helping convert native datatype to the datatype of data row object,
	/// 		For internal use only.
	/// 	</para>
	/// </summary>
	public class DataRowHelper
	{
		private static DataRowHelper instance = new DataRowHelper();

		/// <summary>
		/// 	<para>
		/// 		Get the only instance of this class.
		/// 	</para>
		/// </summary>
		/// <returns>
		/// 	<para>
		/// 		a <see cref="DBML.Common.Helper.DataRowHelper"/> object that represents the only instance of this class.
		/// 	</para>
		/// </returns>
		public static DataRowHelper GetInstance()
		{
			return instance;
		}
		/// <summary>
		/// 	<para>
		/// 		Convert the field type of data row to the type of the destination langauge.
		/// 	</para>
		/// </summary>
		/// <param name="dType">
		/// 	<para>
		/// 		a <see cref="DBML.Interface.Provider.enumDataType"/> object that represents the datatype enumeration value defined by DBML.
		/// 	</para>
		/// </param>
		/// <returns>
		/// 	<para>
		/// 		a <see cref="System.Type"/> object that represents the native datatype of the destination language.
		/// 	</para>
		/// </returns>
		public Type FieldTypeToNativeType(enumDataType dType)
		{
			if (dType == enumDataType.BOOLEAN)
				return typeof(bool);
			else if (dType == enumDataType.BYTE)
				return typeof(byte);
			else if (dType == enumDataType.DATETIME)
				return typeof(DateTime);
			else if (dType == enumDataType.DECIMAL)
				return typeof(decimal);
			else if (dType == enumDataType.DOUBLE)
				return typeof(double);
			else if (dType == enumDataType.FLOAT)
				return typeof(float);
			else if (dType == enumDataType.IMAGE)
				return typeof(byte).MakeArrayType();
			else if (dType == enumDataType.INT)
				return typeof(int);
			else if (dType == enumDataType.LONG)
				return typeof(long);
			else if (dType == enumDataType.OBJECT)
				return typeof(object);
			else if (dType == enumDataType.STRING)
				return typeof(string);
			else
				return null;
		}

		/// <summary>
		/// 	<para>
		/// 		Convert the destination language's native datatype to  DBML defined type of data row.
		/// 	</para>
		/// </summary>
		/// <param name="dType">
		/// 	<para>
		/// 		a <see cref="System.Type"/> object that represents datatype of destination language.
		/// 	</para>
		/// </param>
		/// <returns>
		/// 	<para>
		/// 		a <see cref="DBML.Interface.Provider.enumDataType"/> object that represents DBML defined type of data row.
		/// 	</para>
		/// </returns>
		public enumDataType NativeTypeToFieldType(Type dType)
		{
			if (dType.Equals(typeof(bool)))
				return enumDataType.BOOLEAN;
			else if (dType.Equals(typeof(byte)))
				return enumDataType.BYTE;
			else if (dType.Equals(typeof(DateTime)))
				return enumDataType.DATETIME;
			else if (dType.Equals(typeof(decimal)))
				return enumDataType.DECIMAL;
			else if (dType.Equals(typeof(double)))
				return enumDataType.DOUBLE;
			else if (dType.Equals(typeof(float)))
				return enumDataType.FLOAT;
			else if (dType.Equals(typeof(Byte).MakeArrayType()))
				return enumDataType.IMAGE;
			else if (dType.Equals(typeof(int)))
				return enumDataType.INT;
			else if (dType.Equals(typeof(long)))
				return enumDataType.LONG;
			else if (dType.Equals(typeof(string)))
				return enumDataType.STRING;
			else
				return enumDataType.OTHER;
		}
	}
}
