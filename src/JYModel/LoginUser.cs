namespace JYModel
{
    /// <summary>
    /// 当前登录用户
    /// </summary>
    public static class LoginUser
    {
        public static int UserID;
    }
}
