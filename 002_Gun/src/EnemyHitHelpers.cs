/*
 * Static hit and kill handling for player shots at enemies, plus grenade hits. Shot entry points
 * scale damage by body part through ComputeDamage and funnel into HitEnemySharedLogic. That method
 * plays hit effects, records score and applies damage through MakeDamage; on a kill it runs
 * type-specific bookkeeping, sounds and blood decals. A headshot on a helmeted enemy knocks the
 * helmet off instead of dealing damage. The static camera, weapon, decal and prefab references are
 * assigned elsewhere and cleared when this component is destroyed.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityHelpers;

public class EnemyHitHelpers : MonoBehaviour
{
	public static Camera playerCamera;
	public static PlayerWeapon playerWeapon;
	public static BloodDecals bloodDecals;
	public static GameObject coinPrefab;
    public static readonly int coinsForBoss = 10;
	
	public static ScoreManager ScoreManager { get { return ScoreManager.Instance != null ? ScoreManager.Instance : null; } }

	/// <summary>
	/// The controller is looked up on the enemy itself first, then in its children; it plays the
	/// enemy's configured hit state.
	/// </summary>
	public static void PlayHitAnim(Enemy enemy)
	{
		var animationStateController = enemy.GetComponent<AnimationStateController>();
		if(animationStateController == null)
		{
			animationStateController = enemy.GetComponentInChildren<AnimationStateController>();
		}
		
		animationStateController.Play(enemy.hit);
	}

    /// <summary>
    /// Body hits pass through unchanged. Example: 50 damage to the head with a headshot multiplier
    /// of 2 returns 100. Without a weapon the result is 0.
    /// </summary>
    public static float ComputeDamage(float damage, Enemy.BodyPart bodyPart)
    {
		if(playerWeapon == null)
		{
			DDebug.LogError("playerWeapon is null. ComputeDamage");
			return 0f;
		}
        if (bodyPart == Enemy.BodyPart.head)
			damage *= playerWeapon.HeadshotDamageMultiplier;
        else if (bodyPart == Enemy.BodyPart.limb)
			damage *= playerWeapon.LimbDamageMultiplier;
        return damage;
    }

    public static void HitEnemyLogic(Enemy enemy, float damage, Vector3 hitPosition, bool barrel = false, float coinMultiplier = 1f)
    {
        HitEnemySharedLogic(enemy, ComputeDamage(damage, Enemy.BodyPart.body), hitPosition, false, barrel, coinMultiplier);
    }

    public static void LimbHitEnemyLogic(Enemy enemy, float damage, Vector3 hitPosition, bool barrel, float coinMultiplier = 1f)
    {
        HitEnemySharedLogic(enemy, ComputeDamage(damage, Enemy.BodyPart.limb), hitPosition, false, barrel, coinMultiplier);
    }
    
	public static void HeadshotHitEnemyLogic(Enemy enemy, float damage, Vector3 hitPosition)
	{
		var helmet = enemy.helmetGO;
		// Only an active helmet whose flag is still set absorbs the shot; otherwise the shot
		// counts as a normal headshot.
		if(helmet == null || !helmet.activeSelf || !enemy.helmet)
		{
            HitEnemySharedLogic(enemy, ComputeDamage(damage, Enemy.BodyPart.head), hitPosition, true, false);
		}
		else
		{
			if(playerWeapon == null)
			{
				DDebug.LogError("playerWeapon is null. HeadshotHitEnemyLogic");
				return;
			}

			ScoreManager.HelmetshotHit();
			// Clearing the flag means the next headshot on this enemy deals damage.
			enemy.helmet = false;

			var previousParent = helmet.transform.parent;
			var previousTag = helmet.tag;
			// Reparenting to the root lets the helmet fly free of the enemy. Its parent and tag
			// are saved so they can be restored.
			helmet.transform.parent = helmet.transform.root;
			helmet.tag = "ShootedHelmet";
			var rigid = helmet.SafeComponent<Rigidbody>();
			rigid.mass = 0.1f;

			helmet.transform.position += Vector3.up * 0.25f;
			// The launch velocity is random: each horizontal axis falls between -5.5 and 5.5, and
			// the vertical axis between 0 and 5.5.
			rigid.velocity = new Vector3(UnityEngine.Random.Range(-1.1f, 1.1f), UnityEngine.Random.Range(0.0f, 1.1f), UnityEngine.Random.Range(-1.1f, 1.1f)) * 5f;
			// After one second the helmet is hidden, returned to its original parent and tag, and
			// its Rigidbody destroyed.
			Delayed.Call(1f, () => 
			{
				helmet.SetActive(false);
				helmet.transform.parent = previousParent;
				helmet.tag = previousTag;
				Destroy(rigid);
			});

			playerWeapon.PlayMetalHitSound();
			PlayHitAnim(enemy);
		}
	}

    private static void HitEnemySharedLogic(Enemy enemy, float damage, Vector3 hitPosition, bool headshot, bool barrel, float coinMultiplier = 1f)
    {
		// In the PvP sniper mode shots deal no damage. The hit is reported by event instead, and
		// this happens before the weapon check.
		if (MonoSingleton<ChallengeBalance>.instance.currentMission.missionType == ChallengeMission.Type.pvp_sniper)
		{
			damage = 0;
			Evt<Enemy, bool>.Dispatch("PVP_PLAYER_SHOOTED_ENEMY", enemy, headshot);
		}

		if(playerWeapon == null)
		{
			DDebug.LogError("playerWeapon is null. HitEnemySharedLogic");
			return;
		}
        if(headshot)
            enemy.GetComponent<SimpleHitController>().GetCriticalHit(hitPosition);
        else
            enemy.GetComponent<SimpleHitController>().GetHit(hitPosition);
        
        
		if(enemy.type == Enemy.Type.hostage)
        {
			ScoreManager.HostageHit(enemy);
        }
        else if(enemy.type == Enemy.Type.normal)
        {
			if(headshot)
			{
				ScoreManager.HeadshotHit();
			}
			else
			{
				ScoreManager.EnemyNormalHit();
			}
        }
		
		// MakeDamage returns true only on the hit that takes hp from above zero to zero or below.
		bool killedEnemy = MakeDamage(enemy, damage, headshot, barrel, coinMultiplier);
		
		if(killedEnemy)
		{
			// This releases the melee queue slots the enemy held so other enemies can take them.
			if(enemy.isOccupyingMeleeQueue)
			{
				foreach(var index in enemy.occupyingQueueIndices)
				{
					EnemyCommandQueueUp.IsQueueFree[index] = true;
				}
			}
			if(enemy.type == Enemy.Type.hostage)
			{
				ScoreManager.HostageKill(enemy);
				MonoSingleton<PlayerManager>.instance.HostageKilled(false);
				Evt<string>.Dispatch("GameAnalytics.MissionProgress", "hostageKilled");
			}
			else if(enemy.type == Enemy.Type.ally)
			{
				MonoSingleton<PlayerManager>.instance.HostageKilled(true);
				Evt<string>.Dispatch("GameAnalytics.MissionProgress", "allyKilled");
				Evt.Dispatch("allyKilled");
			}
			else
			{
				Evt<WeaponItem, bool>.Dispatch("EnemyKilled", playerWeapon.CurrentWeapon, headshot);
				if(headshot)
				{
					ScoreManager.EnemyHeadshotKill(enemy);
				}
				else
				{
					Evt.Dispatch("EnemyKillWithoutHeadshot");
					ScoreManager.EnemyNormalKill(enemy);
				}
				
				if(enemy.transform.GetComponentInChildren<SniperScopeFlashingController>() != null)
				{
					enemy.GetComponentInChildren<SniperScopeFlashingController>().StopFlashing();
				}
			}
			enemy.shadowInstance.GetComponent<EnemyShadowDisabler>().Disable();
			if(enemy.boss)
			{
				ScoreManager.BossKill(enemy);
			}
			
			enemy.DeathSound();
			if(enemy.type == Enemy.Type.normal)
			{
				if(headshot)
				{
					playerWeapon.PlayerHeadshotTauntSound();
				}
				else
				{
					playerWeapon.PlayerKillTauntSound();
				}
			}
			// Decals appear only at the PrettyHigh setting. The ray starts 0.8 units beyond the
			// hit point along the camera's view. A hit within 10 units that is not tagged
			// Exploding Object gets a decal.
			if(QualityController.GetQuality() == Quality.PrettyHigh)
			{
				var ray = new Ray(hitPosition + playerCamera.transform.forward * 0.8f, playerCamera.transform.forward);
				RaycastHit hit;
				if(Physics.Raycast(ray, out hit))
				{
					var point = hit.point;
					if(hit.distance < 10 && hit.collider.tag != "Exploding Object")
					{
						bloodDecals.CreateBloodDecal(point, ray, hit);
					}
				}
			}
		}
		else
		{
			enemy.BeingHitSound();
			// The PvP mode skips the hit reaction animation.
			if(MonoSingleton<ChallengeBalance>.instance.currentMission.missionType != ChallengeMission.Type.pvp_sniper)
			{
				PlayHitAnim(enemy);
			}
		}
	}
	
	
	private static bool MakeDamage(Enemy enemy, float damageGiven, bool headshot, bool barrel, float coinMultiplier = 1f)
    {
		// Already-dead enemies take no more damage and cannot be killed twice.
		if(enemy.currentHp <= 0)
			return false;
        
		enemy.currentHp -= damageGiven;

		// Example: currentHp 30 and 45 damage give -15, a kill. An immortal enemy is held at 1
		// instead.
		if(enemy.immortal)
		{
			enemy.currentHp = Mathf.Max(enemy.currentHp, 1);
		}
		
		// futureHp is only lowered here, never raised.
		if(enemy.futureHp > enemy.currentHp)
		{
			enemy.futureHp = enemy.currentHp;
		}

		if(enemy.boss && enemy.persistentBossHp)
		{
			Enemy.currentBossHp = enemy.currentHp;
		}

		// This event is dispatched on every hit that gets this far, lethal or not, including
		// zero-damage ones.
		Evt<WeaponItem, Enemy, bool, bool>.Dispatch("EnemyGotHit", playerWeapon.CurrentWeapon, enemy, headshot, barrel);
		if(enemy.currentHp <= 0)
		{
			// The running command is aborted and replaced with a new die command instance, marked
			// as a clone and started at once.
			enemy.currentCommand = null;
			ActionManager.AbortTarget(enemy.gameObject);
			enemy.currentCommand = ScriptableObject.CreateInstance<EnemyCommandDie>() as EnemyCommandDie;
			enemy.currentCommand.isClone = true;
			enemy.currentCommand.StartCommand(enemy);

			enemy.alive = false;
			if(enemy.removeBodyAfterDeath)
			{
				// Survival and weapon trial missions hide bodies after a random time from the
				// enemy's wave settings; other missions wait 1 second. The callback checks for
				// null because the enemy may be gone by then.
				var timeToHideBody = MonoSingleton<ChallengeBalance>.instance.currentMission.IsSurvivalOrWeaponTrial ? 
					UnityEngine.Random.Range(enemy.wave().minDieTime, enemy.wave().maxDieTIme) : 1f;
				new Sequence(new DelayTime(timeToHideBody),
				             new Call(()=> 
				{
					if(enemy != null)
					{
						enemy.Remove();
					}
				})).Start(enemy.gameObject);
				
				if(enemy.forceStopCurrentWave)
				{
					enemy.ForceStopCurrentWave();
				}
			}
            Evt<WeaponItem, Enemy, bool, bool>.Dispatch("TaskKillEvent", playerWeapon.CurrentWeapon, enemy, headshot, barrel);

			return true;
		}
		
		return false;
	}
	    
    public static void GrenadeHit(GameObject collider)
    {
	    Evt.Dispatch("GrenadeHit");
		if(playerWeapon == null)
		{
			DDebug.LogError("playerWeapon is null. GrenadeHit");
			return;
		}

		ScoreManager.FlyingObjectHit();

	    var explosionScript = collider.GetComponent<GrenadeExplosion>();
        // The loop walks up the parents until a GrenadeExplosion is found or the root is passed.
        for (var transform = collider.transform.parent; transform != null && !explosionScript; transform = transform.parent)
        {
		    explosionScript = transform.gameObject.GetComponent<GrenadeExplosion>();
	    }

	    // A grenade that is hit has its tween cancelled and explodes at once; anything else that
	    // is hit is destroyed.
	    if(explosionScript)
	    {
		    explosionScript.Cancel();
		    LeanTween.cancel(collider);
		    explosionScript.StartExplosion();
	    }
	    else
	    {
		    Destroy(collider);
	    }
    }

    void OnDestroy()
    {
	    coinPrefab = null;
	    bloodDecals = null;
	    playerWeapon = null;
	    playerCamera = null;
    }
}
