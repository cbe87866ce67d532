namespace DCRF.Interface.Primitive
{
	/// <summary>
	/// A common constraint for value type holders
	/// </summary>
	public class ValueTypeHolder<T>
	{
		public T Value; //you can set this value

		//Inner datum holder for the value
		//So that you can never refer to this inner reference outside
		T data = default(T);

		/// <summary>
		/// Pass in an existing value type variable
		/// </summary>
		/// <param name="x"></param>
		public ValueTypeHolder(ref T x)
		{
			// Only the current value of x is copied in; for a value type T, later changes to Value
			// do not reach the caller's variable.
			Value = x;
		}
	}
}
