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
			if (dType == enumDataType.Bool)
				return typeof(bool);
			else if (dType == enumDataType.Byte)
				return typeof(byte);
			else if (dType == enumDataType.DateTime)
				return typeof(DateTime);
			else if (dType == enumDataType.Decimal)
				return typeof(decimal);
			else if (dType == enumDataType.Double)
				return typeof(double);
			else if (dType == enumDataType.Float)
				return typeof(float);
			else if (dType == enumDataType.Image)
				return typeof(byte).MakeArrayType();
			else if (dType == enumDataType.Number)
				return typeof(int);
			else if (dType == enumDataType.Long)
				return typeof(long);
			else if (dType == enumDataType.Unknown)
				return typeof(object);
			else if (dType == enumDataType.String)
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
				return enumDataType.Bool;
			else if (dType.Equals(typeof(byte)))
				return enumDataType.Byte;
			else if (dType.Equals(typeof(DateTime)))
				return enumDataType.DateTime;
			else if (dType.Equals(typeof(decimal)))
				return enumDataType.Decimal;
			else if (dType.Equals(typeof(double)))
				return enumDataType.Double;
			else if (dType.Equals(typeof(float)))
				return enumDataType.Float;
			else if (dType.Equals(typeof(Byte).MakeArrayType()))
				return enumDataType.Image;
			else if (dType.Equals(typeof(int)))
				return enumDataType.Number;
			else if (dType.Equals(typeof(long)))
				return enumDataType.Long;
			else if (dType.Equals(typeof(string)))
				return enumDataType.String;
			else
				return enumDataType.Unknown;
		}
	}
}
