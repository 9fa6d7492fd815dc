/// <summary>
/// Callback type that passes one bool value to its handler and returns nothing.
/// </summary>
public delegate void OnOffCallBack(bool b);
