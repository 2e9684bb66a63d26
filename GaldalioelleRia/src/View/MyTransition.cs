/*
 * Wraps a single TransitionWay value in a settable property, for example for binding to a list
 * item.
 */
using Galdalio.elleRia.BookView;

namespace Galdalio.elleRia.View
{
    public class MyTransition
    {
        public TransitionWay TransitionValue { get; set; }
    }
}
