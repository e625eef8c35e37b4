namespace CommonLib.Common_PG
{
    /// <summary>
    /// PowerInfo_NewPG.vol_cur 的元素
    /// </summary>
    public struct Vol_Cur
    {
    }
}
