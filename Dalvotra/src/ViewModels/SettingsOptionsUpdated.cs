/*
 * Parameterless notification; handlers receive no settings values as arguments.
 */
namespace Dalvotra.ViewModels
{
    public delegate void SettingsOptionsUpdated();
}
