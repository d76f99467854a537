/*
 * Drives an enemy's melee attack as a timed state machine. StartHitting moves it out of idle, and
 * each Update advances a timer. An attack picks a random variant, hits land at that variant's
 * delays, and the rest of the animation plays out. After hitsBeforeBreak attack cycles, a taunt
 * and a break follow before the next attack. Damage goes to the shooting opponent when the enemy
 * has an EnemyShooting component, otherwise to the player.
 */
using UnityEngine;
using System;
using UnityHelpers;

[Serializable]
public class EnemyAttackVariant
{
	public float animationLength;
	/// <summary>
	/// Each delay is measured from the previous hit, because the timer resets after every hit. One
	/// hit is dealt per entry.
	/// </summary>
	public float[] hitDelays;
	/// <summary>
	/// Clip i plays for hit i; hits without their own clip get a random one.
	/// </summary>
	public AudioClip[] audioClips;
}

[Serializable]
public class EnemyTauntVariant
{
	/// <summary>
	/// This is the chance, from 0 to 1, that a random-chance taunt plays.
	/// </summary>
	public float tauntChance;
	public float animationDuration;
	public AudioClip audioClip;
}

[RequireComponent(typeof(Enemy))]
public class EnemyHitting : MonoBehaviour
{
	private enum State
    {
        idle,
		attack,
		waitForImpact,
		waitForAttackAnimationFinish,
		waitForTauntAnimationFinish
	}

	public EnemyAttackVariant[] attackVariants;
	public EnemyTauntVariant[] tauntVariants;
	public float damage;
	public int hitsBeforeBreak;
	public float breakDuration;
	
	private AudioSource audioSource;
	private AnimationStateController anim;
	
	private Enemy enemy;
	private EnemyShooting enemyShooting;
	/// <summary>
	/// This holds, for each variant, the sum of its hit delays: the time from attack start to its
	/// last hit.
	/// </summary>
	private float[] hitDelaysDuration;
	private int currentAttackVariant;
	private int currentTauntVariant;
	private int currentHitAnimation;
	private int currentHitInVariant;
	private State state;
	private float stateTimer;

	public int CurrentAttackVariant
	{
		get { return currentAttackVariant; }
		set 
		{ 
			currentAttackVariant = value;
			// Out-of-range values choose a random valid variant.
			if (currentAttackVariant < 0 || currentAttackVariant >= attackVariants.Length)
			{
				currentAttackVariant = UnityEngine.Random.Range(0, attackVariants.Length);				
			}
		}
	}

	public float CurrentTauntVariantAnimDuration { get { return tauntVariants[currentTauntVariant].animationDuration; } }
	public bool HasTauntAnimation { get { return tauntVariants != null && tauntVariants.Length > 0; } }
	
	void Start()
	{
		audioSource = gameObject.SafeComponent<AudioSource>();
		enemy = gameObject.GetComponent<Enemy>();
		enemyShooting = GetComponent<EnemyShooting>();
		anim = enemy.GetComponent<AnimationStateController>();
		currentAttackVariant = currentTauntVariant = 0;
		hitDelaysDuration = new float[attackVariants.Length];
		state = State.idle;
		for(int i = 0; i < attackVariants.Length; ++i)
		{
			for (int hda = 0; hda < attackVariants[i].hitDelays.Length; hda++)
			{
				hitDelaysDuration[i] += attackVariants[i].hitDelays[hda];
			}
		}

		if(tauntVariants != null)
		{
			// Taunts start at a random variant and then cycle in order.
			currentTauntVariant = UnityEngine.Random.Range(0, tauntVariants.Length);
		}
	}

	void PlayTauntSound(EnemyTauntVariant tauntVariant)
	{
		if (tauntVariant.audioClip == null)
		{
			return;
		}
		
		audioSource.clip = tauntVariant.audioClip;
		audioSource.Play();
	}
	void PlayHitSound(EnemyAttackVariant hitVariant, int hitIndex)
	{		
		if(hitVariant.audioClips == null || hitVariant.audioClips != null && hitVariant.audioClips.Length < 1)
		{
			return;
		}		
		if(hitVariant.audioClips.Length > hitIndex)
		{
			audioSource.clip = hitVariant.audioClips[hitIndex];
		}
		else
		{
			audioSource.clip = hitVariant.audioClips[UnityEngine.Random.Range(0, hitVariant.audioClips.Length)];
		}

		audioSource.Play();
	}
	
	void Update ()
	{
		// A dead enemy resets the animation variant every frame and never advances the machine.
		if(!enemy.alive)
		{
			anim.stateVariant = 0;
			return;
		}
		
		// Pausing stops the timer, so the attack resumes where it left off.
		if(attackVariants == null || attackVariants.Length == 0 || enemy.IsPaused || state == State.idle)
		{
			return;
		}
		
		stateTimer += Time.deltaTime;
		
		switch(state)
		{
			case State.attack:
				Attack();
				break;
			case State.waitForImpact:
				WaitForImpact();
				break;
			case State.waitForAttackAnimationFinish:
				WaitForAttackAnimationFinish();
				break;
			case State.waitForTauntAnimationFinish:
				WaitForTauntAnimationFinish();
				break;
		}
	}
	
	private void Attack()
	{
		anim.stateAction = "meele";
		// A new random variant is chosen each cycle.
		currentAttackVariant = UnityEngine.Random.Range(0, attackVariants.Length);
		anim.stateVariant = currentAttackVariant;

		state = State.waitForImpact;
	}
	
	void WaitForImpact ()
	{
		if(stateTimer > attackVariants[currentAttackVariant].hitDelays[currentHitInVariant])
		{
			// Damage is split evenly over the variant's hits. Example: 12 damage, modifier 1 and
			// three delays give 4 per hit.
			var damage = this.damage * enemy.DamageModifier / attackVariants[currentAttackVariant].hitDelays.Length;
			PlayHitSound(attackVariants[currentAttackVariant], currentHitInVariant);
			if(enemyShooting != null)
			{
				enemyShooting.Oponent.TakeDamage(damage, transform.position);
			}
			else
			{
				MonoSingleton<PlayerManager>.instance.playerHealth.TakeDamage(damage, transform.position);
			}
			++currentHitInVariant;
			stateTimer = 0f;

			if(currentHitInVariant >= attackVariants[currentAttackVariant].hitDelays.Length)
			{
				currentHitInVariant = 0;
				state = State.waitForAttackAnimationFinish;
			}
		}
	}
	
	void WaitForAttackAnimationFinish ()
	{
		// Example: animationLength 2 with delays 0.5 and 0.3 waits 1.2 s after the last hit, so
		// the cycle ends with the animation.
		if(stateTimer > attackVariants[currentAttackVariant].animationLength - hitDelaysDuration[currentAttackVariant])
		{
			stateTimer = 0f;
			++this.currentHitAnimation;
			
			// With hitsBeforeBreak of 1 or less, every cycle ends in a break.
			if(currentHitAnimation < hitsBeforeBreak)
			{
				state = State.attack;
			}
			else
			{
				currentHitAnimation = 0;
				PlayTauntAnimation();
				state = State.waitForTauntAnimationFinish;
			}
		}
	}
	
	void WaitForTauntAnimationFinish()
	{
		// The break lasts breakDuration whether or not a taunt played.
		if(stateTimer > breakDuration)
		{
			state = State.attack;
			stateTimer = 0f;
		}
	}
	
	public void PlayTauntAnimation( bool randomChance = true )
	{
		// With randomChance, the taunt plays when Random.value falls below tauntChance, so a
		// chance of 0.3 plays about three times in ten. Passing false always plays it.
		if (HasTauntAnimation && !(randomChance && tauntVariants[currentTauntVariant].tauntChance <= UnityEngine.Random.value))
		{			
			anim.stateAction = "taunt";
			anim.stateVariant = currentTauntVariant;
			PlayTauntSound(tauntVariants[currentTauntVariant]);

			++currentTauntVariant;
			if(currentTauntVariant >= tauntVariants.Length)
			{
				currentTauntVariant = 0;
			}
		}
		else
		{
			// When no taunt plays, the action is set to a blank string and the variant to 0.
			anim.stateAction = " ";
			anim.stateVariant = 0;
		}
	}
	
	public void StartHitting()
	{
		state = State.attack;
	}
}
