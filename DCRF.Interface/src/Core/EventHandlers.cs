using System;

namespace DCRF.Interface.Core
{
	/// <summary>
	/// The site actions, such as instantize a new component or delete a component or get a component
	/// </summary>
	public delegate void SiteActionEventDelegate(ISite sender, Primitive.CID subject,  IComponent comp, ref bool cancelOperation);

	/// <summary>
	/// A event delegate used for comp actions like instantize or destoroy
	/// </summary>
	public delegate void SiteEventDelegate(ISite sender, IComponent subject);

	/// <summary>
	/// The handler sets throwException by reference to decide whether the site raises exc.
	/// </summary>
	public delegate void SiteExceptionDelegate(ISite sender, System.Exception exc, ref bool throwException);

	/// <summary>
	/// A event delegate used for pre-comp function calls. Set cancelCall to true to cancel the current call.
	/// </summary>
	public delegate void PreComponentCallEventDelegate(ISite sender, IComponent subject, string serviceName, Object [] args, ref Object response, ref bool cancelCall);
	/// <summary>
	/// Takes no cancel flag, unlike the pre-call delegate. Because response is passed by reference,
	/// the handler can replace the result of the call.
	/// </summary>
	public delegate void PostComponentCallEventDelegate(ISite sender, IComponent subject, string serviceName, Object [] args, ref Object response);

	/// <summary>
	/// The asynchrous call delegate
	/// </summary>
	public delegate void RequestCallbackDelegate(ISite sender, IComponent subject, Object tag, Object result);

}
