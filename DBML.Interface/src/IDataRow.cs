/*
 * Row accessed by field name: untyped get and set, each field's type, and the list of names.
 */
using System;
using System.Collections;

namespace DBML.Interface{
	public interface IDataRow{
		object GetFieldValue(string fieldName);
		void SetFieldValue(string fieldName, object value);
		Type GetFieldType(string fieldName);
		int FieldsCount {get;}
		ICollection FieldNames {get;}
	}
}
