/// <summary>
/// UI events that play a sound. SoundManager maps each one to the SoundClip chosen in its
/// inspector fields.
/// </summary>
public enum SoundEvent
{
    ButtonsUniversalA,
    ButtonsUniversalB,
    ButtonsUniversalC,
    PopUniversalA,
    PopUniversalB,
    PopUniversalC,
    SliderPressed,
    EditorSwitchSubMode,
    DrawerSlide,
    Erase,
    Trash,
    EditorPlay,
    ColorSwatchChanged
}
