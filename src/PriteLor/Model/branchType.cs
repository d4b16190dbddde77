namespace PriteLor
{
    /// <summary>
    /// 门店开通的中间件功能类型(middleware_branch_setting.type)
    /// </summary>
    public enum branchType
    {
        /// <summary>
        /// 会员零钱包
        /// </summary>
        MemberLQB
    }
}
