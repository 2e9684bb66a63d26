/*
 * Lets an object write its state to a shared dictionary and read it back, with a prefix string
 * passed in each call.
 */
using System.Collections.Generic;

namespace Galdalio.elleRia.BookView
{
    public interface ITombstonable
    {
        void SaveState(string prefix, IDictionary<string, object> state);

        void RestoreState(string prefix, IDictionary<string, object> state);
    }
}
