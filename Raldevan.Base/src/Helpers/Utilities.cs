namespace Raldevan.Base.Helpers.Utilities;

/// <summary>
/// Asks the UI whether the internet is reachable.
/// </summary>
public delegate bool CallbackInternetConnected();
