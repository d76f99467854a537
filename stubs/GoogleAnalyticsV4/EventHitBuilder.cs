// Stand-in for Google Analytics' EventHitBuilder: holds an event hit's fields.
public class EventHitBuilder
{
    private string _category = string.Empty;
    private string _action = string.Empty;
    private string _label = string.Empty;
    private long _value;

    public string GetEventCategory() { return _category; }
    public string GetEventAction() { return _action; }
    public string GetEventLabel() { return _label; }
    public long GetEventValue() { return _value; }

    public EventHitBuilder SetEventCategory(string category)
    {
        _category = category;
        return this;
    }

    public EventHitBuilder SetEventAction(string action)
    {
        _action = action;
        return this;
    }

    public EventHitBuilder SetEventLabel(string label)
    {
        _label = label;
        return this;
    }

    public EventHitBuilder SetEventValue(long value)
    {
        _value = value;
        return this;
    }
}
