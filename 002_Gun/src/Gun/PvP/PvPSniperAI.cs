/*
 * Runs one bot sniper in a PvP match on a loop of timers. Aim gets a target from the manager,
 * checking again every 0.5 s until one is returned, then waits an aiming delay. Lock reports the
 * sighting and waits a locking delay. Shoot rolls for a hit, reports the damage and locks again.
 * Shooted handles incoming hits: the bot can die, crouch for a while and then aim again, or switch
 * to the shooter when its HP is low. mySkill divides every random delay and scales the hit and
 * headshot chances.
 */
namespace Gun.PvP {
	using System.Collections;
	using System.Collections.Generic;
	using UnityEngine;

	public class PvPSniperAI : MonoBehaviour {
		#region Public Fields
		public string myID;
		public string myName;
		public int myNum;
		public bool isActiveBot;
		/// <summary>
		/// At 1, the hit chance is 0.8 and the headshot chance is 0.2; higher values shorten the
		/// waits and raise both chances.
		/// </summary>
		public float mySkill = 1;
		public string[] possiblePlayerTargets;

		#endregion
		#region Private Fields
		private PvPSniperAIManager manager;
		private bool shootedToEnemy;
		private float _currentAimingTime = 6;
		private float _lastTimeBulletReceived;
		private float _lockingTime = 5;
		private bool _isAlive = true;
		/// <summary>
		/// Lets the first StartAI skip the stand-up call; later calls stand the bot up before
		/// aiming.
		/// </summary>
		private bool _isFirstRun = true;
		private string targettedEnemy = string.Empty;
		private Coroutine _waitForAimCoroutine;
		private Coroutine _waitForLockCoroutine;
		private Coroutine _waitForCrouchAndStandUp;
		private bool _isCrouching;
		private bool IsMasterBot {
			get {
				return PhotonNetwork.isMasterClient;
			}
		}
		#endregion

		#region Private Methods
		void OnEnable() {
			manager = PvPSniperAIManager.Instance;
		}

		public void StartAI() {
			Debug.LogFormat("======>Starting AI {0}", myID);
			if (!_isFirstRun) {
				manager.AIStandUp(myID);
			}
			_isFirstRun = false;
			Aim();
		}

		void Aim() {
			Debug.Log("[AI] Aim entered " + Time.time);
			// The integer Range excludes its maximum, so this is 4 or 5 divided by skill, e.g. 2
			// or 2.5 seconds at skill 2.
			_currentAimingTime = Random.Range(4, 6) / mySkill;
			// A target the manager still reports as available is kept, and the aiming wait is
			// skipped.
			if (targettedEnemy == string.Empty || !manager.TargetIsAvailable(targettedEnemy)) {
				// find new target and aim for x seconds;
				_waitForAimCoroutine = StartCoroutine(WaitForAimingFinished());
			} else {
				Lock();
			}            
		}

		IEnumerator WaitForAimingFinished() {
			Debug.Log("[AI]: Wait for aim finished entered");
			targettedEnemy = manager.GetPossibleTarget(myID);
			while (targettedEnemy == string.Empty) {
				targettedEnemy = manager.GetPossibleTarget(myID);
				yield return new WaitForSeconds(0.5f) ;
			}
			Debug.Log("[AI]: Target found: " + targettedEnemy);
			yield return new WaitForSeconds(_currentAimingTime);
			Lock();
		}

		void Lock() {
			// Non-master clients stop here, so only the master client runs the lock and shoot
			// loop.
			if (!_isAlive || !IsMasterBot) {
				return;
			}
			manager.AISeePlayer(myID, targettedEnemy);
			// With equal integer bounds Range returns 5, so at skill 1 this is 5 s; after a first
			// shot it becomes 5 * 0.7 = 3.5 s.
			_lockingTime = Random.Range(5, 5) / mySkill;
			if (shootedToEnemy) {
				_lockingTime *= 0.7f / mySkill;
			}
			_waitForLockCoroutine = StartCoroutine(WaitForPlayerToLock());
		}

		IEnumerator WaitForPlayerToLock() {
			yield return new WaitForSeconds(_lockingTime);
			Shoot();
		}

		void Shoot() {
			// A crouching bot does not shoot; WaitForStandUpAndThen restarts the loop through Aim.
			if (!_isAlive || _isCrouching) {
				return;
			}

			if (!manager.TargetIsAvailable(targettedEnemy)) {
				Debug.LogFormat("[AI {0}]: Target {1} is not available. Changing...", myID, targettedEnemy);
				manager.AIDontSeePlayer(myID);
				Aim();
				return;
			}
			shootedToEnemy = true;
			// The hit chance is 0.8 * skill, so it reaches 1 at skill 1.25.
			bool isDead = Random.Range(0.0f, 1.0f) < 0.8f * mySkill;

			if (!isDead) {
				Lock();
				return;
			}
			bool isHeadshit = Random.Range(0.0f, 1.0f) < 0.2f * mySkill;
			float damageMultiplier = 1.0f;
			if (isHeadshit) {
				damageMultiplier = 2.5f;
			}
			// Damage is 2, or 5 on a headshot.
			manager.AIShootedToEnemy(myID, myName, targettedEnemy, 2.0f * damageMultiplier, isHeadshit);
			Lock();
		}

		public void Shooted(string shooter, float currentHP, float damage) {
			if (currentHP <= 0) {
				Die();
				return;
			}
			if (ShouldHide(damage)) {
				// True when damage is above 4, which doubles the hide time.
				bool crouchName = (damage / 10.0f) > 0.4f;
				Crouch(crouchName);
				// The timestamp is set after ShouldHide reads it, so any further hit within 2
				// seconds makes the bot hide.
				_lastTimeBulletReceived = Time.realtimeSinceStartup;
				return;
			} else {
				_lastTimeBulletReceived = Time.realtimeSinceStartup;
			}

			// Below 5 HP the bot turns on its shooter, unless it has no target, already targets
			// the shooter, or its target has 2 HP or less.
			if (currentHP / 10.0f < 0.5f) {
				if (targettedEnemy == string.Empty ||
				    shooter == targettedEnemy ||
				    manager.GetPlayerHP(targettedEnemy) <= 2) {
					return;
				}
				targettedEnemy = shooter;
				manager.AIDontSeePlayer(myID);
				manager.AISeePlayer(myID, targettedEnemy);
				_lockingTime = 2;
				// This calls the class's own StopAllCoroutines, which stops only the aim and lock
				// coroutines.
				StopAllCoroutines();
				_waitForLockCoroutine = StartCoroutine(WaitForPlayerToLock());
			}
		}

		bool ShouldHide(float damage) {
			// realtimeSinceStartup is unaffected by timeScale.
			bool isBustedByBullet = Time.realtimeSinceStartup - _lastTimeBulletReceived < 2.0f;
			bool shotPowerfull = damage / 10.0f > 0.4f;
			return isBustedByBullet ? true : shotPowerfull;
		}

		void Crouch(bool shotWasPowerfull) {
			_isCrouching = true;
			// Stopping the aim and lock waits keeps the bot from shooting while it hides.
			StopAllCoroutines();
			manager.AIDontSeePlayer(myID);
			_waitForCrouchAndStandUp = StartCoroutine(WaitForStandUpAndThen(shotWasPowerfull));
		}

		IEnumerator WaitForStandUpAndThen(bool shotWasPowerfull) {
			manager.AICrouch(myID);
			// Gives 1 to 4 seconds, or 2 to 8 seconds after a powerful shot.
			float hideTime = Random.Range(1, 5) * (System.Convert.ToInt32(shotWasPowerfull) + 1);
			yield return new WaitForSeconds(hideTime);
			_isCrouching = false;
			if (_isAlive) {
				manager.AIStandUp(myID);
				Aim();
			}
		}

		public void Respawn() {
			_isAlive = true;
			Aim();
			manager.AIStandUp(myID);
		}

		public void Die() {
			Disable();
			manager.AIDontSeePlayer(myID);
		}

		public void PlayerSeeMe(string senderID) {
		}

		/// <summary>
		/// The target is cleared, so the next Aim has to find a new one.
		/// </summary>
		internal void Disable() {
			if (_waitForAimCoroutine != null) {
				StopCoroutine(_waitForAimCoroutine);
			}
			if (_waitForLockCoroutine != null) {
				StopCoroutine(_waitForLockCoroutine);
			}
			if (_waitForCrouchAndStandUp != null) {
				StopCoroutine(_waitForCrouchAndStandUp);
			}

			targettedEnemy = string.Empty;
			_isAlive = false;
		}

		void StopAllCoroutines() {
			if (_waitForAimCoroutine != null) {
				StopCoroutine(_waitForAimCoroutine);
			}
			if (_waitForLockCoroutine != null) {
				StopCoroutine(_waitForLockCoroutine);
			}
		}
		#endregion

		#region RPC EVENTS
		/// <summary>
		/// Names of RPC methods, kept as string constants.
		/// </summary>
		public struct RPCEventsMethods {
			#region RPC CALLS
			public const string SET_PLAYER_READY = "SetPlayerReady";
			public const string PLAYER_DEALT_DAMAGE = "PlayerDealtDamage";
			public const string PLAYER_HEALED_HIMSELF = "PlayerHealedHimself";
			public const string PLAYER_KILLED_ENEMY = "PlayerKilledEnemy";
			public const string PLAYER_SEE_ENEMY = "PlayerSeeEnemy";
			public const string PLAYER_DONT_SEE_ENEMY = "PlayerDontSeeEnemy";
			public const string CHANGE_SCORE = "ChangeScore";
			public const string CHANGE_ALIVE_STATE = "ChangeAliveState";
			public const string CHANGE_IMMORTALITY = "ChangeImmortality";
			#endregion
		}
		#endregion
	}
}
