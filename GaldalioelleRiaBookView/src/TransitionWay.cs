/*
 * Lists the two page transition directions: left-right slide and up-down slide.
 */
namespace Galdalio.elleRia.BookView
{
    public enum TransitionWay
    {
        左右滑动,
        上下滑动
    }
}
