/// <summary>
/// Callback type that passes its handler one bool named confirm and returns nothing.
/// </summary>
public delegate void NotifCallBack(bool confirm);
