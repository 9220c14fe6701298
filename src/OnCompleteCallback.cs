/// <summary>
/// Called when a shown sequence (e.g. a daily reward) has finished.
/// </summary>
public delegate void OnCompleteCallback();
