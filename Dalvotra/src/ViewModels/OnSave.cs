/*
 * Parameterless notification delegate; handlers receive no saved data as arguments.
 */
namespace Dalvotra.ViewModels
{
    public delegate void OnSave();
}
