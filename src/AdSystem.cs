/// <summary>
/// Ad networks named in the server settings' AndroidAds list.
/// </summary>
public enum AdSystem {
	Chartboost,
	Taptica
}
