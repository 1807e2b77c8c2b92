/// <summary>
/// Two playback styles, named like each speaker's Portrait and Full images.
/// </summary>
public enum PlaybackStyle
{
    Portrait,
    Full
}
