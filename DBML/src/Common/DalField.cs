/*
 * Holds one column value for building SQL text: a name, a declared enumDataType, key and required
 * flags, the boxed value in fValue and a dirty flag. The Assign overloads and SetNull store a
 * value and mark the field dirty unless it is a primary key. The As methods read the value back by
 * direct unboxing, so the stored box must match the requested type exactly. AsString renders the
 * value as SQL literal text based on dataType and DBCore.ProviderType, and GetAsSQLCriteria wraps
 * that text into a parenthesised equality or IS NULL test, adding quotes where needed.
 */
using System;
using System.Globalization;
using DBML.Interface.Provider;

namespace DBML.Common
{
	public class DalField{
		public string name; // field name
		public bool isDirty; // contains changed value
		public bool required;
		public bool primary; // field is primary key
		public enumDataType dataType;
		/// <summary>
		/// Boxed value, where null stands for SQL NULL; its runtime type is whatever the last
		/// Assign stored and need not match dataType, e.g. Assign(string) on a Number field.
		/// </summary>
		public object fValue;
		public bool isString(){
			return dataType == enumDataType.String;
		}
		public bool needsSingleQuote(){
			return (
				(this.dataType == enumDataType.String)||
				(this.dataType == enumDataType.DateTime)||
				(this.dataType == enumDataType.Image));
		}

		/// <summary>
		/// Starts as a clean String field with an empty name and a null value; primary and required
		/// keep their default false.
		/// </summary>
		public DalField(){
			name = "";
			fValue = null;	
			isDirty = false;
			dataType = enumDataType.String;
		}
		
		public bool IsNull(){
			if(fValue == null)
				return true;
			return false;
		}
        
		public void SetNull(){
			fValue = null;
			updateDirty();
		}

		/// <summary>
		/// Null yields -1 instead of throwing; any box other than int, e.g. a long, throws
		/// InvalidCastException.
		/// </summary>
		public int AsInt(){
			if(IsNull())
				return -1;
			return (int)fValue;
		}

		public byte[] AsImage(){
			return (byte[])fValue;
		}

		public bool AsBool(){
			return (bool) fValue;
		}

		public byte AsByte(){
			return (byte)fValue;
		}

		public short AsShort(){
			return(short)fValue;
		}

		public long AsLong(){
			return(long)fValue;
		}

		public string AsString(){
         
			if(IsNull())
				return null;
			// Bool becomes "1" or "0", and GetAsSQLCriteria counts a bool as numeric, so it goes
			// out unquoted, e.g. " (flag=1) ".
			if(this.dataType == enumDataType.Bool)
				return (bool)fValue ==true ? "1":"0";
			if(this.dataType == enumDataType.DateTime)
			{
				// Any provider except SQLite gets "yyyy/M/d HH:mm:ss", whatever the culture's separators, e.g.
				// 5 March 2024 14:30 becomes "2024/3/5 14:30:00".
				if(DBCore.ProviderType != ProviderType.SQLite)
					return ((DateTime)fValue).ToString("yyyy/M/d HH:mm:ss", CultureInfo.InvariantCulture); // SQL-92 format recognized by JET
				else{
					// SQLite gets zero-padded dashes, e.g. 5 March 2024 14:30 becomes "2024-03-05
					// 14:30:00".
					return ((DateTime)fValue).ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
				}
			}

			if(this.dataType == enumDataType.Image)
			{
				byte[] arrImage = (byte[])fValue;
				// Each byte is decoded as ASCII, so bytes above 127 become '?'; single quotes are
				// doubled here, which is why GetAsSQLCriteria skips its own doubling for Image.
				return System.Text.Encoding.ASCII.GetString(arrImage).Replace("'","''");
			}
			// numbers with a dot, whatever the culture's decimal separator
			return Convert.ToString(fValue, CultureInfo.InvariantCulture);
		}

		public System.DateTime AsDateTime(){
			return (System.DateTime)fValue;
		}

		public decimal AsDecimal(){
			return (decimal)fValue;
		}
		public float AsFloat(){
			return(float)fValue;
		}
		public double AsDouble(){
			return (double)fValue;
		}
		public object AsObject(){
			return fValue;
		}
		
		/// <summary>
		/// Primary key fields never turn dirty through Assign or SetNull.
		/// </summary>
		private void updateDirty(){
			if(!primary)
				isDirty = true;
		}

		public void Assign(string str){
			fValue = str;
			updateDirty();
		}
		public void Assign(int i){
			fValue = i;
			updateDirty();
		}
		public void Assign(short s){
			fValue = s;
			updateDirty();
		}
		public void Assign(float f){
			fValue = f;
			updateDirty();
		}
		public void Assign(double f){
			fValue = f;
			updateDirty();
		}
		public void Assign(System.DateTime dt){
			fValue = dt;
			updateDirty();
		}
		public void Assign(long dt){
			fValue = dt;
			updateDirty();
		}
		public void Assign(bool b){
			fValue = b;
			updateDirty();
		}
		public void Assign(decimal dc){
			fValue = dc;
			updateDirty();
		}
		/// <summary>
		/// Stores any object, including null, without checking it against dataType.
		/// </summary>
		public void Assign(object obj){
			fValue = obj;
			updateDirty();
		}
		public void Assign(byte b){
			fValue = b;
			updateDirty();
		}
		/// <summary>
		/// The item must already have the exact boxed type, e.g. a boxed int for Long throws; a
		/// null item throws for every type except Unknown.
		/// </summary>
		public void AssignUntyped(object item){
			// Image has no case here, so for an Image field this call changes nothing.
			switch(dataType)
			{
				case enumDataType.Bool:
					Assign((bool)item);
					break;
				case enumDataType.Byte:
					Assign((byte)item);
					break;
				case enumDataType.DateTime:
					Assign((System.DateTime)item);
					break;
				case enumDataType.Decimal:
					Assign((decimal)item);
					break;
				case enumDataType.Double:
					Assign((double)item);
					break;
				case enumDataType.Float:
					Assign((float)item);
					break;
				case enumDataType.Int16:
					Assign((short)item);
					break;
				case enumDataType.Long:
					Assign((long)item);
					break;
				case enumDataType.Number:
					Assign((int)item);
					break;
				case enumDataType.String:
					// Any non-null item is accepted and stored as its ToString text.
					Assign(item.ToString());
					break;
				case enumDataType.Unknown:
					Assign(item);
					break;
			}
		}

		public string GetAsSQLCriteria(){
			string appquote = "";
			// A null value of any type becomes " (name IS NULL) ".
			if(IsNull())
				return string.Format(" ({0} IS NULL) ",this.name);
			// Values that are not numeric get quoted even when the type needs no quotes.
			bool quoted = needsSingleQuote() || (!IsNull() && !hasNumericValue());
			if(quoted)
				appquote="'";
			string value = this.AsString();
			// Quotes inside the text are doubled, e.g. a String value O'Brien gives "
			// (name='O''Brien') ", while a Number field holding 5 gives " (id=5) ".
			if(quoted && this.dataType != enumDataType.Image && value != null)
				value = value.Replace("'","''");
			return string.Format(" ({0}={1}{2}{3}) ",this.name, appquote, value,appquote);
		}

		/// <summary>
		/// bool counts as numeric because AsString writes it as 1 or 0.
		/// </summary>
		private bool hasNumericValue(){
			return fValue is int || fValue is long || fValue is short || fValue is byte ||
				fValue is sbyte || fValue is uint || fValue is ulong || fValue is ushort ||
				fValue is decimal || fValue is double || fValue is float || fValue is bool;
		}

	}
}
