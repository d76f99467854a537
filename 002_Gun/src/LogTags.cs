/// <summary>
/// The area a DDebug line belongs to; written before the message.
/// </summary>
public enum LogTags
{
	defaultTag,
	gameplay,
	animations,
	upgrades,
	autobalance,
	assetBundles,
	inAppPurchases,
	firebase,
	firebaseDb,
	facebook,
	deltaDna,
	notifications,
	pvp
}
