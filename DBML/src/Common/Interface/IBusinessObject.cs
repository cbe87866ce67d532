using System.Collections;

namespace DBML.Common.Interface
{
	/// <summary>
	/// A business object: named field values, read and written by name.
	/// </summary>
	public interface IBusinessObject
	{
		ICollection FieldNames { get; }
		int FieldsCount { get; }
		object GetFieldValue(string fieldName);
		void SetFieldValue(string fieldName, object value);
	}
}
