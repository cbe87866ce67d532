namespace DCRF.Interface.Core
{
    /// <summary>
    /// Ref argument update available
    /// </summary>
    public delegate void SiteActionPreEventDelegate(ISite sender, Primitive.CID handle, IComponent comp, ref bool cancelOperation);
    /// <summary>
    /// IComponent subject event
    /// </summary>
    public delegate void SitePreEventDelegate(ISite sender, IComponent subject);
}
