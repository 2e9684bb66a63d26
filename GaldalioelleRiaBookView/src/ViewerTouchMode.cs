namespace Galdalio.elleRia.BookView
{
    /// <summary>
    /// 手势交互的模式
    /// </summary>
    public enum ViewerTouchMode
    {
        /// <summary>
        /// 阅读状态
        /// </summary>
        Reading,
        /// <summary>
        /// 拖拽状态
        /// </summary>
        Dragging,
        /// <summary>
        /// 选中状态
        /// </summary>
        Selecting,
        /// <summary>
        /// 放大缩小状态
        /// </summary>
        Pinching,
        /// <summary>
        /// 拖动状态
        /// </summary>
        Panning,
        /// <summary>
        /// 动画状态
        /// </summary>
        Animating,
        /// <summary>
        /// Values are implicit, so inserting a member earlier renumbers Popuping and breaks any
        /// stored integer values.
        /// </summary>
        Popuping,
        /// <summary>
        /// 禁止触摸状态
        /// </summary>
        None
    }
}
