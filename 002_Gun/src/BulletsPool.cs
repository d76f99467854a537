/*
 * Pre-instantiates 30 enemy and 30 player bullets under a "BulletsPool" root object when Init
 * runs, and hands out their transforms for reuse. Enemy bullets cycle round-robin with no
 * tracking, so the 31st request reuses the first bullet handed out. Player bullets move from a
 * free list to a locked list on GetPlayerBullet and back on ReleasePlayerBullet, which
 * BulletEmitter calls when a bullet's flight ends.
 */
using UnityEngine;
using UnityHelpers;
using System.Collections.Generic;

internal class Bullet {
	public Transform transform;
	public TrailRenderer trailRenderer;

	public Bullet(Transform transform, TrailRenderer trailRenderer) {
		this.transform = transform;
		this.trailRenderer = trailRenderer;
	}
}

public class BulletsPool : MonoSingleton<BulletsPool> {
	
	[SerializeField]
	public GameObject _EnemyBulletPrefab;
	[SerializeField]
	public GameObject _PlayerBulletPrefab;
	const int ENEMY_BULLETS_POOL_COUNT = 30;
	const int PLAYER_BULLETS_POOL_COUNT = 30;

	Transform _bulletsPoolRoot;
	int _enemyBulletsIndex;
	List<Bullet> _enemyBullets = new List<Bullet>();
	List<Bullet> _playerBullets = new List<Bullet>();
	List<Bullet> _playerBulletsLocked = new List<Bullet>();

	public override void Init() {
		_bulletsPoolRoot = new GameObject().transform;
		_bulletsPoolRoot.name = "BulletsPool";
		for(int i = 0; i < ENEMY_BULLETS_POOL_COUNT; i++) {
			AddBulletTo(_enemyBullets, _EnemyBulletPrefab);
		}
		for(int i = 0; i < PLAYER_BULLETS_POOL_COUNT; i++) {
			AddBulletTo(_playerBullets, _PlayerBulletPrefab);
		}
	}

	Bullet AddBulletTo(List<Bullet> bulletsList, GameObject prefab) {
		GameObject bulletGO = GameObject.Instantiate(prefab);
		bulletGO.transform.parent = _bulletsPoolRoot;
		Bullet bullet = new Bullet(bulletGO.transform, bulletGO.GetComponent<TrailRenderer>());
		bulletsList.Add(bullet);
		return bullet;
	}

	public Transform GetEnemyBullet() {
		// Pre-increments, so the first call returns index 1 and index 0 comes back after index 29.
		if(++_enemyBulletsIndex >= _enemyBullets.Count) {
			_enemyBulletsIndex = 0;
		}
		// Clearing the trail stops a reused bullet from drawing a streak from where it was last
		// seen.
		_enemyBullets[_enemyBulletsIndex].trailRenderer.Clear();
		return _enemyBullets[_enemyBulletsIndex].transform;
	}

	public Transform GetPlayerBullet() {
		if(_playerBullets.Count > 0) {
			// Takes from the front while releases append at the back, so free bullets are reused
			// in release order.
			Bullet bullet = _playerBullets[0];
			bullet.trailRenderer.Clear();
			_playerBullets.RemoveAt(0);
			_playerBulletsLocked.Add(bullet);
			return bullet.transform;
		} else { // WARNING: we shouldnt get here, if count == 0 try lowering Bullet speed
			Bullet bullet = AddBulletTo(_playerBullets, _PlayerBulletPrefab);
			_playerBulletsLocked.Add(bullet);
			return bullet.transform;
		}
	}

	public void ReleasePlayerBullet(Transform bulletTransform) {
		// Linear search by transform; a transform not in the locked list is ignored.
		for(int i = 0; i < _playerBulletsLocked.Count; i++) {
			Bullet bullet = _playerBulletsLocked[i];
			if(bullet.transform == bulletTransform) {
				bullet.trailRenderer.Clear();
				_playerBullets.Add(bullet);
				_playerBulletsLocked.RemoveAt(i);
				return;
			}
		}
	}
}
