/*
 * Sends the origin and direction of each fired shot ray to the multiplayer match as a
 * PlayerShootPackage.
 */
using UnityEngine;

public class PlayerShootingDispatcher : MonoBehaviour, IShootingNotifier {
	private PlayerShootPackage _package;
	private MultiplayerMatch _multiplayerMatchInstance;

	/// <summary>
	/// The match instance is looked up once here and reused for every shot.
	/// </summary>
	public void Awake() {
		_multiplayerMatchInstance = MultiplayerMatch.Instance;
	}
	public void NotifyShotFired(Ray shot) {
		_package = new PlayerShootPackage();
		_package.bulletOrigin = shot.origin;
		_package.bulletDirection = shot.direction;
		_multiplayerMatchInstance.SendDataPackage(_package, false);
	}
}
