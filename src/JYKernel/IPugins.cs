namespace JYKernel
{
    /// <summary>
    /// 插件接口，JYSingleton的插件登记表保存其实例
    /// </summary>
    public interface IPugins
    {
    }
}
