/// <summary>
/// A component that puts itself back to its starting state when the level is reset in place.
/// </summary>
public interface JALVANEXNotifyReset
{
    void OnReset();
}
