using System;

namespace DCRF.Interface.Core
{
	//Component 是没有event interface的，以delegate形式出现
	//但是所有的do function, 都将包含一个CallBack msgObj参数！不能指定为外部的Call Back，以策安全！
	public delegate void ComponentEventHandler ( params Object [] args );
}
