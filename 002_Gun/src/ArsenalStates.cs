/// <summary>
/// Two enums: a detailed shop item state and a coarser ownership state.
/// </summary>
public enum ArsenalExtendedStates
{
    empty,
    buy,
    promo,
    crate,
    bought,
    equipped,
    delivery,
    delivered,
    play
}

public enum ArsenalMainStates
{
    empty,
    dont_have,
    bought,
    equipped
}
