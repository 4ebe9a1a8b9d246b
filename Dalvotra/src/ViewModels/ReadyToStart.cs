/*
 * Parameterless readiness notification; handlers receive no arguments and return nothing.
 */
namespace Dalvotra.ViewModels
{
    public delegate void ReadyToStart();
}
