/// <summary>
/// Flag values named for cutscene outcomes; None is the zero value.
/// </summary>
public enum CutsceneFlags
{
    None,
    Retire,
    ShowCredits
}
