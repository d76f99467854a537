/// <summary>
/// Short forms for removing event listeners, matching Reg.
/// </summary>
public static class Unreg
{
    public static void Evt(string eventName, EvtDelegate listener)
    {
        global::Evt.Unregister(eventName, listener);
    }

    public static void Evt<T1>(string eventName, EvtDelegate<T1> listener)
    {
        global::Evt<T1>.Unregister(eventName, listener);
    }

    public static void EvtS<T1, T2>(string eventName, EvtDelegate<T1, T2> listener)
    {
        global::Evt<T1, T2>.Unregister(eventName, listener);
    }
}
