/// <summary>
/// The app's scenes. Each value's name is the scene name passed to SceneManager, so renaming a
/// value renames the scene it loads.
/// </summary>
public enum SceneName
{
    Main,
    Home,
    GameInit,
    PressStart,
    EditorLayout,
    PlayAndShare,
    ShareFlow,
    OnboardingGameplay,
    Onboarding,
    KioskMode,
    Loading,
    LoadingGameplay,
    Gameplay
}
