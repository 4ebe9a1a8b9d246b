/*
 * Declares six parameterless callback types, one for each button press: back, boost, map-list,
 * next, play-pause and sound.
 */
namespace Dalvotra.CustomViews.QuickPoint
{
    public delegate void BackButtonPress();
    public delegate void BoostButtonPress();
    public delegate void MapListButtonPress();
    public delegate void NextButtonPress();
    public delegate void PlayPauseButtonPress();
    public delegate void SoundButtonPress();
}
