/// <summary>
/// Speaker emotions; each value gets its own portrait and full sprites.
/// </summary>
public enum Emotion
{
    Neutral,
    Happy,
    Sad,
    Surprised
}
