/*
 * Declares parameterless callback signatures: two returning void, one returning bool.
 */
namespace Galdalio.elleRia.BookView
{
    public delegate void AllDel();

    public delegate bool BackDel();
    public delegate void Del();
}
