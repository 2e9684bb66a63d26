/*
 * Declares two void callback signatures: one takes a bool, the other a string.
 */
namespace Galdalio.elleRia.BookView
{
    public delegate void ShowDel(bool b);

    public delegate void TiaoDel(string url);
}
