/// <summary>
/// Sound ids; SoundListOperator.id gives the underlying number. No sound is named through it
/// in the code, so it has no members.
/// </summary>
public enum SoundList
{
}
