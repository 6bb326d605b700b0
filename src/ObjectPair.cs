/// <summary>
/// Holds two objects as mutable public fields, set by the constructor.
/// </summary>
internal sealed class ObjectPair
{
    public object Second;

    public object First;

    public ObjectPair(object first, object second)
    {
        First = first;
        Second = second;
    }
}
