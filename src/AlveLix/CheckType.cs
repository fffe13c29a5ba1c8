namespace AlveLix
{
    /// <summary>
    /// 审批方式，以 (int) 存入 AD_CheckInfo.CheckType，0 为人工审批
    /// </summary>
    public enum CheckType
    {
        Normal = 0,
        /// <summary>
        /// These aliases all share value 0, so they cannot be told apart once stored as an int.
        /// </summary>
        Common = Normal,
        IsApproved = Normal,
        Check = Normal,
        DriveCheck = Normal,
        Auto = 1,//自动流转通过
        SecondAuto = 2,//二次审批自动通过
        SMS = 3,//手机短信审批
        WAP = 4,//手机wap网审批
        CreateUser = 5//审批人即制单人时自动通过
    }
}
