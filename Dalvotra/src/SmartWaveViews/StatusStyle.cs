/*
 * Status display styles; Normal is zero, which makes it the default.
 */
namespace Dalvotra.SmartWaveViews
{
    public enum StatusStyle
    {
        Normal = 0,
        FineTune = 1,
        None = 2
    }
}
