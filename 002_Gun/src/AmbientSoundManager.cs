/*
 * Drives the game's background audio: ambient loops, occasional ambient one-shots, music that
 * drops out for kill animations, enemy shouts, dog barks, and the menu and mission-end
 * transitions. Start picks clips from the inspector lists, starts the sources and registers event
 * handlers, and OnDestroy removes those handlers again. While the menu is closed, Update counts
 * down two timers: one schedules ambient additions, and the other is a cooldown shared by shouts
 * and barks. Outside callers switch modes through MenuEntered, MenuLeft, MissionCompleted and
 * MissionFailed, which mostly cross-fade sources with TweenVolume. The menu flag pauses both
 * timers, and missionEnded stops an epic kill from restarting game music.
 */
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.SceneManagement;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Random = UnityEngine.Random;

public class AmbientSoundManager : MonoBehaviour
{
	/// <summary>
	/// Seconds that must pass after a shout or a bark before either can play again; both set
	/// terroristShoutTimer to this value.
	/// </summary>
	private const float terroristShoutCooldown = 2.0f;
	private const float terroristShoutChance = .5f;
	/// <summary>
	/// This is tested as Random.value &lt; chance, so a value of 1 lets a bark through on
	/// practically every eligible spawn.
	/// </summary>
	private const float dogBarkChance = 1.0f;
	private const float terroristShoutVolume = 0.8f;
	private const float killAnimTweenTime = 0.2f;
	private const float epicKillAnimTweenTime = 0.2f;
	private const float epicKillAnimFadeOutTime = 0.5f;
	private const float gameMusicVolume = 1f;

	public List<AudioClip> gameAmbient = new List<AudioClip>();
	public List<AudioClip> gameAmbientAdditions = new List<AudioClip>();
	public List<AudioClip> metroAmbient = new List<AudioClip>();
	public List<AudioClip> metroAmbientAdditions = new List<AudioClip>();
	public List<AudioClip> menuMusic = new List<AudioClip>();
	public List<AudioClip> missionComplete = new List<AudioClip>();
	public List<AudioClip> missionFailed = new List<AudioClip>();
	public List<AudioClip> terroristShout = new List<AudioClip>();
	public List<AudioClip> dogBark = new List<AudioClip>();
	/// <summary>
	/// Extra seconds, picked between x and y, that are added after each ambient addition's own
	/// length before the next one plays.
	/// </summary>
	public Vector2 additionalAmbientRange = new Vector2(10f, 20f);

	[HideInInspector]
	public AudioSource menuMusicSource;
	[HideInInspector]
	public AudioSource gameMusicSource;
	[HideInInspector]
	public AudioSource standardKillAnimMusicSource;
	[HideInInspector]
	public AudioSource epicKillAnimMusicSource;
	[HideInInspector]
	public AudioSource gameAmbientSource;
	[HideInInspector]
	public AudioSource additionsSource;
	public string missionMusicName;
	public string sniperMusicName;

	private AudioMixer pvpAudioMixer;
	/// <summary>
	/// Starts at 0 and goes negative on the first Update, so shouts can play as soon as they are
	/// allowed.
	/// </summary>
	private float terroristShoutTimer;
	private bool menu;
	private int terroristShoutIndex;
	private bool allowShouts;
	/// <summary>
	/// Starts at 10, so the first ambient addition comes after about ten seconds of non-menu time.
	/// </summary>
	private float additionalAmbientTimer = 10f;
	private bool standardKillAnimStarted;
	private bool epicKillAnimStarted;
	private bool missionEnded;

	/// <summary>
	/// Any scene load turns shouts and barks off until the next ChallengeStarted event turns them
	/// back on.
	/// </summary>
	private void LevelLoadedCallback(Scene scene, LoadSceneMode mode)
	{
		allowShouts = false;
	}

	void Awake()
	{
		SceneManager.sceneLoaded += LevelLoadedCallback;
	}

	void Start()
	{
		var clipName = missionMusicName;
		// Pvp sniper missions only move the pvp mixer to its Aggro snapshot and load no game
		// music. Every other mission type loads the mission track, or the sniper track, into
		// gameMusicSource and plays it once it has loaded.
		if(UnityHelpers.MonoSingleton<ChallengeBalance>.instance.currentMission.missionType == ChallengeMission.Type.pvp_sniper)
		{
			pvpAudioMixer = UnityHelpers.MonoSingleton<PersistentAssets>.instance.pvpAudioMixer;
			if(pvpAudioMixer)
			{
				pvpAudioMixer.FindSnapshot("Aggro").TransitionTo(0.5f);
			}
		}
		else
		{
			if(UnityHelpers.MonoSingleton<ChallengeBalance>.instance.currentMission.missionType == ChallengeMission.Type.sniper)
			{
				clipName = sniperMusicName;
			}
			AudioLoader.ActiveInstance.LoadAndSetSound(gameMusicSource, clipName, AudioLoader.ActiveInstance.PlayOnLoaded);
		}
		// Sorting by fresh Guids shuffles the shout list once, so OnEnemySpawned can walk through
		// it in order without a fixed pattern.
		terroristShout = terroristShout.OrderBy(a => Guid.NewGuid()).ToList();
		// Menu music starts playing at zero volume, so MenuEntered only has to fade it in. An
		// empty menuMusic list makes this index throw.
		menuMusicSource.clip = menuMusic[Random.Range(0, menuMusic.Count)];
		menuMusicSource.volume = 0;
		menuMusicSource.Play();

		menu = false;

		// Only city and metro worlds assign a new ambient clip; other worlds keep whatever clip
		// the source already has.
		if (UnityHelpers.MonoSingleton<ChallengeBalance>.instance.currentSet.world == ChallengeMissionSet.World.city)
		{
			gameAmbientSource.clip = gameAmbient[Random.Range(0, gameAmbient.Count)];
		}
		else if (UnityHelpers.MonoSingleton<ChallengeBalance>.instance.currentSet.world == ChallengeMissionSet.World.metro)
		{
			gameAmbientSource.clip = metroAmbient[Random.Range(0, metroAmbient.Count)];
		}
		gameAmbientSource.enabled = true;
		gameAmbientSource.loop = true;
		gameAmbientSource.Play();

		// Fades the ambient loop up to full over half a second and keeps menu music at zero.
		TweenVolume.Begin(gameAmbientSource.gameObject, .5f, 1f);
		TweenVolume.Begin(menuMusicSource.gameObject, 1f, 0);
		
		// OnDestroy removes each of these handlers using the same name and method.
		EvtBase<EvtDelegate>.Register("ChallengeStarted", OnMissionStarted);
		EvtBase<EvtDelegate>.Register("EnemySpawned", OnEnemySpawned);
		EvtBase<EvtDelegate>.Register("DogSpawned", OnDogSpawned);
		EvtBase<EvtDelegate>.Register("OnHitStart", OnStandardKillAnimStarted);
		EvtBase<EvtDelegate>.Register("OnHitTargetBoard", OnTargetBoardHitAnimStarted);
		EvtBase<EvtDelegate>.Register("CameraAnimations.OnLastEnemyKillCam", OnEpicKillAnimStarted);
		EvtBase<EvtDelegate>.Register("uberEpicBulletReachedTarget", OnEpicKillAnimEnded); 
	}

	public void OnDestroy()
	{
		gameAmbient.Clear();
		gameAmbientAdditions.Clear();
		metroAmbient.Clear();
		metroAmbientAdditions.Clear();
		menuMusic.Clear();
		missionComplete.Clear();
		missionFailed.Clear();
		terroristShout.Clear();
		dogBark.Clear();

		EvtBase<EvtDelegate>.Unregister("ChallengeStarted", OnMissionStarted);
		EvtBase<EvtDelegate>.Unregister("EnemySpawned", OnEnemySpawned);
		EvtBase<EvtDelegate>.Unregister("DogSpawned", OnDogSpawned);
		EvtBase<EvtDelegate>.Unregister("OnHitStart", OnStandardKillAnimStarted);
		EvtBase<EvtDelegate>.Unregister("OnHitTargetBoard", OnTargetBoardHitAnimStarted);
		EvtBase<EvtDelegate>.Unregister("CameraAnimations.OnLastEnemyKillCam", OnEpicKillAnimStarted);
		EvtBase<EvtDelegate>.Unregister("uberEpicBulletReachedTarget", OnEpicKillAnimEnded); 

		// Stops any pending WaitForSoundToFinish routines, so their callbacks can't touch the
		// sources after destruction.
		StopAllCoroutines();
		SceneManager.sceneLoaded -= LevelLoadedCallback;
	}

	/// <summary>
	/// Fades game music to silence, plays the kill stinger at full volume, then restarts game music
	/// at full volume once the stinger's clip length has passed.
	/// </summary>
	void OnStandardKillAnimStarted()
	{
		TweenVolume.Begin(gameMusicSource.gameObject, killAnimTweenTime, 0f);
		standardKillAnimMusicSource.enabled = true;
		standardKillAnimMusicSource.volume = gameMusicVolume;
		standardKillAnimMusicSource.Play();
		StartCoroutine(WaitForSoundToFinish(standardKillAnimMusicSource, delegate
			{
				gameMusicSource.enabled = true;
				gameMusicSource.Play();
				gameMusicSource.volume =gameMusicVolume;
		}));
	}
	
	/// <summary>
	/// Uses the same fade and stinger as a standard kill, but no coroutine restores game music
	/// afterwards.
	/// </summary>
	void OnTargetBoardHitAnimStarted()
	{
		// Hack for target board hit anims not starting OnHitStart
		TweenVolume.Begin(gameMusicSource.gameObject, killAnimTweenTime, 0f);
		standardKillAnimMusicSource.enabled = true;
		standardKillAnimMusicSource.volume = gameMusicVolume;
		standardKillAnimMusicSource.Play();
	}

	void OnEpicKillAnimStarted()
	{
		epicKillAnimStarted = true;
		TweenVolume.Begin(gameMusicSource.gameObject, epicKillAnimTweenTime, 0f);
		epicKillAnimMusicSource.enabled = true;
		epicKillAnimMusicSource.volume = gameMusicVolume;
		epicKillAnimMusicSource.Play();

		// missionEnded is checked when the stinger finishes, not when it starts, so a mission that
		// ends during the epic kill stays quiet.
		StartCoroutine(WaitForSoundToFinish(epicKillAnimMusicSource, delegate
			{
				if(!missionEnded)
				{
					gameMusicSource.enabled = true;
					gameMusicSource.Play();
					gameMusicSource.volume = gameMusicVolume;
				}
			}));
    }

    void OnEpicKillAnimEnded()
    {
		epicKillAnimStarted = false;
	}

	/// <summary>
	/// Waits for the clip's length through WaitForSecondsUnscaled, then runs the callback if one
	/// was given. It reads sound.clip, so the source must have a clip assigned.
	/// </summary>
	IEnumerator WaitForSoundToFinish(AudioSource sound, Action onFinished)
	{
		yield return new WaitForSecondsUnscaled(sound.clip.length);
		if (onFinished != null)
		{
			onFinished();
		}
	}

	void Update()
	{
		// Both timers stay frozen while the menu is open.
		if (!menu)
		{
			additionalAmbientTimer -= Time.deltaTime;
			terroristShoutTimer -= Time.deltaTime;

			if (additionalAmbientTimer < 0f)
			{
				AudioClip clip = null;
				
				// Falls back to the metro additions whenever ChallengeBalance is missing, has no
				// current set, or the world isn't city.
				if (UnityHelpers.MonoSingleton<ChallengeBalance>.exists && 
					UnityHelpers.MonoSingleton<ChallengeBalance>.instance.currentSet != null && 
					UnityHelpers.MonoSingleton<ChallengeBalance>.instance.currentSet.world == ChallengeMissionSet.World.city)
				{
					clip = gameAmbientAdditions[Random.Range(0, gameAmbientAdditions.Count)];
				}
				else
				{
					clip = metroAmbientAdditions[Random.Range(0, metroAmbientAdditions.Count)];
				}

				if (additionsSource)
				{
					additionsSource.PlayOneShot(clip);
				}

				// Schedules the next addition for after this clip plus a random gap; for example,
				// a 3-second clip with the default range (10, 20) gives 13 to 23 seconds. This
				// runs even when additionsSource is missing.
				additionalAmbientTimer = clip.length + Random.Range(additionalAmbientRange.x, additionalAmbientRange.y);
			}
		}
	}

	void OnMissionStarted()
	{
		// Shooting range missions keep shouts off; all other mission types allow them.
		if (UnityHelpers.MonoSingleton<ChallengeBalance>.instance.currentMission.missionType == ChallengeMission.Type.shootingRange)
		{
			 allowShouts = false;
		}
		else
		{
			allowShouts = true;
		}

		if(pvpAudioMixer)
		{
			pvpAudioMixer.FindSnapshot("Aggro").TransitionTo(0.5f);
		}

		gameMusicSource.Play();
		TweenVolume.Begin(gameMusicSource.gameObject, 0.3f, 1f);
	}

	void OnEnemySpawned()
	{
		// Play terrorist Shout?
		if (allowShouts && terroristShoutTimer < 0 && Random.value < terroristShoutChance)
		{
			if (terroristShoutIndex < terroristShout.Count)
			{
				additionsSource.PlayOneShot(terroristShout[terroristShoutIndex], terroristShoutVolume);
				terroristShoutIndex++;
			}
			else
			{
				// Once every shuffled shout has played, this call only wraps the index back to
				// zero and plays nothing, but it still starts the cooldown.
				terroristShoutIndex = 0;
			}
			terroristShoutTimer = terroristShoutCooldown;
		}
	}

	void OnDogSpawned()
	{
		// Play dog bark?
		if (allowShouts && terroristShoutTimer < 0 && Random.value < dogBarkChance)
		{
			var clip = dogBark[Random.Range(0, dogBark.Count)];
			additionsSource.PlayOneShot(clip);
			terroristShoutTimer = terroristShoutCooldown;
		}
	}

	public void MenuEntered()
	{
		// Pauses the Update timers until MenuLeft is called.
		menu = true;

		if(pvpAudioMixer)
		{
			pvpAudioMixer.FindSnapshot("Calm").TransitionTo(0.5f);
		}

		// Fade OUT gameAmbient, fade IN menuMusic
		TweenVolume.Begin(menuMusicSource.gameObject, 0.5f, 1f);
		// Fades out every game-side source, including both kill stingers, over one second while
		// menu music rises over half a second.
		TweenVolume.Begin(gameMusicSource.gameObject, 1f, 0);
		TweenVolume.Begin(standardKillAnimMusicSource.gameObject, 1f, 0);
		TweenVolume.Begin(epicKillAnimMusicSource.gameObject, 1f, 0);
		TweenVolume.Begin(gameAmbientSource.gameObject, 1f, 0);
	}
	
	public void MenuLeft()
	{
		menu = false;

		if(pvpAudioMixer)
		{
			pvpAudioMixer.FindSnapshot("Aggro").TransitionTo(0.5f);
		}

		// Unlike Start, any world other than city, including the case with no ChallengeBalance,
		// picks a metro ambient clip.
		if (UnityHelpers.MonoSingleton<ChallengeBalance>.exists && UnityHelpers.MonoSingleton<ChallengeBalance>.instance.currentSet.world == ChallengeMissionSet.World.city)
		{
			gameAmbientSource.clip = gameAmbient[Random.Range(0, gameAmbient.Count)];
		}	
		else 
		{
			gameAmbientSource.clip = metroAmbient[Random.Range(0, metroAmbient.Count)];
		}
		
		gameAmbientSource.enabled = true;
		gameAmbientSource.loop = true;
		gameAmbientSource.Play();
		
		// Fade IN gameAmbient, fade OUT menuMusic
		TweenVolume.Begin(gameAmbientSource.gameObject, .5f, 1f);
		// Brings game music back to full volume; only the volume is tweened, and the source is not
		// restarted here.
		TweenVolume.Begin(gameMusicSource.gameObject, 1f, 1f);
		TweenVolume.Begin(menuMusicSource.gameObject, 1f, 0);
	}

	/// <summary>
	/// Leaves the two kill stinger sources untouched.
	/// </summary>
	void FadeOutAllAmbient()
	{
		TweenVolume.Begin(menuMusicSource.gameObject, 1f, 0);
		TweenVolume.Begin(gameMusicSource.gameObject, 1f, 0);
		TweenVolume.Begin(gameAmbientSource.gameObject, 1f, 0);
	}

	public void MissionCompleted()
	{
		// Set before fading, so an epic kill stinger that finishes later won't restart game music.
		missionEnded = true;
		FadeOutAllAmbient();
		// Mission Complete sound
		NGUITools.PlaySound(missionComplete[Random.Range(0, missionComplete.Count)]);
	}

	public void MissionFailed()
	{
		missionEnded = true;
		FadeOutAllAmbient();
		// Mission Failed sound
		NGUITools.PlaySound(missionFailed[Random.Range(0, missionFailed.Count)]);
	}
}
