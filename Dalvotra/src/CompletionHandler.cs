/*
 * Declares a parameterless callback type that returns nothing.
 */
namespace Dalvotra
{
    public delegate void CompletionHandler();
}
