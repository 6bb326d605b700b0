internal sealed class ElementHolder
{
    private readonly CallbackInfo[] _elements;

    public ElementHolder(CallbackInfo[] elements)
    {
        _elements = elements;
    }

    public CallbackInfo[] Elements => _elements;
}
