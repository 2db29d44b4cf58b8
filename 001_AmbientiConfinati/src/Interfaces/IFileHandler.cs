/*
 * Declares a one-method contract, OpenFile, which takes a file path and returns nothing.
 */
namespace AmbientiConfinati.Interfaces
{
    public interface IFileHandler
    {
        void OpenFile(string path);
    }
}
