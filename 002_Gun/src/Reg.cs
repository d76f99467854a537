/// <summary>
/// Short forms for registering event listeners: Reg.Evt for none or one argument, Reg.EvtS for two.
/// </summary>
public static class Reg
{
    public static void Evt(string eventName, EvtDelegate listener)
    {
        global::Evt.Register(eventName, listener);
    }

    public static void Evt<T1>(string eventName, EvtDelegate<T1> listener)
    {
        global::Evt<T1>.Register(eventName, listener);
    }

    public static void EvtS<T1, T2>(string eventName, EvtDelegate<T1, T2> listener)
    {
        global::Evt<T1, T2>.Register(eventName, listener);
    }
}
