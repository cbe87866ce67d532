using System;

namespace DCRF.Interface.Collection
{
	/// <summary>
	/// 属性更新delegate
	/// </summary>
	public delegate void PropertyUpdateDelegate(PropertyCollection source, PropertyKey key, Object value);
}
