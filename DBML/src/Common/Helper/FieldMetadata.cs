/*
 * Wraps a DalField and forwards the null check and null assignment to it.
 */
namespace DBML.Common.Helper
{
	/// <summary>
	/// Summary description for FieldMetadata.
	/// </summary>
	public class FieldMetadata
	{
		private DalField innerField;  
		public FieldMetadata(DalField fld)
		{
			this.innerField = fld;
		}
		public bool IsNull(){
			return innerField.IsNull();
		}
		public void SetNull(){
			innerField.SetNull();
		}
	}
}
