namespace DCRF.Common.Primitive
{
    /// <summary>
    /// What BlockBase.ProcessMetaService is asked about; Type answers the block's inner web.
    /// </summary>
    public enum BlockMetaServiceType
    {
        Type,
    }
}
