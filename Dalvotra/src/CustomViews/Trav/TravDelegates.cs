/*
 * Declares seven parameterless callback types for button presses: adjust, back, stow, stow-adjust,
 * search play/pause, and two kinds of next.
 */
namespace Dalvotra.CustomViews.Trav
{
    public delegate void AdjustButtonPress();
    public delegate void BackButtonPress();
    public delegate void NextButtonPress();
    public delegate void NextButtonSearchPress();
    public delegate void SearchPausePlayButtonPress();
    public delegate void StowAdjustPressed();
    public delegate void StowButtonPress();
}
