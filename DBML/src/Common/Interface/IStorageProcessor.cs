/*
 * Hooks receiving each value object on insert, update, select or delete; only insert and update
 * return a bool.
 */
namespace DBML.Common.Interface
{
	/// <summary>
	/// Summary description for IStorageProcessor.
	/// </summary>
	public interface IStorageProcessor
	{
		
		bool ProcessOnInsert( IValueObject dataItem);
		bool ProcessOnUpdate( IValueObject dataItem);
		void ProcessOnSelect( IValueObject dataItem);
		void ProcessOnDelete( IValueObject dataItem);
	}
}
