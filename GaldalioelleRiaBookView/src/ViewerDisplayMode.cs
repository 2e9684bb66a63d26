namespace Galdalio.elleRia.BookView
{
    /// <summary>
    /// 缩放等级的定义
    /// </summary>
    public enum ViewerDisplayMode
    {
        /// <summary>
        /// 正常阅读的模式
        /// </summary>
        Normal,
        /// <summary>
        /// 缩放过的模式
        /// </summary>
        Zoomed
    }
}
