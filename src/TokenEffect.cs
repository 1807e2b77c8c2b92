/// <summary>
/// Effects for tokens and inner prizes; the sticker uses None.
/// </summary>
public enum TokenEffect
{
    None,
    Normal,
    Laser,
    DirectControl,
    Invalid
}
