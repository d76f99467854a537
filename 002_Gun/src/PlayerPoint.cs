/*
 * A ScriptableObject for one stop on a player path, holding its position, rotation, tween easing,
 * movement and combat flags, and the enemy wave tied to it. When a container is set, the position
 * is stored relative to that PlayerPath's transform. AwakeWaveSet turns a wave set into one chosen
 * wave. Destroy releases the wave objects and then the asset itself.
 */
using System;
using System.Xml.Serialization;
using UnityEngine;

public class PlayerPoint : ScriptableObject {

	public Vector3 position = Vector3.zero;
	public Quaternion rotation = Quaternion.identity;
	public LeanTweenType ease;
	public LeanTweenType rotationEase;
	public bool rotationEnabled;
	public bool shootingEnabled;
	public bool moveToNextPoint;
	public bool waitForPreviousWave;
	public bool removePreviousWave;
	public bool reloadingEnabled = true;
	public bool startingPoint;
	public bool nativeSpeed;
	public bool cutScene;
	public bool noBump;
	public bool waveStartSound;
	public float velocityToNext = 2f;
	public PlayerPath container;
	public bool dontLimitRotationSpeed;
	public bool positionAchieved;
	public EnemyWaveSet enemyWaveSet;
	public EnemyWave enemyWave;
	public string checkpointName = string.Empty;

	/// <summary>
	/// The getter adds the container's world position to the stored offset and the setter subtracts
	/// it, so a set value reads back the same. Example: container at (10,0,0), setting (12,0,5)
	/// stores (2,0,5).
	/// </summary>
	public Vector3 Position {
		get {
			if (container == null) {
				return position;
			}
			return container.gameObject.transform.position + position;
		}
		set {
			if (container == null) {
				position = value;
			}
			else {
				position = value - container.gameObject.transform.position;
			}
		}
	}

	public void Destroy() {
		container = null;
		if (enemyWaveSet) {
			enemyWaveSet.Destroy();
			enemyWaveSet = null;
		}
		if (enemyWave) {
			enemyWave.Destroy();
			enemyWave = null;
		}
		// This resolves to Unity's Object.Destroy on this asset, not to the parameterless method
		// it is called from.
		Destroy(this);
	}

	public void Init() {

	}

	/// <summary>
	/// Picks one wave at random, index 0 to Count-1, and clears the set reference, so later calls
	/// do nothing.
	/// </summary>
	public void AwakeWaveSet() {
		if (enemyWaveSet != null && enemyWaveSet._waves != null && enemyWaveSet._waves.Count > 0) {

			var id = UnityEngine.Random.Range(0, enemyWaveSet._waves.Count);
			enemyWave = enemyWaveSet._waves[id];
			enemyWaveSet = null;
		}

	}

	public PlayerPoint SetValues(Vector3 pos, float rot) {
		Position = pos;
		// rot is a yaw in degrees about the Y axis.
		rotation = Quaternion.Euler(new Vector3(0, rot, 0));

		return this;

	}

	/// <summary>
	/// Pause adds one and Resume subtracts one; both also forward to the current wave.
	/// </summary>
	private int pause = 0;

	public void Pause() {
		pause++;
		if (enemyWave != null) {
			enemyWave.Pause();
		}
	}

	public void Resume() {
		pause--;
		if (enemyWave != null) {
			enemyWave.Resume();
		}
	}

	/// <summary>
	/// The wave and wave set references are shared with the source rather than cloned.
	/// </summary>
	public PlayerPoint Copy() {
		var ret = ScriptableObject.CreateInstance<PlayerPoint>();
		ret.position = position;
		ret.rotation = rotation;
		ret.ease = ease;
		ret.rotationEase = rotationEase;
		ret.rotationEnabled = rotationEnabled;
		ret.shootingEnabled = shootingEnabled;
		ret.moveToNextPoint = moveToNextPoint;
		ret.waitForPreviousWave = waitForPreviousWave;
		ret.removePreviousWave = removePreviousWave;
		ret.reloadingEnabled = reloadingEnabled;
		ret.startingPoint = startingPoint;
		ret.velocityToNext = velocityToNext;
		ret.nativeSpeed = nativeSpeed;
		ret.cutScene = cutScene;
		ret.waveStartSound = waveStartSound;
		ret.container = container;
		ret.enemyWave = enemyWave;
		ret.enemyWaveSet = enemyWaveSet;
		return ret;
	}
}
