/*
 * Owns the ordered PlayerPoint assets of one path. On Awake each point resolves its enemy wave,
 * and on destroy every point is torn down and the list is cleared.
 */
using UnityEngine;

public class PlayerPath : MonoBehaviour {

	[SerializeField, HideInInspector]
	public System.Collections.Generic.List<PlayerPoint> _points;
	[SerializeField, HideInInspector]
	public bool startingPath;

	public System.Collections.Generic.List<PlayerPoint> PlayerPoints {
		get {
			// Creates the list on first access, so callers never get null.
			return _points ?? (this._points = new System.Collections.Generic.List<PlayerPoint>());
		}

	}

	void Awake() {
		if (_points != null) {
			foreach (var waypoint in _points) {
				waypoint.AwakeWaveSet();
			}
		}
	}

	private void OnDestroy() {
		if (_points != null && _points.Count > 0) {

			foreach (var p in _points) {
				if (p) {
					p.Destroy();
				}
			}
			_points.Clear();
		}
	}

}
