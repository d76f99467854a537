/*
 * Moves the player through a mission made of level objects, each with a PlayerPath of points and a
 * PathContainer of waves. Start sorts the levels, finds the starting level and point (from a saved
 * checkpoint name or a path flagged as starting), drops earlier levels and builds index-aligned
 * path and wave lists. Each unpaused Update ticks slow motion, then either advances with
 * NextPlayerPoint or runs ProcessCurrentPlayerPoint, which waits for camera arrival, starts waves
 * and waits for them to clear. A point's checkpointName acts as a command: loop markers, skip
 * markers, finish, or a list of events to dispatch. A nested pause counter and the end-of-mission
 * flows (finish, death, hostage, failure) share state such as playerIsDead and
 * missionFinishTrigerred.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using CodeStage.AntiCheat.ObscuredTypes;
using DeltaDNA;
using UnityEngine;
using UnityEngine.SceneManagement;
using Object = UnityEngine.Object;

using UnityHelpers;

/// <summary>
/// Other code reaches the running instance as MonoSingleton&lt;PlayerManager&gt;.instance, as
/// GoButtonClicked does.
/// </summary>
public class PlayerManager : MonoSingleton<PlayerManager>
{
	public AnimationCurve SensitivityCurve;

	/// <summary>
	/// Inspector balance data. The balancing helpers read it only when the current ChallengeBalance
	/// has no balanceGlobal.
	/// </summary>
	public BalanceGlobal balance;
	/// <summary>
	/// PlayerPath of each kept level, index-aligned with _waves and levels. currentPathNumber
	/// indexes all three, and PopPreviusLevel removes from all three together.
	/// </summary>
	public List<PlayerPath> _paths;
	private List<PathContainer> _waves;

	/// <summary>
	/// Name of the scene object whose direct children are the level objects.
	/// </summary>
	public static readonly string _levels = "Levels";

	public GameObject CameraControllerOwner;
	public CameraController cameraController;
	public PlayerHealth playerHealth;
	public PlayerWeapon playerWeapon;

	public UIText moduleLabel;
	public UIText prevModuleLabel;
	public UIText prevPrevModuleLabel;
	public UIText nextModuleLabel;

	public int playerNumber;

	#region Private

	/// <summary>
	/// Null until the first NextPlayerPoint call. Update uses that null state to trigger the first
	/// advance.
	/// </summary>
	private PlayerPoint currentPlayerPoint;
	/// <summary>
	/// -1 means no point has been reached yet. NextPlayerPoint normally increments this index
	/// before reading a point.
	/// </summary>
	private int currentPointNumber = -1;
	public PlayerPath currentPath;
	/// <summary>
	/// Starts at -1 so the first GetNextPath increment selects path 0.
	/// </summary>
	private int currentPathNumber = -1;

	/// <summary>
	/// Index in the full sorted level list where the kept range begins. PopPreviusLevel decrements
	/// it together with currentPathNumber.
	/// </summary>
	private int basePathNumber;

	/// <summary>
	/// When false, the 0.7 s pause after a cleared wave is skipped. The
	/// "toggleMoveToNextPointDelay" event flips it.
	/// </summary>
	private bool moveToNextPointDelayEnabled = true;

	/// <summary>
	/// Set by GetNextPath when the new path has a startingPoint. The next navigation consumes it to
	/// choose an instant camera jump.
	/// </summary>
	private bool starting;

	/// <summary>
	/// Set once the current point's wave is done. From then on nextPlayerPointTimer counts toward
	/// the move.
	/// </summary>
	private bool waitingForNextWave;
	/// <summary>
	/// Set on arrival at a point flagged waitForPreviousWave while the previous wave is still
	/// running. The current wave does not start until that wave clears.
	/// </summary>
	private bool waitingForPreviousWave;

	/// <summary>
	/// Set by PlayerDiePreCommon. It blocks the victory popup, and RestartCurrentLevel resets the
	/// score only when it is set.
	/// </summary>
	private bool playerIsDead;

	private bool hostageKilled;

	/// <summary>
	/// Makes the finish flow in PlayerFinishedChallenge run once. It also stops ShowPause from
	/// opening the menu after the mission has ended.
	/// </summary>
	private bool missionFinishTrigerred;

	private static GameObjectComparer _levelComparer;

	/// <summary>
	/// Created lazily on first use and shared by all instances. Start uses it to sort the level
	/// objects.
	/// </summary>
	public static GameObjectComparer levelComparer
	{
		get
		{
			if (_levelComparer == null)
			{
				_levelComparer = new GameObjectComparer();
			}
			return _levelComparer;
		}
	}

	/// <summary>
	/// Wave of the last point the player left, kept so it can keep fighting while the camera moves
	/// on. EnemiesLeftInCurrentWave and ClosestVisibleEnemy fall back to it when the current point
	/// has no wave.
	/// </summary>
	private EnemyWave previousWave;
	/// <summary>
	/// Waves started by name through "SpawnWaveEvent". While this list is non-empty,
	/// ProcessCurrentPlayerPoint neither checks nor advances the current wave; Update removes each
	/// one once it is done.
	/// </summary>
	private List<EnemyWave> additionalWaves;

	private EnemyWave pausedEnemyWave;

	/// <summary>
	/// Pending 2 s timeout that hides the skip button. KillSkipButtonTimeout aborts it and clears
	/// the handle.
	/// </summary>
	private Sequence _skipButtonHideDelay;

	/// <summary>
	/// Scene name captured in PlayerDieCommon, so analytics callbacks that arrive after a scene
	/// change are ignored.
	/// </summary>
	private string currentSceneName;

	/// <summary>
	/// Scratch list, allocated only on frames where some additional wave has finished.
	/// </summary>
	private List<EnemyWave> wavesToRemove;

	private float nextPlayerPointTimer;

	#region SoundsComponent

	public PlayerSoundSet playerSoundSet;

	private AmbientSoundManager ambientSoundManager;

	public AudioSource audioSource;

    #endregion

    #endregion

    #region BulletTimeManaging

    /// <summary>
    /// Active bullet-time item. Null means slow motion is off, which slowMotionIsApplied reports.
    /// </summary>
    private BulletTimeItem slowMotion;

	/// <summary>
	/// Progress compared against slowMotion.duration. ApplyBulletTime resets it to 0.
	/// </summary>
	private float slowMotionTimer;

	/// <summary>
	/// True while the boost is suspended because shooting is disabled. UpdateSlowMotion re-enables
	/// it when shooting returns.
	/// </summary>
	private bool slowMotionTemporalyDisabled;

	public bool SlowMotionTmpDisabled {get { return slowMotionTemporalyDisabled; }}

	public bool slowMotionIsApplied
	{
		get { return slowMotion != null; }
	}

    /// <summary>
    /// When true, UpdateSlowMotion keeps the boost on even while shooting is disabled. Awake resets
    /// it to false.
    /// </summary>
    public bool dontPauseSlowMotionOnCutscenes
    {
        get;
        set;
    }

    #endregion

    #region PlayerSounds

    private bool _playerSoundsEnabled;
	public bool PlayerSoundsEnabled
	{
		get
		{
			return _playerSoundsEnabled;
		}
		// Every assignment dispatches the event, even when the value is unchanged. The wave, walk
		// and climb sounds play only while this is true.
		set
		{
			_playerSoundsEnabled = value;
			Evt<bool>.Dispatch(Events.PLAYER_SOUNDS_ENABLED, _playerSoundsEnabled);
		}
	}

	#endregion PlayerSounds

	#region LoopRelatedStuffs
	
	/// <summary>
	/// Sorted children of the "Levels" object. Start trims it to begin at the starting level, and
	/// PopPreviusLevel destroys and removes levels that are two behind the current one.
	/// </summary>
	private List<GameObject> levels;
	/// <summary>
	/// Indices of the "LoopStart" and "LoopEnd" points. Until Go is pressed, reaching LoopEnd sends
	/// the player back to LoopStart.
	/// </summary>
	private int loopStartPointNumber;
	private int loopEndPointNumber;
	/// <summary>
	/// Index of the first "Skip" point found by NextPlayerPoint. It keeps its old value (0 at
	/// first) when no such point exists.
	/// </summary>
	private int skipPointNumber;
	/// <summary>
	/// One-shot flag set by GoButtonClickAction and consumed by the next NextPlayerPoint, which
	/// jumps to the "Skip" point.
	/// </summary>
	private bool goButtonPressed;
	/// <summary>
	/// Until true, NavigateToPoint is passed false for rotation and shooting, whatever the point's
	/// flags say.
	/// </summary>
	private bool introPassed;

	/// <summary>
	/// Ensures the "HideStrips" point schedules the in-game briefing only once.
	/// </summary>
	private bool briefingIsVisible;
	
	#endregion

	/// <summary>
	/// Searches only the first remaining level, which is the earliest kept one, for a child
	/// EnemyPath whose GameObject name matches exactly. It returns null when none matches, and
	/// First() throws if levels is empty.
	/// </summary>
	public EnemyPath FindPathWithName(string pathName)
	{
		GameObject go = levels.First();
		EnemyPath[] paths = go.GetComponentsInChildren<EnemyPath>();
		foreach (EnemyPath path in paths)
		{
			if (path.name == pathName)
			{
				return path;
			}
		}
		return null;
	}

	#region StateVariables

	/// <summary>
	/// Remembers a walk-sound request made while walking sounds were disallowed, so EnableWalkSound
	/// can replay it.
	/// </summary>
	private bool shouldPlayWalkingSound;

	/// <summary>
	/// The engagement reply and the fail-screen animation end can arrive in either order. Each
	/// stores its half here, and whichever comes second calls ProcessEngageResponse.
	/// </summary>
	private DeltaEngageParams _engageParameters;
	private bool _missionFinishAnimEnded;

	#endregion

	#region BalancingHelpers
	/// <summary>
	/// The mission's ChallengeBalance data takes precedence over the inspector balance. The result
	/// is 0 when neither exists.
	/// </summary>
	public float SpawnTimeModifier
	{
		get
		{
			if (MonoSingleton<ChallengeBalance>.instance.balanceGlobal != null) {
				return MonoSingleton<ChallengeBalance>.instance.balanceGlobal.Get("spawnTimeModifier", 0);
			}
			if (balance != null) {
				return balance.Get("spawnTimeModifier", 0);
			}
			return 0f;
		}
	}

	/// <summary>
	/// Same precedence as SpawnTimeModifier, giving 1 when neither source exists. NextPlayerPoint
	/// divides travel time by it for points that are not nativeSpeed.
	/// </summary>
	public float MajorSpeedMultiplier
	{
		get
		{
			if (MonoSingleton<ChallengeBalance>.instance.balanceGlobal != null) {
				return MonoSingleton<ChallengeBalance>.instance.balanceGlobal.Get("majorSpeedMultiplier", 1);
			}
			if (balance != null) {
				return balance.Get("majorSpeedMultiplier", 1);
			}
			return 1f;
		}
	}

	/// <summary>
	/// Assumes currentPlayerPoint is set. It scans forward from the current point: a later point
	/// with a wave gives false, and a "finish" point or the end of the path gives true. For points
	/// [wave, plain, finish] at index 0, index 1 has no wave and index 2 is finish, so the result
	/// is true.
	/// </summary>
	public bool IsOnLastWave
	{
		get
		{
			if (currentPlayerPoint.checkpointName == "finish")
			{
				return true;
			}

			for (int i = currentPointNumber + 1; i < currentPath.PlayerPoints.Count; ++i)
			{
				if (currentPath.PlayerPoints[i].enemyWave != null)
				{
					return false;
				}
				if (currentPath.PlayerPoints[i].checkpointName == "finish") {
					return true;
				}
			}

			return true;
		}
	}

	/// <summary>
	/// Counts OneEnemy and SpawnSet spawns that are not yet spawned, plus spawned ones whose enemy
	/// is a living Major; other spawn types are ignored. Returns -1 when neither the current point
	/// nor previousWave has a wave. Example: unspawned, spawned dead Major, spawned live Major
	/// gives 2.
	/// </summary>
	public int EnemiesLeftInCurrentWave
	{
		get
		{
			EnemyWave uncurrentPlayerPointWave = currentPlayerPoint.enemyWave != null ? currentPlayerPoint.enemyWave : previousWave;
			if (uncurrentPlayerPointWave != null) {
				var spawns = uncurrentPlayerPointWave.spawns;
				int numEnemiesLeft = 0;
				foreach (var spawn in spawns)
				{
					if ((spawn.spawnType == SpawnType.OneEnemy) || (spawn.spawnType == SpawnType.SpawnSet))
					{
						if (!spawn.isSpawned || (spawn.enemy != null && spawn.enemy.type == EnemyType.Major && spawn.enemy.alive))
						{
							numEnemiesLeft += 1;
						}
					}
				}

				return numEnemiesLeft;
			}
			else
			{
				return -1;
			}
		}
	}

	#endregion

	/// <summary>
	/// Considers only living Major enemies of the current or previous wave. It casts a ray toward a
	/// point one unit above each enemy's pivot, starting half a unit out from origin. A target
	/// counts only if the first collider hit is tagged as an enemy part or sits under a "Shield"
	/// parent. The shortest hit distance wins, and the result is read from that collider's
	/// EnemyPointer.
	/// </summary>
	public Enemy ClosestVisibleEnemy(Vector3 origin)
	{
		if (currentPlayerPoint == null)
		{
			return null;
		}

		EnemyWave uncurrentPlayerPointWave = currentPlayerPoint.enemyWave != null ? currentPlayerPoint.enemyWave : previousWave;
		Enemy closestEnemy = null;

		if (uncurrentPlayerPointWave != null)
		{
			var spawns = uncurrentPlayerPointWave.spawns;
			float gotClosesDistance = float.PositiveInfinity;

			foreach (var spawn in spawns)
			{
				if ((spawn.spawnType == SpawnType.OneEnemy) || (spawn.spawnType == SpawnType.SpawnSet))
				{
					if (spawn.isSpawned && spawn.enemy != null && spawn.enemy.type == EnemyType.Major && spawn.enemy.alive)
					{
						float distToEnemy = Vector3.Distance(origin, spawn.enemy.transform.position);

						// Enemies within 0.25 units of the origin are skipped; the direction
						// toward them would be unreliable.
						if (distToEnemy > 0.25f)
						{
							Vector3 enemyMiddle = spawn.enemy.transform.position + Vector3.up;

							Vector3 dirToEnemy = (enemyMiddle - origin).normalized;
							Ray rayHit = new Ray(origin + dirToEnemy * .5f, dirToEnemy);

							RaycastHit hit;
							if (Physics.Raycast(rayHit, out hit) && hit.collider != null)
							{
								GameObject go = hit.collider.gameObject;
								if (go.tag == "Enemy" || go.tag == "EnemyHead" || go.tag == "EnemyLimb" || (go.transform.parent != null && go.transform.parent.tag == "Shield"))
								{
									if (hit.distance < gotClosesDistance)
									{
										gotClosesDistance = hit.distance;
										var enemyPointer = go.gameObject.GetComponent<EnemyPointer>(); 
										if (enemyPointer != null) {
											closestEnemy = enemyPointer.enemyPointer;
										}
									}
								}
							}
						}
					}
				}
			}
		}
		
		return closestEnemy;
	}

	#region BoostsRelatedStuff
	private bool _boostsArePaused;
	public bool boostsArePaused {
		get { return _boostsArePaused; }
		set { _boostsArePaused = value; }
	}
	#endregion BoostsRelatedStuff

	#region Setup

	/// <summary>
	/// When false, Update stops advancing points. "OnHitStart" and "OnCutsceneStart" clear it, and
	/// "EnableNavigation" sets it again.
	/// </summary>
	private bool navigationEnabled = true;

    /// <summary>
    /// Maximum average turn rate, in degrees per second, for a move between points. NextPlayerPoint
    /// lengthens the arrival time so the turn stays under it.
    /// </summary>
    public float ANGLE_SPEED_CUT = 60f;

	private void DisableNavigation()
	{
		navigationEnabled = false;
	}

	private void EnableNavigation()
	{
		navigationEnabled = true;
	}

	/// <summary>
	/// The skip-button handlers are not registered here. NextPlayerPoint registers them when an
	/// "EnableCutsceneSkpping" point is reached.
	/// </summary>
	private void RegisterEvents()
	{
		Evt.Register("OnHitStart", DisableNavigation);
		Evt.Register("OnCutsceneStart", DisableNavigation);

		Evt.Register("toggleMoveToNextPointDelay", ToggleMoveToNextPointDelay);

		Evt.Register("EnableNavigation", EnableNavigation);
		Evt<string>.Register("SpawnWaveEvent", HandleSpawnWaveEvent);

		Evt.Register("PlayWalkingSound", EnableWalkSound);
		Evt.Register("PauseWalkingSound", DisableWalkSound);
		Evt.Register("MissionFailedScreen.MISSION_FINISHED_ANIM_END", OnMissionFinishEnd);

		Evt.Register("ForceFinishEnemyWave", ForceFinishEnemyWave);

		Evt<ChallengeMission>.Register("GameAnalytics.MissionStarted", OnMissionStarted);
		Evt<ChallengeMission, string, float, float, float>.Register("GameAnalytics.MissionFailed", OnMissionFailed);
	}

	/// <summary>
	/// Also removes both skip-button handlers, in case the object is destroyed while a skip prompt
	/// is active.
	/// </summary>
	private void UnregisterEvents()
	{
		Evt.Unregister("OnHitStart", DisableNavigation);
		Evt.Unregister("OnCutsceneStart", DisableNavigation);

		Evt.Unregister("toggleMoveToNextPointDelay", ToggleMoveToNextPointDelay);

		Evt.Unregister("EnableNavigation", EnableNavigation);
		Evt<string>.Unregister("SpawnWaveEvent", HandleSpawnWaveEvent);

		Evt.Unregister("PlayWalkingSound", EnableWalkSound);
		Evt.Unregister("PauseWalkingSound", DisableWalkSound);
		Evt.Unregister("MissionFailedScreen.MISSION_FINISHED_ANIM_END", OnMissionFinishEnd);

		Evt.Unregister("ForceFinishEnemyWave", ForceFinishEnemyWave);

		Evt.Unregister("WholeHUDButton.CLICKED", OnSkippingAttemp);
		Evt.Unregister("EdgeHUDButton.Click", OnSkipButtonClick);

		Evt<ChallengeMission>.Unregister("GameAnalytics.MissionStarted", OnMissionStarted);
		Evt<ChallengeMission, string, float, float, float>.Unregister("GameAnalytics.MissionFailed", OnMissionFailed);
	}

	private void ToggleMoveToNextPointDelay()
	{
		moveToNextPointDelayEnabled = !moveToNextPointDelayEnabled;
	}

	/// <summary>
	/// Plays a walk sound that was requested while walking sounds were disallowed.
	/// </summary>
	private void EnableWalkSound()
	{
		allowWalkingSound = true;
		if (shouldPlayWalkingSound)
		{
			PlayWalkSound();
		}
	}

	/// <summary>
	/// Stops the current clip and clears any pending walk request through WalkingFinished.
	/// </summary>
	private void DisableWalkSound()
	{
		allowWalkingSound = false;
		WalkingFinished();
	}

	/// <summary>
	/// Resets the time scale and registers events before any Start runs. The object tagged "Player"
	/// must exist and carry PlayerHealth and PlayerWeapon, or later calls on them fail.
	/// </summary>
	protected override void Awake()
	{
		base.Awake();

		dontPauseSlowMotionOnCutscenes = false;
		TimeScaleController.ResetTimeScale();
		RegisterEvents();

		CameraControllerOwner = GameObject.FindGameObjectWithTag("Player");
		playerHealth  = CameraControllerOwner.GetComponent<PlayerHealth>();
		playerWeapon  = CameraControllerOwner.GetComponent<PlayerWeapon>();
	}

	private void Start()
	{
		audioSource = gameObject.SafeComponent<AudioSource>();
		audioSource.loop = true;

		ambientSoundManager = gameObject.GetComponent<AmbientSoundManager>();

		PlayerSoundsEnabled = true;

		ChallengeBalance.instance.currentMission.SendEvents();
		if (ChallengeBalance.instance.currentMission.missionType != ChallengeMission.Type.pvp_sniper)	// remove spotter boost on start
		{
			Evt.Dispatch("BoostItemDisplay.HIDE_SPOTTER");
		}

		// The camera owner is later placed at a point plus the offset. Shifting its children by
		// minus the offset keeps them at the point itself: with (0,1,0), each child sits at local
		// (0,-1,0).
		Vector3 offset = -CameraControllerCenterOffset;

		foreach (Transform child in CameraControllerOwner.transform)
		{
			child.localPosition = offset;
		}

		cameraController = CameraControllerOwner.GetComponent<CameraController>();
		GameObject levels = GameObject.Find(_levels);
		_paths = new List<PlayerPath>();
		_waves = new List<PathContainer>();

		additionalWaves = new List<EnemyWave>();

		this.levels = new List<GameObject>();
		foreach (Transform level in levels.transform)
		{
			this.levels.Add(level.gameObject);
		}
		this.levels.Sort(levelComparer);

		#region Level Loop Stuffs
		int levelNum = -1;
		int pointNum = -1;
		// Checkpoint restart: find the first level and point whose checkpointName matches the
		// saved name. If nothing matches, levelNum ends on the last level index with pointNum
		// reset to 0. With 3 levels and no match, play starts at point 0 of level 2.
		string cpName = UserPreferences.SelectedCheckpointName;
		if (cpName != null)
		{
			levelNum = -1;
			pointNum = -1;
			foreach (GameObject level in this.levels)
			{
				levelNum++;
				List<PlayerPoint> points = level.GetComponent<PlayerPath>().PlayerPoints;
				int pNum = 0;
				foreach (PlayerPoint pp in points)
				{
					if (pp.checkpointName == cpName)
					{
						pointNum = pNum;
						break;
					}
					pNum++;
				}
				
				if (pointNum != -1)
				{

					if (pointNum >= points.Count)
					{
						pointNum = 0;
						levelNum += 1;
					}

					break;
				}
				else
				{
					pointNum = -1;
				}
			}
			// levelNum stays -1 only when there are no levels at all.
			if (levelNum == -1)
			{
				levelNum = 0;
				pointNum = 0;
			}
			else
			{
				if (pointNum == -1)
				{
					pointNum = 0;
				}

				if (levelNum >= this.levels.Count)
				{
					levelNum = this.levels.Count - 1;
				}
			}
			basePathNumber = levelNum;
			List<PlayerPoint> points1 = this.levels[levelNum].GetComponent<PlayerPath>().PlayerPoints;

			// Only the chosen point keeps startingPoint. GetNextPath later finds the start from
			// this flag, not from currentPointNumber.
			foreach (PlayerPoint pp in points1)
			{
				pp.startingPoint = false;
			}
			points1[pointNum].startingPoint = true;

			MonoSingleton<EnemiesPool>.instance.PrespawnEnemies(this.levels, levelNum, pointNum);

			currentPointNumber = pointNum;
			if (basePathNumber >= this.levels.Count)
			{
				DDebug.LogError("Selected level index is invalid. On scene is defined less levels than required.");
				basePathNumber = this.levels.Count - 1;
			}
			// Drops earlier levels so that index 0 of every list is the starting level.
			this.levels = this.levels.GetRange(basePathNumber, this.levels.Count - basePathNumber);
		}
		else
		{
			DDebug.Log("UserPreferences.SelectedCheckpoint < 0");			

			// No saved checkpoint: use the first level whose PlayerPath is flagged startingPath
			// and its first startingPoint. If none is flagged, the list is not trimmed and no
			// enemies are prespawned.
			bool found = false;
			int curLevelPath = -1;
			foreach (GameObject level in this.levels)
			{
				curLevelPath++;
				if (level.GetComponent<PlayerPath>().startingPath)
				{
					found = true;
					break;
				}
			}
			if (found)
			{
				List<PlayerPoint> points = this.levels[curLevelPath].GetComponent<PlayerPath>().PlayerPoints;
				for (int i = 0; i < points.Count; i++)
				{
					PlayerPoint pp = points[i];
					if (pp.startingPoint)
					{
						currentPointNumber = i;
						break;
					}
				}
				basePathNumber = curLevelPath;
				MonoSingleton<EnemiesPool>.instance.PrespawnEnemies(this.levels, curLevelPath, currentPointNumber);
				this.levels = this.levels.GetRange(curLevelPath, this.levels.Count - curLevelPath);
				// Enables the weapon when the starting point's checkpoint differs from the
				// mission's CheckpointName.
				if (ChallengeBalance.instance.currentMission.CheckpointName != points[currentPointNumber].checkpointName)
				{
					playerWeapon.enabled = true;
				}
			}
		}
		#endregion Level Loop Stuffs

		// Builds the parallel path and wave lists from the trimmed levels, so they share indices
		// with levels.
		foreach (GameObject level in this.levels)
		{
			_paths.Add(level.GetComponent<PlayerPath>());
			_waves.Add(level.GetComponent<PathContainer>());
		}

		foreach (Transform child in transform)
		{
			if (child.gameObject.GetComponent<Camera>())
			{
				Destroy(child.gameObject);
			}
		}

		// Places the camera instantly at the starting point (point 0 when none was found), with
		// player rotation off until ShowPrepareToPlay.
		if (cameraController != null && (_paths.Count > 0 && _paths[0].PlayerPoints.Count > 0))
		{
			if (ChallengeBalance.instance.currentMission.missionType != ChallengeMission.Type.pvp_sniper)
			{
				playerHealth.PlayerLevelStartSound();
			}
			int num = currentPointNumber < 0 ? 0 : currentPointNumber;
			var pp = _paths[0].PlayerPoints[num];
			cameraController.NavigateToPointInstantly(pp.Position + CameraControllerCenterOffset, pp.rotation);
			cameraController.playerRotationEnabled = false;
		}

		// Runs one Update pass now. It returns at once unless Launch has already cleared the
		// initial pause count.
		Update();

		cameraController.SetVerticalOffset(25);

		EnemyCommandShowHideHUD.ShowHideHUD(false);
		EnemyCommandShowHideMovieStrips.ShowHideMovieStrips(true, 0.5f);
	}
	#endregion Setup
	
    #region Pausing
    /// <summary>
    /// Sets the counter straight to 0, whatever nesting is pending. The count starts at 1, so
    /// nothing advances until this is called.
    /// </summary>
    public void Launch()
	{
		pause = 0;
	}

	/// <summary>
	/// Nesting counter; the game is paused while it is above 0. Pause and Resume do their work only
	/// on the 0-to-1 and 1-to-0 steps. Pause, Pause, Resume leaves 1, still paused, and the next
	/// Resume unpauses.
	/// </summary>
	private int pause = 1;
	public bool paused {
		get { return pause > 0;}
	}
	/// <summary>
	/// With dontPauseSounds, the looping player audio and the camera sounds keep playing.
	/// </summary>
	public void Pause(bool dontPauseSounds = false)
	{
		pause++;
		if (pause == 1) {
			TimeScaleController.GamePaused = true;
			PauseEnemies();

			if (CameraControllerOwner != null) {
				CameraControllerOwner.FindGameObjectWithNameInChilds("Player_model").GetComponent<AnimationStateController>().Pause();
			}

			ActionManager.PauseTypes<ComponentToPause, CameraController>();

			#region sound
			ScoreManager.Instance.Pause();

			if (ambientSoundManager != null)
			{
				ambientSoundManager.MenuEntered();
			}

			if (!dontPauseSounds && audioSource.clip != null)
			{
				audioSource.volume = 0;
				audioSource.Pause();
			}
			if (!dontPauseSounds)
			{
				CameraControllerOwner.GetComponent<CameraController>().PauseSounds();
			}

			Evt.Dispatch("ChallengePaused");
			Evt<bool>.Dispatch(Events.MISSION_PAUSED, true);
		}
		#endregion sound
	}

	public void Resume(bool dontPauseSounds = false)
	{
		pause--;

		if (pause == 0) {
			TimeScaleController.GamePaused = false;
			ResumeEnemies();
			
			if (CameraControllerOwner != null) {
				CameraControllerOwner.FindGameObjectWithNameInChilds("Player_model").GetComponent<AnimationStateController>().Resume();
			}
			
			ActionManager.ResumeTypes<ComponentToPause, CameraController>();

			#region sound
			ScoreManager.Instance.Resume();
			ambientSoundManager.MenuLeft();

			if (!dontPauseSounds && audioSource.clip != null)
			{
				audioSource.volume = 1;
				audioSource.Play();
			}
			if (!dontPauseSounds)
			{
				CameraControllerOwner.GetComponent<CameraController>().ResumeSounds();
			}

			Evt.Dispatch("ChallengeResumed");
			Evt<bool>.Dispatch(Events.MISSION_PAUSED, false);
		}
		#endregion sound
		
		// Extra Resume calls clamp at 0. Going from 0 to -1 does no resume work, and a later
		// single Pause still pauses.
		if (pause < 0)
		{
			pause = 0;
		}
	}

	/// <summary>
	/// Makes PauseEnemies and ResumeEnemies idempotent. Both act only on the points of currentPath.
	/// </summary>
	private bool _enemiesPaused;
	public void PauseEnemies()
	{
		if (_enemiesPaused) {
			return;
		}
		foreach (PlayerPoint pp in currentPath.PlayerPoints)
		{
			pp.Pause();
		}
		_enemiesPaused = true;
	}
	public void ResumeEnemies()
	{
		if (!_enemiesPaused) {
			return;
		}
		foreach (PlayerPoint pp in currentPath.PlayerPoints)
		{
			pp.Resume();
		}
		_enemiesPaused = false;
	}
	
    /// <summary>
    /// Ignored once the finish flow has started, so the pause menu cannot cover the end screens.
    /// </summary>
    public void ShowPause()
	{
		if (!missionFinishTrigerred)
    	{
			UIManager.Instance.ShowPauseMenu();
			Pause();
		}
    }

    public void HidePause()
	{
		UIManager.Instance.HidePauseMenu();
		Resume();
    }

	/// <summary>
	/// On going to background, abandonment analytics are sent if the mission has started and the
	/// game is either unpaused or already failed. The pause menu then opens unless the game is
	/// already paused.
	/// </summary>
	private void OnApplicationPause(bool pauseStatus) {
		if (pauseStatus) {
			if (_isMissionStarted) {
				if (!paused || _isMissionFailed) {
					Evt<ChallengeMission>.Dispatch("GameAnalytics.MissionAbandoned", ChallengeBalance.instance.currentMission);
				}
			}
			if (!paused) {
				ShowPause();
			}
		}
	}
	#endregion Pausing
	
	#region UI Listeners_MissionStart

	public void GoButtonClicked()
	{
		UIManager.Instance.HideInGameBriefing();

		GoButtonClickAction();
		Evt.Dispatch("ChallengeStarted");
		if (UserPreferences.currentControlsType == ControlsType.GYRO)
		{
			MonoSingleton<PlayerManager>.instance.cameraController.ResetGyroAndCenter();
		}
	}

	/// <summary>
	/// Sets goButtonPressed so that the NextPlayerPoint call at the end jumps to the "Skip" point.
	/// On the first run ever, it forces swipe controls without checking for gyro, unlike
	/// ShowPrepareToPlay.
	/// </summary>
	private void GoButtonClickAction()
	{
		goButtonPressed = true;
		introPassed = true;
		cameraController.CancelNavigation();

		EnemyCommandShowHideHUD.ShowHideHUD(true);

		if (!ObscuredPrefs.GetBool("STARTING_CONTROLS_SET", false))
		{
			if (CameraController._cameraBehavior == CameraBehavior.NotSet)
			{
				CameraController.DetectBehavior();
			}

			UserPreferences.currentControlsType = ControlsType.SWIPE;

			// For each object, the UIPanel is disabled if present; otherwise the object is
			// deactivated. Null entries are skipped.
			foreach (GameObject go in gyroSpecificObjects)
			{
				if (go != null)
				{
					UIPanel p = go.GetComponent<UIPanel>();
					if (p != null)
					{
						p.enabled = false;
					}
					else
					{
						go.SetActive(false);
					}
				}
			}

			foreach (GameObject go in swipeSpecificObjects)
			{
				if (go != null)
				{
					UIPanel p = go.GetComponent<UIPanel>();
					if (p != null)
					{
						p.enabled = true;
					}
					else
					{
						go.SetActive(true);
					}
				}
			}

			ObscuredPrefs.SetBool("STARTING_CONTROLS_SET", true);
		}

		NextPlayerPoint();
	}

	/// <summary>
	/// The first tap anywhere swaps the whole-screen button for an edge skip button. The skip
	/// button hides itself after 2 s unless clicked.
	/// </summary>
	private void OnSkippingAttemp()
	{
		Evt.Unregister("WholeHUDButton.CLICKED", OnSkippingAttemp);
		Evt.Dispatch("WholeHUDButton.DEACTIVATE");

		Evt<string>.Dispatch("EdgeHUDButton.Show", "SkipButton");
		Evt.Register("EdgeHUDButton.Click", OnSkipButtonClick);

		KillSkipButtonTimeout();
		_skipButtonHideDelay = Delayed.Call(2f, OnSkipButtonTimeout, gameObject);
	}

	/// <summary>
	/// Scans forward from the current point. The first "CutsceneSkippedToThisPoint" becomes the
	/// current index before advancing; a "finish" found first ends the mission at once. If neither
	/// exists, only the button is hidden.
	/// </summary>
	private void OnSkipButtonClick()
	{
		KillSkipButtonTimeout();
		Evt.Unregister("EdgeHUDButton.Click", OnSkipButtonClick);
		Evt<string>.Dispatch("EdgeHUDButton.Hide", "SkipButton");
		PlayerPoint pp;
		for (int i = currentPointNumber; i < currentPath.PlayerPoints.Count; i++)
		{
			pp = currentPath.PlayerPoints[i];
			if (pp.checkpointName == "CutsceneSkippedToThisPoint")
			{
				currentPointNumber = i;
				NextPlayerPoint();
				break;
			}
			else
			{
				if (pp.checkpointName == "finish")
				{
					Evt.Dispatch("InGameCutscene.MoviePause");
					PlayerFinishedChallenge(0f);
					break;
				}
			}
		}
	}

	/// <summary>
	/// Restores the whole-screen tap, so the player can bring the skip button back.
	/// </summary>
	private void OnSkipButtonTimeout()
	{
		KillSkipButtonTimeout();
		
		Evt<string>.Dispatch("EdgeHUDButton.Hide", "SkipButton");
		Evt.Unregister("EdgeHUDButton.Click", OnSkipButtonClick);
		Evt.Register("WholeHUDButton.CLICKED", OnSkippingAttemp);
		Evt.Dispatch("WholeHUDButton.ACTIVATE");
	}

	private void KillSkipButtonTimeout()
	{
		if (_skipButtonHideDelay != null)
		{
			_skipButtonHideDelay.Abort();
			_skipButtonHideDelay = null;
		}
	}

	/// <summary>
	/// On the first run, swipe controls are forced only when the detected camera behavior is not a
	/// gyro type. The flag is saved either way. Afterwards, rotation is enabled, the view recentred
	/// and walking sounds allowed.
	/// </summary>
	public void ShowPrepareToPlay()
	{
		if (!ObscuredPrefs.GetBool("STARTING_CONTROLS_SET", false))
		{
			if (CameraController._cameraBehavior == CameraBehavior.NotSet)
			{
				CameraController.DetectBehavior();
			}

			if (CameraController._cameraBehavior != CameraBehavior.IOSGyro &&
				CameraController._cameraBehavior != CameraBehavior.AndroidGyro)
			{
				UserPreferences.currentControlsType = ControlsType.SWIPE;
				foreach (GameObject go in gyroSpecificObjects)
				{
					if (go != null)
					{
						UIPanel p = go.GetComponent<UIPanel>();
						if (p != null)
						{
							p.enabled = false;
						}
						else
						{
							go.SetActive(false);
						}
					}
				}
		
				foreach (GameObject go in swipeSpecificObjects)
				{
					if (go != null)
					{
						UIPanel p = go.GetComponent<UIPanel>();
						if (p != null)
						{
							p.enabled = true;
						}
						else
						{
							go.SetActive(true);
						}
					}
				}
			}
		
			ObscuredPrefs.SetBool("STARTING_CONTROLS_SET", true);
		}

		cameraController.playerRotationEnabled = true;
		cameraController.ResetGyroAndCenter();
		allowWalkingSound = true;
		shouldPlayWalkingSound = false;
	}
	#endregion UI Listeners_MissionStart

	public void ExitToMainMenu(bool resignGame = false)
	{
		// backToMenu is the inverse of resignGame.
		UserPreferences.backToMenu = !resignGame;
		playerWeapon.RemoveGearObjectsData();
		SceneLoader.Instance.LoadMainMenu(UIMapScreens.worldView.ToString());
	}

	/// <summary>
	/// Reloads the active scene. The score is reset only when the player had died.
	/// </summary>
	public void RestartCurrentLevel()
	{
		if (playerIsDead)
		{
			playerIsDead = false;
			ScoreManager.Instance.Reset(false);
		}

		playerWeapon.RemoveGearObjectsData();
		SceneManager.LoadScene(SceneManager.GetActiveScene().name);
	}

	/// <summary>
	/// All the work runs inside the popup callback, once the popup is available. ForceReward is set
	/// before MissionFinished reads the mission result.
	/// </summary>
	public void ForceImmediateWin()
	{
		PopupLoader.PopupDelegate<MissionSuccessPopup> show = delegate (MissionSuccessPopup summary)
		{
			PlayerDiePreCommon();
			ChallengeBalance.instance.ForceReward = true;
			ChallengeBalance.instance.MissionFinished();
			cameraController.LockUserControlls();
			summary.SetRewards();

			Evt.Dispatch("PopupFinishedShow");
			
			ambientSoundManager.MissionCompleted();
        };
		PopupLoader.Instance.GetPopup(show);
	}

	/// <summary>
	/// The whole-screen skip is disabled on every call; the rest runs once. A failed mission goes
	/// to PlayerMissionFailed. Otherwise a success screen follows victoryScreenDelay seconds later,
	/// but only if neither death nor a hostage kill happened. Each success branch restores the time
	/// scale to 1.
	/// </summary>
	public void PlayerFinishedChallenge(float victoryScreenDelay = 1.5f)
	{
		EvtBase<EvtDelegate>.Unregister("WholeHUDButton.CLICKED", OnSkippingAttemp);
		Evt.Dispatch("WholeHUDButton.DEACTIVATE");
		if (!missionFinishTrigerred)
		{
			Evt.Dispatch("ChallengeFinished");
			missionFinishTrigerred = true;

			if (ChallengeBalance.instance.HasMissionFailed())
			{
				this.PlayerMissionFailed();
			}
			else if (!playerIsDead && !hostageKilled)
			{
				Delayed.Call(victoryScreenDelay, delegate
				{
					if (ChallengeBalance.instance.currentMission.IsSurvivalOrWeaponTrial)
					{
						PopupLoader.PopupDelegate<MissionSuccessPopup> show = delegate (MissionSuccessPopup summary)
						{
							Time.timeScale = 1;

							PlayerDiePreCommon();
							ChallengeBalance.instance.MissionFinished();
							cameraController.LockUserControlls();
							summary.SetRewards();

							Evt.Dispatch("PopupFinishedShow");
							
							ambientSoundManager.MissionCompleted();
                        };
						PopupLoader.Instance.GetPopup(show);
					}
					else if (ChallengeBalance.instance.currentMission.missionType == ChallengeMission.Type.shootingRange)
					{
						PopupLoader.PopupDelegate<ShootingRangeSuccessPopup> show = delegate (ShootingRangeSuccessPopup summary)
						{
							Time.timeScale = 1;

							PlayerDiePreCommon();
							ChallengeBalance.instance.MissionFinished();
							cameraController.LockUserControlls();
							summary.Show();

							Evt.Dispatch("PopupFinishedShow");

							ambientSoundManager.MissionCompleted();
						};
						PopupLoader.Instance.GetPopup(show);
					}
					else if (ChallengeBalance.instance.currentMission.missionType == ChallengeMission.Type.pvp_sniper)
					{
						Time.timeScale = 1;

						PlayerDiePreCommon();
						cameraController.LockUserControlls();
						
						ambientSoundManager.MissionCompleted();
					}
					else
					{
						// Normal missions report the remaining health to Autobalance; PlayerDie
						// reports 0.
						Autobalance.UpdatePlayerSkill(playerHealth.Health, ChallengeBalance.instance.currentMission);
						PopupLoader.PopupDelegate<MissionSuccessPopup> show = delegate (MissionSuccessPopup summary)
						{
							Time.timeScale = 1;

							PlayerDiePreCommon();
							ChallengeBalance.instance.MissionFinished();
							cameraController.LockUserControlls();
							summary.SetRewards();

							Evt.Dispatch("PopupFinishedShow");
							
							ambientSoundManager.MissionCompleted();
                        };
						PopupLoader.Instance.GetPopup(show);
					}
				}, playerWeapon.gameObject);
			}
		}
	}

	/// <summary>
	/// In survival or weapon-trial missions, death ends the run with the success summary after 1 s.
	/// Otherwise, failure analytics are sent with FPS data, the finish flag is set so
	/// PlayerFinishedChallenge does nothing, and the revive panel is shown.
	/// </summary>
	public void PlayerDie(bool shoowBloodSplatters = true)
	{
		if (ChallengeBalance.instance.currentMission.IsSurvivalOrWeaponTrial)
		{
			Time.timeScale = 1;

			PlayerDiePreCommon();
			cameraController.playerDies(true);
			cameraController.LockUserControlls();

			PopupLoader.PopupDelegate<MissionSuccessPopup> levelSummary = delegate (MissionSuccessPopup summary)
			{
				ChallengeBalance.instance.MissionFinished();
				summary.SetRewards();

				Evt.Dispatch("PopupFinishedShow");
				
				ambientSoundManager.MissionCompleted();
			};
			
			Delayed.Call(1f, () => PopupLoader.Instance.GetPopup(levelSummary), gameObject);
		}
		else
		{
			Autobalance.UpdatePlayerSkill(0, ChallengeBalance.instance.currentMission);
			string reasonOfDeath = "player_died";
			FPSCounter.FPSPerformance fpsPerformance = FPSCounter.GetLastLifetimePerformanceData();
			Evt<ChallengeMission, string, float, float, float>.Dispatch("GameAnalytics.MissionFailed", ChallengeBalance.instance.currentMission, reasonOfDeath, fpsPerformance.fps, fpsPerformance.frameTime.min, fpsPerformance.frameTime.max);
			missionFinishTrigerred = true;

			PlayerDiePreCommon();
			UIManager.Instance.ShowRevivePanelKilled();
			
			PlayerDieCommon(reasonOfDeath);
		}
	}

	/// <summary>
	/// Survival or weapon trial: lock controls, then after 1 s run the death steps and show the
	/// summary. Otherwise, report failure at once, set both finish flags, and show the ally or
	/// hostage revive panel after 1 s if the player is not already dead.
	/// </summary>
	public void PlayerDieByHostages(bool ally)
	{
		string reasonOfDeath = "hostage_killed";
		if (ChallengeBalance.instance.currentMission.IsSurvivalOrWeaponTrial)
		{
			cameraController.LockUserControlls();
			Delayed.Call(1f, delegate
			{
				PlayerDiePreCommon();
				PlayerDieCommon(reasonOfDeath);

				PopupLoader.PopupDelegate<MissionSuccessPopup> levelSummary = delegate (MissionSuccessPopup summary)
				{
					ChallengeBalance.instance.MissionFinished();
					summary.SetRewards();

					Evt.Dispatch("PopupFinishedShow");
					
					ambientSoundManager.MissionCompleted();
				};
				PopupLoader.Instance.GetPopup(levelSummary);
			}, gameObject);
		}
		else
		{
			FPSCounter.FPSPerformance fpsPerformance = FPSCounter.GetLastLifetimePerformanceData();
			Evt<ChallengeMission, string, float, float, float>.Dispatch("GameAnalytics.MissionFailed", ChallengeBalance.instance.currentMission, reasonOfDeath, fpsPerformance.fps, fpsPerformance.frameTime.min, fpsPerformance.frameTime.max);
			Evt.Dispatch("CameraAnimations.DisableFinalKillCam");
			missionFinishTrigerred = true;
			hostageKilled = true;
			Delayed.Call(1f, delegate
			{
				if (!playerIsDead)
				{
					playerIsDead = true;
					PlayerDiePreCommon();

					if (ally)
					{
						UIManager.Instance.ShowRevivePanelKilledAlly();
					}
					else
					{
						UIManager.Instance.ShowRevivePanelKilledHostages();
					}

					PlayerDieCommon(reasonOfDeath);
				}
			});
		}
	}

	/// <summary>
	/// Reached from PlayerFinishedChallenge when the mission has failed. After 1 s it reports
	/// "task_failed" and shows the revive panel.
	/// </summary>
	public void PlayerMissionFailed()
	{
		Delayed.Call(1f, delegate
		{
			string reasonOfDeath = "task_failed";
			FPSCounter.FPSPerformance fpsPerformance = FPSCounter.GetLastLifetimePerformanceData();
			Evt<ChallengeMission, string, float, float, float>.Dispatch("GameAnalytics.MissionFailed", ChallengeBalance.instance.currentMission, reasonOfDeath, fpsPerformance.fps, fpsPerformance.frameTime.min, fpsPerformance.frameTime.max);
			UIManager.Instance.ShowRevivePanelMissionFailed();
			
			PlayerDieCommon(reasonOfDeath);
		}, gameObject);
	}

	/// <summary>
	/// Shared first step of every end flow. It stops fire, marks the player dead, mutes the weapon,
	/// increments the pause counter, hides the HUD and clears gear data.
	/// </summary>
	private void PlayerDiePreCommon()
	{
		playerWeapon.ShootStop();
		playerIsDead = true;

		playerWeapon.GetComponent<AudioSource>().enabled = false;

		Pause();
		UIManager.Instance.HideHUD();

		ScoreManager.Instance.PlayerDie();

		playerWeapon.RemoveGearObjectsData();
	}
	
	private bool _isMissionStarted;
	private bool _isMissionFailed;
	/// <summary>
	/// The death camera runs only when health is at or below 0, so hostage and task failures with
	/// health left skip it. The engagement reply is kept until the fail animation has ended; if the
	/// request fails, an interstitial is tried directly.
	/// </summary>
	private void PlayerDieCommon(string reasonOfDeath = "unknown")
	{
		if (playerHealth.Health <= 0)
		{
			cameraController.playerDies(true);
		}

		ambientSoundManager.MissionFailed();

		PlayerSoundsEnabled = false;

		currentSceneName = SceneManager.GetActiveScene().name;

		var gameAnalytics = MonoSingleton<GameAnalytics>.instance;
		Engagement missionFailedEngagement = new Engagement("missionFailedDP");
		gameAnalytics.SetMissionParams(missionFailedEngagement);
		missionFailedEngagement.AddParam("terminationReason", reasonOfDeath);
		missionFailedEngagement.AddParam("powerDifference", EquipmentManager.Instance.GetBestEquippedWeaponPower() - ChallengeBalance.instance.currentMission.RecommendedWeaponPower);

		gameAnalytics.RequestEngagement(missionFailedEngagement, delegate (DeltaEngageParams engageParams, Engagement response)
		{
			// Replies arriving after a scene change are dropped.
			if (!SceneHelpers.IsCurrentScene(currentSceneName))
			{
				return;
			}

			_engageParameters = engageParams;
			if (_missionFinishAnimEnded)
			{
				ProcessEngageResponse();
			}
		}, delegate (Exception e)
		{
			if (SceneHelpers.IsCurrentScene(currentSceneName))
			{
				TryToShowInterstitialAd();
			}
		});

		Evt.Dispatch("LockGameHUD");
	}

	/// <summary>
	/// Unregisters itself, so it runs at most once per registration.
	/// </summary>
	private void OnMissionFinishEnd()
	{
		EvtBase<EvtDelegate>.Unregister("MissionFailedScreen.MISSION_FINISHED_ANIM_END", OnMissionFinishEnd);

		_missionFinishAnimEnded = true;
		if (_engageParameters != null)
		{
			ProcessEngageResponse();
		}
	}

	private void OnMissionStarted(ChallengeMission mission)
	{
		_isMissionStarted = true;
	}

	private void OnMissionFailed(ChallengeMission mission, string reason, float fps, float minFrameTime, float maxFrameTime)
	{
		_isMissionFailed = true;
	}

	/// <summary>
	/// Clears the stored parameters and unregisters, so whichever of the two paths calls second
	/// does nothing.
	/// </summary>
	private void ProcessEngageResponse()
	{
		if (_engageParameters != null)
		{
			MonoSingleton<GameAnalytics>.instance.ProcessEngageResponse(_engageParameters, TryToShowInterstitialAd);
		}
		_engageParameters = null;
		EvtBase<EvtDelegate>.Unregister("MissionFailedScreen.MISSION_FINISHED_ANIM_END", OnMissionFinishEnd);
	}

	/// <summary>
	/// Does nothing before the tutorial is passed or while any scene is loading.
	/// </summary>
	private void TryToShowInterstitialAd()
	{
		if (!TutorialManager.TutorialPassed())
		{
			return;
		}

		if (SceneLoader.IsAnySceneLoading())
		{
			return;
		}

		PopupLoader.PopupDelegate<AdvertPopup> showInterstitial = delegate(AdvertPopup advert)
		{
			advert.Show(Adverts.Type.interstitial, "YOUR_ADMOB_INTERSTITIAL_AD_UNIT_ID");
		};
		PopupLoader.Instance.GetPopup(showInterstitial);
	}

	public void HostageKilled(bool ally)
	{
		playerHealth.HostageKilled(ally);
	}

	public override void OnDestroy()
	{
		UnregisterEvents();
		KillSkipButtonTimeout();
		base.OnDestroy();
	}

    /// <summary>
    /// Order matters: slow motion first, then point navigation, then removal of finished additional
    /// waves. Removal is done in a second pass because a List cannot be modified while it is being
    /// enumerated.
    /// </summary>
    private void Update()
	{
		if (paused)
		{
			return;
		}

		UpdateSlowMotion();

		if (navigationEnabled)
		{
			if (!currentPlayerPoint)
			{
				NextPlayerPoint();
			}
			else
			{
				ProcessCurrentPlayerPoint();
			}
		}

		wavesToRemove = null;
		foreach (var enemyWave in additionalWaves)
		{
			if (enemyWave.IsWaveDone())
			{
				if (wavesToRemove == null)
				{
					wavesToRemove = new List<EnemyWave>(1);
				}
				wavesToRemove.Add(enemyWave);
			}
		}

		if (wavesToRemove != null)
		{
			foreach (var enemyWave in wavesToRemove)
			{
				additionalWaves.Remove(enemyWave);
			}
			wavesToRemove.Clear();
		}
    }

	/// <summary>
	/// Searches only the current path's wave container. The first wave that can be triggered and
	/// has an exactly matching name is started and tracked in additionalWaves. An out-of-range path
	/// index does nothing.
	/// </summary>
	private void HandleSpawnWaveEvent(string waveName)
	{
		if (currentPathNumber >= 0 && currentPathNumber < _waves.Count)
		{
			foreach (var wave in _waves[currentPathNumber]._waves)
			{
				if (wave.canBeTriggered && wave.name.Equals(waveName))
				{
					wave.Start();
					additionalWaves.Add(wave);
					break;
				}
			}
		}
	}

	/// <summary>
	/// Per-frame point state machine. Before arrival, it waits for the camera to stop. After
	/// arrival, it either waits for the previous wave, waits for the current wave to clear, or
	/// counts the post-wave delay, advancing when that finishes.
	/// </summary>
	private void ProcessCurrentPlayerPoint()
	{
		if (currentPlayerPoint.positionAchieved)
		{
			if (waitingForPreviousWave)
			{
				if (!previousWave || (previousWave && previousWave.IsWaveDone()))
				{
					waitingForPreviousWave = false;
					StartCurrentWave();
				}
			}
			else if (additionalWaves.Count == 0 && !waitingForNextWave)
			{
				if (currentPlayerPoint.enemyWave != null)
				{
					if (currentPlayerPoint.enemyWave.IsWaveDone())
					{
						Evt.Dispatch("EndWaveEvent");
						previousWave = null;
						waitingForNextWave = true;
						nextPlayerPointTimer = 0;
					}
				}
				else
				{
					previousWave = null;
					NextPlayerPoint();
				}
			}
			else if (waitingForNextWave)
			{
				// The post-wave delay is 0.7 s of scaled time, about 42 frames at 60 fps.
				// Shooting-range missions and a disabled delay advance immediately.
				nextPlayerPointTimer += Time.deltaTime;

				if (ChallengeBalance.instance.currentMission.missionType == ChallengeMission.Type.shootingRange ||
					!moveToNextPointDelayEnabled ||
					nextPlayerPointTimer >= 0.7f)
				{
					NextPlayerPoint();
				}
			}
		}
		else if (!cameraController.currentlyNavigating)
		{
			// Arrival is taken to be the moment the camera stops navigating.
			currentPlayerPoint.positionAchieved = true;

			if (currentPlayerPoint.removePreviousWave)
			{
				RemovePreviousWave();
			}

			if (previousWave && currentPlayerPoint.waitForPreviousWave)
			{
				if (previousWave.IsWaveDone())
				{
					previousWave = null;
				}
				else
				{
					waitingForPreviousWave = true;
					Evt.Dispatch("WaitingForPreviousWave");
					WalkingFinished();
				}
			}
			else
			{
				StartCurrentWave();
			}
		} 
	}

	private void RemovePreviousWave()
	{
		if (previousWave)
		{
			previousWave.RemoveAllLivingSpawns();
			previousWave = null;
		}
	}

	/// <summary>
	/// With moveToNextPoint, the camera leaves at once while the wave runs. NextPlayerPoint then
	/// keeps that wave as previousWave.
	/// </summary>
	private void StartCurrentWave()
	{
		if (currentPlayerPoint.enemyWave)
		{
			currentPlayerPoint.enemyWave.Start();
			Evt.Dispatch("SpawningNormalWave");
			if (currentPlayerPoint.moveToNextPoint)
			{
				Evt.Dispatch("MoveToNextPoint");
				NextPlayerPoint();
			}
		}
		else
		{
			NextPlayerPoint();
		}
	}

	/// <summary>
	/// Chooses the next point index from the current point's checkpoint command, then starts the
	/// camera move to it. Running past the end of the path fetches the next path. force skips the
	/// finish check.
	/// </summary>
	private void NextPlayerPoint(bool force = false)
    {
		waitingForNextWave = false;

		// Keeps the wave of the point being left, so it can keep fighting while the camera moves.
		if (currentPlayerPoint != null && currentPlayerPoint.enemyWave != null)
		{
			previousWave = currentPlayerPoint.enemyWave;
		}
		if (currentPath == null)
		{
			// GetNextPath sets currentPath and calls back into this method.
			GetNextPath(force);
		}
		else
		{
			if (!force && currentPlayerPoint != null)
			{
				if ((!string.IsNullOrEmpty(currentPlayerPoint.checkpointName) && currentPlayerPoint.checkpointName == "finish")
					|| AllWavesDoneInCurrentLevel())
				{
					this.PlayerFinishedChallenge();
					return;
				}
			}
			bool skippedCutScene = false;
			if (currentPlayerPoint != null)
			{																
				if (goButtonPressed)
				{
					// Searches from the LoopEnd index if one was recorded, else from the current
					// point. The index is not incremented afterwards, so the "Skip" point itself
					// becomes the target.
					int startRealSearchingFrom = loopEndPointNumber != 0 ? loopEndPointNumber : currentPointNumber;
					for (int i = startRealSearchingFrom; i < currentPath.PlayerPoints.Count; i++)
					{
						PlayerPoint pointLook = currentPath.PlayerPoints[i];
						if (pointLook.checkpointName == "Skip")
						{
							skipPointNumber = i;
							break;
						}						
					}					
					
					currentPointNumber = skipPointNumber;					
					skippedCutScene = true;
					goButtonPressed = false;
				}
				else if (currentPlayerPoint.checkpointName == "HideStrips")
				{
					currentPointNumber += 1;

					if (!briefingIsVisible)
					{
						float briefingDelay = 2f;
						Delayed.Call(briefingDelay, delegate
						{
							UIManager.Instance.ShowInGameBriefing();
						});

						briefingIsVisible = true;
					}					
				}
				else if (currentPlayerPoint.checkpointName == "LoopStart")
				{
					loopStartPointNumber = currentPointNumber;					
					currentPointNumber += 1;
				}
				else if (currentPlayerPoint.checkpointName == "LoopEnd")
				{
					loopEndPointNumber = currentPointNumber;
					if (!goButtonPressed) {
						currentPointNumber = loopStartPointNumber;
					}					
				}
				else if (currentPlayerPoint.checkpointName == "EnableCutsceneSkpping")
				{
					Evt.Register("WholeHUDButton.CLICKED", OnSkippingAttemp);
					Evt.Dispatch("WholeHUDButton.ACTIVATE");

					currentPointNumber += 1;									
				}
				else if (!string.IsNullOrEmpty(currentPlayerPoint.checkpointName))
				{
					string[] events = currentPlayerPoint.checkpointName.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
					foreach (string eventStr in events)
					{
						string[] evtWithDelay = eventStr.Split(new char[] { '@' }, StringSplitOptions.RemoveEmptyEntries);
						string delay = null;
						string arg = null;
						string eventName = null;
						if (evtWithDelay.Length > 1)
						{
							delay = evtWithDelay[1];
						}

						string[] evtAndArg = evtWithDelay[0].Split(new char[] { '$' }, StringSplitOptions.RemoveEmptyEntries);
						if (evtAndArg.Length > 1)
						{
							arg = evtAndArg[1];
						}
						eventName = evtAndArg[0];
						if (delay == null)
						{
							if (arg == null)
							{
								Evt.Dispatch(eventName);
							}
							else
							{
								Evt<string>.Dispatch(eventName, arg);
							}
						}
						else
						{
							if (arg == null)
							{
								// Each loop iteration declares its own locals, so every delayed
								// lambda keeps its own name and argument.
								Delayed.Call(float.Parse(delay, CultureInfo.InvariantCulture), () => Evt.Dispatch(eventName), playerWeapon.gameObject);
							}
							else
							{
								Delayed.Call(float.Parse(delay, CultureInfo.InvariantCulture), () => Evt<string>.Dispatch(eventName, arg), playerWeapon.gameObject);
							}
						}
					}
					currentPointNumber += 1;
				}
				else
				{
					currentPointNumber += 1;
				}
			}
			else
			{
				currentPointNumber += 1;
			}
			
			if (currentPointNumber < currentPath.PlayerPoints.Count)
            {
				PlayerPoint prevPlayerPoint = currentPlayerPoint;
				if (prevPlayerPoint != null)
				{
					// Clears arrival on the point being left, so a revisit, as in a loop, waits
					// for the camera again.
					prevPlayerPoint.positionAchieved = false;
				}

				currentPlayerPoint = currentPath.PlayerPoints[currentPointNumber];
				Vector3 pointPosition = currentPlayerPoint.Position + CameraControllerCenterOffset;
				bool nextPointStop = CheckNextPointStop(currentPointNumber);

				// For the first point of a mission there is no previous point, so the distance is
				// 0.
				Vector3 prevControlPoint = prevPlayerPoint != null ? prevPlayerPoint.Position : pointPosition;
				float distanceToPrevPoint;
				distanceToPrevPoint = (pointPosition - prevControlPoint).magnitude;

				// While the previous wave is still fighting, non-cutscene points force rotation
				// and shooting on; cutscene or noBump points force both off. Otherwise the point's
				// own flags stand. These writes persist on the point.
				if (previousWave && !previousWave.IsWaveDone() && !currentPlayerPoint.cutScene)
				{
					currentPlayerPoint.rotationEnabled = true;
					currentPlayerPoint.shootingEnabled = true;
				}
				else if (currentPlayerPoint.cutScene || currentPlayerPoint.noBump)
				{
					currentPlayerPoint.rotationEnabled = false;
					currentPlayerPoint.shootingEnabled = false;
				}

				#region TimeForArrivalCalculation
				// Time is distance / (velocityToNext x multiplier). With 10 units at velocity 5,
				// the time is 2 s. A 180° turn is then 90°/s, above 60, so the time becomes 3 s
				// and the stored velocity becomes 5 x 2 / 3 ≈ 3.33. For zero distance and a
				// nonzero angle, the rate is infinite, so the time is set to angle / 60.
				float timeForArrival = distanceToPrevPoint / (currentPlayerPoint.velocityToNext * (currentPlayerPoint.nativeSpeed ? 1f : MajorSpeedMultiplier));
				float rotAngle = Quaternion.Angle(prevPlayerPoint != null ? prevPlayerPoint.rotation : currentPlayerPoint.rotation, currentPlayerPoint.rotation);
				if (!currentPlayerPoint.dontLimitRotationSpeed && rotAngle / timeForArrival > ANGLE_SPEED_CUT)
				{
					float commonSpeed = timeForArrival;
					timeForArrival = rotAngle / ANGLE_SPEED_CUT;
					currentPlayerPoint.velocityToNext = currentPlayerPoint.velocityToNext * commonSpeed / timeForArrival;
				}

				// Moves shorter than about one frame at 30 fps become instant jumps.
				bool instantMove = timeForArrival < 0.033333335f;
				#endregion TimeForArrivalCalculation

				#region Lambdas

				// The quick jump ignores introPassed. The normal move enables rotation and
				// shooting only after the intro. A camera bump is requested only for cutscene
				// points without noBump.
				Delegate quickNavigationPreparedAction = delegate
				{
					cameraController.NavigateToPointInstantly(pointPosition, currentPlayerPoint.rotation, 
                        currentPlayerPoint.rotationEnabled, currentPlayerPoint.shootingEnabled,
                        currentPlayerPoint.reloadingEnabled,
                        nextPointStop);
                };

                Delegate navigationPreparedAction = delegate
                {
                    cameraController.NavigateToPoint(pointPosition,
                        currentPlayerPoint.rotation,
                        timeForArrival,
                        introPassed && currentPlayerPoint.rotationEnabled,
						introPassed && currentPlayerPoint.shootingEnabled,
                        currentPlayerPoint.reloadingEnabled,
                        nextPointStop,
                        currentPlayerPoint.cutScene && !currentPlayerPoint.noBump,
                        currentPlayerPoint.ease, currentPlayerPoint.rotationEase);
                };

				Delegate navigationToClosePointPreparedAction = delegate
				{
					cameraController.NavigateToClosePoint(pointPosition,
						currentPlayerPoint.rotation,
						currentPlayerPoint.rotationEnabled,
						currentPlayerPoint.shootingEnabled,
						currentPlayerPoint.reloadingEnabled,
						nextPointStop);
				};
				#endregion Lambdas

				if (currentPlayerPoint.waveStartSound)
				{
					WaveStartSound();
				}

				// The first move on a path with a starting point jumps instantly for path index 0
				// or for very short moves. Shooting-range missions also show the briefing at once.
				if (starting)
				{
					starting = false;
					if (currentPathNumber == 0 || instantMove) {
						quickNavigationPreparedAction();
						if (ChallengeBalance.instance.currentMission.missionType == ChallengeMission.Type.shootingRange) {
							UIManager.Instance.ShowInGameBriefing();
						}
					} else {
						navigationPreparedAction();
					}
				}
				else if (instantMove || skippedCutScene)
				{
					quickNavigationPreparedAction();
				}
				else
				{
					navigationPreparedAction();
				}
            }
			else
			{
				GetNextPath(force);
			}
        }
    }

	public bool IsNextLevelAvailable()
	{
		return currentPathNumber + 1 < _paths.Count;
	}

	/// <summary>
	/// Leaves currentPointNumber one before the first startingPoint, so the +1 in NextPlayerPoint
	/// lands on it. A starting point at index 2 gives 1 here. Past the last path, the mission
	/// finishes.
	/// </summary>
	private void GetNextPath(bool force = false)
    {
		currentPointNumber = -1;
		currentPathNumber++;
		if (currentPathNumber < _paths.Count)
		{
			currentPath = _paths[currentPathNumber];
			PopPreviusLevel();

			if (currentPath)
			{
				foreach (PlayerPoint pp in currentPath.PlayerPoints)
				{
					if (pp.startingPoint)
					{
						starting = true;
						break;
					}
					currentPointNumber++;
				}
			}
			
			NextPlayerPoint(force);
		}
		else
		{
			this.PlayerFinishedChallenge();
		}
    }

	/// <summary>
	/// Keeps at most the current level and the one before it. Moving to index 2 removes entry 0
	/// from all three lists and destroys it, and both indices drop by one. With levels A, B, C,
	/// entering C removes A and leaves currentPathNumber at 1, pointing to C.
	/// </summary>
	private void PopPreviusLevel()
	{
        if (currentPathNumber > 1 && currentPathNumber < _paths.Count)
		{
			int removeId = currentPathNumber - 2;
			_paths.RemoveAt(removeId);
			_waves.RemoveAt(removeId);

			GameObject go = levels[removeId];
			levels.RemoveAt(removeId);
			currentPathNumber--;
			basePathNumber--;
			Destroy(go);
		}
	}

	/// <summary>
	/// The parameter is the target index, and currentPlayerPoint is already that same point. A wave
	/// point requests a stop, unless it moves on at once; in that case it stops only while the
	/// previous wave runs. A waiting point without a wave stops while the previous wave runs, or
	/// when it is the last point.
	/// </summary>
	private bool CheckNextPointStop(int currentPointNumber)
	{
		PlayerPoint nextPointCheck = currentPath.PlayerPoints[currentPointNumber];

		if (nextPointCheck.enemyWave)
		{
			if (nextPointCheck.moveToNextPoint)
			{
				if (previousWave && !previousWave.IsWaveDone())
				{
					return true;
				}
				return false;
			}
			return true;
		}
		if (currentPlayerPoint.waitForPreviousWave)
		{
			if (previousWave && !previousWave.IsWaveDone())
			{
				return true;
			}
			return currentPointNumber + 1 < currentPath.PlayerPoints.Count ? false : true;
		}
		return currentPointNumber + 1 < currentPath.PlayerPoints.Count ? false : false;
	}

	/// <summary>
	/// Walks the current path in order. An unfinished wave gives false. A name containing "finish"
	/// gives true and ignores later points, and the end of the path gives true. An out-of-range
	/// path index gives false.
	/// </summary>
	private bool AllWavesDoneInCurrentLevel()
	{
		if (currentPathNumber >= 0 && currentPathNumber < _waves.Count)
		{
			PathContainer curPathWaves = _waves[currentPathNumber];
			PlayerPath path = _paths[currentPathNumber];
			foreach (PlayerPoint point in path.PlayerPoints)
			{
				if (point.enemyWave != null && !point.enemyWave.IsWaveDone())
				{
					return false;
				}
				if (point.checkpointName.Contains("finish"))
				{
					return true;
				}
			}
			return true;
		}
		return false;
	}

	/// <summary>
	/// Marks the current point's wave and the previous wave as force-stopped. It expects
	/// currentPointNumber to be a valid index.
	/// </summary>
	private void ForceFinishEnemyWave()
	{
		if (currentPath.PlayerPoints[currentPointNumber].enemyWave != null)
		{
			currentPath.PlayerPoints[currentPointNumber].enemyWave.ForceStopped = true;
		}
		if (previousWave != null)
		{
			previousWave.ForceStopped = true;
		}
	}

	private void WaveStartSound()
	{
		SoundAsset clip = playerSoundSet.getWaveStartSound();
		if (clip && PlayerSoundsEnabled)
		{
			audioSource.PlayOneShot(clip.clip, clip.volume);
		}
	}

	private bool allowWalkingSound = true;
	/// <summary>
	/// The request is remembered even when walking is disallowed. A walk clip that is already
	/// loaded is not restarted; otherwise a random clip is chosen, since the integer Random.Range
	/// excludes its upper bound.
	/// </summary>
	public void PlayWalkSound()
	{
		shouldPlayWalkingSound = true;
		if (allowWalkingSound)
		{
			bool wasWalkSound = false;
			if (audioSource.clip != null && PlayerSoundsEnabled)
			{
				foreach (AudioClip walkSound in playerSoundSet.walkSounds)
				{
					if (audioSource.clip == walkSound)
					{
						wasWalkSound = true;
						break;
					}
				}
			}

			if (!wasWalkSound && PlayerSoundsEnabled)
			{
				audioSource.clip = playerSoundSet.walkSounds[UnityEngine.Random.Range(0, playerSoundSet.walkSounds.Length)];
				audioSource.Play();
			}
		}
	}

	public void LockCameraOnTarget(Transform target, float maxSpeed = 0.75f)
	{
		cameraController.LockCameraOnTarget(target, maxSpeed);
	}

	/// <summary>
	/// Same clip selection as PlayWalkSound, but without the allowWalkingSound gate.
	/// </summary>
	public void PlayClimbSound()
	{
		bool wasClimbSound = false;

		if (audioSource.clip != null && PlayerSoundsEnabled)
		{
			foreach (AudioClip climbSound in playerSoundSet.climbSounds)
			{
				if (audioSource.clip == climbSound)
				{
					wasClimbSound = true;
					break;
				}
			}
		}

		if (!wasClimbSound && PlayerSoundsEnabled)
		{
			audioSource.clip = playerSoundSet.climbSounds[UnityEngine.Random.Range(0, playerSoundSet.climbSounds.Length)];
			audioSource.Play();
		}
	}

	/// <summary>
	/// Clearing the clip makes the next walk or climb call pick a fresh clip and start it.
	/// </summary>
	public void WalkingFinished()
	{
		shouldPlayWalkingSound = false;
		audioSource.clip = null;
		audioSource.Stop();
	}

	/// <summary>
	/// While one item is active, a new one only restarts the timer; the first item's duration and
	/// key stay in use. Always returns true.
	/// </summary>
	public bool ApplyBulletTime(BulletTimeItem bulletTime)
	{
		if (slowMotion == null)
		{
			slowMotion = bulletTime;
			TimeScaleController.SlowMotionBoost = true;
			slowMotionTimer = 0;
			return true;
		}
		else
		{
			slowMotionTimer = 0;
			return true;
		}
	}

	/// <summary>
	/// The timer advances by deltaTime / 0.25, four times the frame time. A duration of 8 therefore
	/// ends after 2 s of deltaTime. Progress goes out as a fraction on the item's "_timeUpdate"
	/// event. While shooting is disabled the boost is suspended, unless
	/// dontPauseSlowMotionOnCutscenes is set.
	/// </summary>
	private void UpdateSlowMotion()
	{
		if (slowMotion != null)
		{
			if (playerWeapon.ShootingEnabled)
			{
				if (slowMotionTemporalyDisabled)
				{
					ResumeSlowMotion();
				}
				else
				{
					slowMotionTimer += Time.deltaTime / 0.25f;
					Evt<float>.Dispatch(slowMotion.itemKey + "_timeUpdate", slowMotionTimer / slowMotion.duration);
					if (slowMotionTimer >= slowMotion.duration)
					{
						CancelSlowMotion();
					}
				}
			}
			else
			{
				if (!dontPauseSlowMotionOnCutscenes && !slowMotionTemporalyDisabled)
				{
					PauseSlowMotion();
				}
			}
		}
	}

	private void PauseSlowMotion()
	{
		TimeScaleController.SlowMotionBoost = false;
		slowMotionTemporalyDisabled = true;
	}

	private void ResumeSlowMotion()
	{
		TimeScaleController.SlowMotionBoost = true;
		slowMotionTemporalyDisabled = false;
	}

	/// <summary>
	/// Dispatches the item's "_end" event and clears it. Calling it with no active item does
	/// nothing.
	/// </summary>
	public void CancelSlowMotion()
	{
		if (slowMotion != null)
		{
			TimeScaleController.SlowMotionBoost = false;
			Evt.Dispatch(slowMotion.itemKey + "_end");
			slowMotion = null;
		}
	}

	#region Structure
	/// <summary>
	/// Event names dispatched by PlayerSoundsEnabled and by Pause/Resume.
	/// </summary>
	public struct Events
	{
		public const string PLAYER_SOUNDS_ENABLED = "PlayerManager.PLAYER_SOUNDS_ENABLED";
		public const string MISSION_PAUSED = "PlayerManager.MISSION_PAUSED";
	}

	/// <summary>
	/// Parameterless delegate type used by the navigation lambdas in NextPlayerPoint. Inside this
	/// class, the name hides System.Delegate.
	/// </summary>
	private delegate void Delegate();
	#endregion

    /// <summary>
    /// Added to point positions for camera moves, and negated for the camera owner's children in
    /// Start.
    /// </summary>
    public Vector3 CameraControllerCenterOffset = new Vector3(0, 1, 0);

	#region UsefulGameObjectForDesigners
	/// <summary>
	/// Objects switched off or on when swipe controls are forced, through their UIPanel if they
	/// have one, else by activation.
	/// </summary>
	public List<GameObject> gyroSpecificObjects = new List<GameObject>();
	public List<GameObject> swipeSpecificObjects = new List<GameObject>();
	#endregion
}
