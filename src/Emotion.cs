public enum Emotion
{
    Neutral
}
