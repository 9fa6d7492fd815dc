/// <summary>
/// Callback type that takes no arguments and returns nothing, for parameterless signals.
/// </summary>
public delegate void CardAnimDelegate();
