/*
 * Adapts a parameterless Action into a node callback delegate, created once and kept in a field.
 * Each callback runs the action, logs any exception it throws, and returns success to the caller.
 */
using System;
using EvvoVik;
using EvvoVik.GenApi;

internal class CallbackAdapter
{
    private readonly Action _action;

    private readonly PGenApiNodeCallback _callback;

    private long _context;

    public CallbackAdapter(Action action)
    {
        _action = action;
        _callback = new PGenApiNodeCallback(HandleNodeCallback);
        Context = 0L;
    }

    public PGenApiNodeCallback Callback => _callback;

    public long Context
    {
        get
        {
            return _context;
        }
        set
        {
            _context = value;
        }
    }

    private GenApiStatus HandleNodeCallback(NodeHandle node, IntPtr userData)
    {
        try
        {
            _action.DynamicInvoke();
        }
        catch (Exception ex)
        {
            Globals.LogException(ex, "");
        }

        // Success is returned even when the action threw, so failures show only in the log.
        return GenApiStatus.Success;
    }
}
