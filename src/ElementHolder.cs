/// <summary>
/// Keeps the chunk descriptor array that GenApiNative.AttachBuffer pins and passes on.
/// </summary>
internal sealed class ElementHolder
{
    private readonly SingleChunkData[] _elements;

    public ElementHolder(SingleChunkData[] elements)
    {
        _elements = elements;
    }

    public SingleChunkData[] Elements => _elements;
}
