/*
 * Drives a first-person camera in Unity. It moves the camera between points with ActionManager
 * sequences or LeanTween, and each frame turns either the gyroscope reading or the touch drag
 * collected since the last frame into a rotation, then adds recoil and shake offsets on top. Gyro
 * readings pass through calibration and reference rotations, a 15-entry sample buffer and
 * UpdateCommon, which holds yaw inside a window around baseRotation.y. currentLocalRotation and
 * currentPosition hold the pose before offsets, and Update writes them to the transform while
 * rotation is enabled. Navigation toggles the rotation, shooting and reloading flags, and arrival
 * or resetAllGyro re-anchors the gyro to the current heading. CacheValues must run after
 * baseRotation.y changes.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityHelpers;
using LitJson;
using CodeStage.AntiCheat.ObscuredTypes;

public class CameraController : MonoBehaviour {
    /// <summary>
    /// Number of entries in rotationSamples; ResetRotationSamples always refills exactly this many,
    /// so the buffer stays at 15.
    /// </summary>
    private const int rotationSamplesBufferSize = 15;

    /// <summary>
    /// Event names used with EvtBase; STOP_PLAYER_MOVEMENT is registered in Awake to StopPlayer,
    /// which sets playerDead.
    /// </summary>
    public struct Events{
		public const string STOP_PLAYER_MOVEMENT 	    = "CameraController.StopPlayer";
	}

    /// <summary>
    /// GYRO sends Update down the gyroscope path; any other value uses touch drag. The
    /// "controlsTypeChanged" event refreshes it from UserPreferences.
    /// </summary>
    public ControlsType currentControlsType;

    /// <summary>
    /// Set while a tweened move runs and cleared in playerPointReached; NavigateToPointInstantly
    /// sets and clears it within one call.
    /// </summary>
    public bool currentlyNavigating = false;
    /// <summary>
    /// When true, arrival turns rotation, shooting and reloading back on and hides the wait
    /// notification.
    /// </summary>
    public bool stopAfterNavigation = false;
    /// <summary>
    /// Stops navigation calls and all per-frame rotation in Update. Set by playerDies and
    /// StopPlayer, cleared by setPlayerAlive.
    /// </summary>
    public bool playerDead;

    public GameObject playerWeapon;
    /// <summary>
    /// Filled in lazily from playerWeapon by UpdateWeapon when it is still null.
    /// </summary>
    public PlayerWeapon playerWeaponComponent;

    private bool cameraControllEnabled = true;

    /// <summary>
    /// True means Update writes currentLocalRotation to the transform; false means tweens own the
    /// transform and Update copies it back into the stored pose.
    /// </summary>
    public bool playerRotationEnabled = true;

    /// <summary>
    /// The y value is the centre of the allowed yaw window and rotationYRange is its half-width in
    /// degrees; with the defaults 200 and 70 the window is 130 to 270.
    /// </summary>
    public Vector3 baseRotation = new Vector3 (0.0f, 200.0f, 0.0f);
    public float rotationYRange = 70;

    public const float defaultDuration = 2.5f;
    /// <summary>
    /// Set by NavigateToPoint and read by moveToPosition and rotateToRotation as the tween length
    /// in seconds.
    /// </summary>
    public float currentDuration = defaultDuration;

    public UISmoothShowAndHide waitNotification;

    private bool isLockingOnTarget;
    private Transform lockOnTarget;
    private float lockOnTargetCameraSpeed;

    /// <summary>
    /// Base device orientation; only the four model codes checked in Awake set both to 90 degrees
    /// about X, and ResetBaseOrientation copies baseIdentity into baseOrientation.
    /// </summary>
    Quaternion baseIdentity = Quaternion.Euler(0, 0, 0);
	Quaternion baseOrientation = Quaternion.Euler(0, 0, 0);

    /// <summary>
    /// cameraBase is a yaw-only rotation placed before the gyro reading, and calibration is the
    /// device heading captured at the last reset; RecalculateReferenceRotation combines calibration
    /// with baseOrientation.
    /// </summary>
    Quaternion cameraBase = Quaternion.identity;
    Quaternion calibration = Quaternion.identity;

    /// <summary>
    /// baseOrientationRotationFix keeps its identity value throughout this class; referanceRotation
    /// is rebuilt only by RecalculateReferenceRotation.
    /// </summary>
    Quaternion baseOrientationRotationFix = Quaternion.identity;
    Quaternion referanceRotation = Quaternion.identity;

    /// <summary>
    /// Gyro set-up in Update keeps retrying until the first reading whose x, y or z is non-zero.
    /// </summary>
    bool firstUpdate = true;
    /// <summary>
    /// Scales pitch, and on the Unity-gyro path also the yaw's distance from baseRotation.y.
    /// </summary>
    public float sensitivity = 1f;
    bool gyroUsed = true;

    Quaternion lastUsedGyro = Quaternion.identity;
    Quaternion gyroOffset = Quaternion.identity;

    public GameObject PlayerBody;
    bool setGyroUsed = true;

    /// <summary>
    /// Evaluates the PlayerManager curve at drag magnitude divided by 100 and scales it by the user
    /// setting; a drag of length 50 samples the curve at 0.5, and a curve value of 1 with setting
    /// 0.4 gives 0.4.
    /// </summary>
    private float SwipeSensitvity{
        get{
            return UnityHelpers.MonoSingleton<PlayerManager>.instance.SensitivityCurve.Evaluate(dragAmount.magnitude/100f) * _swipeSensitivity;
        }
    }

    /// <summary>
    /// Updated only when the device reports one of the two landscape values, so other orientations
    /// keep the last side. It flips the sign of the vertical offset and adds a 180 degree roll in
    /// UpdateCommon.
    /// </summary>
    private bool lastOrientationRight;
    private float oldBaseRotationY = 0f;
    /// <summary>
    /// Static, so one detection result is shared by every instance; Update calls DetectBehavior
    /// while it holds NotSet.
    /// </summary>
    public static CameraBehavior _cameraBehavior;

    #region Gyro

    /// <summary>
    /// Index 0 is the newest sample and the last index the oldest.
    /// </summary>
    private List<Vector3> rotationSamples = new List<Vector3>();

    #endregion

    /// <summary>
    /// Yaw inserted between cameraBase and the gyro reading. resetAllGyro sets it so that the
    /// current device heading gives the current camera yaw, and UpdateCommon shifts it whenever yaw
    /// leaves the window.
    /// </summary>
    private float angleOffset;

    private bool walkingSoundEnabled = true;

    /// <summary>
    /// Swipe target from the previous drag frame; UpdateDrag blends it with the new target.
    /// </summary>
    private Quaternion previousTargetRotation = Quaternion.identity;

    /// <summary>
    /// Collected by AddDrag, used and zeroed by UpdateDrag once per frame, and also cleared on
    /// arrival and on revive.
    /// </summary>
    private Vector2 dragAmount = Vector2.zero;

    private const float lowPassFilterFactor = 0.4f;

    /// <summary>
    /// Camera pose without recoil or shake; Update builds the transform from these values each
    /// frame while rotation is enabled.
    /// </summary>
    private Quaternion currentLocalRotation;
    private Vector3 currentPosition;
    private CameraRecoil cameraRecoil;
    private CameraShaker cameraShaker;
    /// <summary>
    /// currentLocalRotation from the previous frame, used to measure angular motion for the recoil
    /// aiming value.
    /// </summary>
    private Quaternion lastRotation;
    /// <summary>
    /// Nesting counter: each LockUserControlls call needs a matching UnlockUserControlls, because
    /// Update returns early while it is non-zero.
    /// </summary>
    public int locked = 0;
    private Transform gameObjectTransform;

    #region Caching Values
    /// <summary>
    /// World rotation saved in playerDies and tweened back to in revivePlayer.
    /// </summary>
    private Quaternion onDeadRotation = Quaternion.identity;
    /// <summary>
    /// Filled by CacheValues as twice the range, the window edges and 180 plus the range; the
    /// defaults give 140, 130, 270 and 250. They stay zero until CacheValues first runs, and
    /// UpdateCommon then takes none of its window branches.
    /// </summary>
    private float rotationYRangeDouble = 0f;
    private float minAngle;
    private float maxAngle;
    private float leftAngle;
    private Vector2 _cachedZero = Vector2.zero;
    private Vector3 _cachedEuler = Vector3.zero;
    #endregion

    private AnimationStateController animationController;

    private bool shouldPlayWalkingSound;

    /// <summary>
    /// True only on devices whose model string contains one of the four codes in Awake; the
    /// attitude then comes from Input.gyro instead of OpenDiveController.
    /// </summary>
    private bool useUnityGyro = false;

    private float _swipeSensitivity = 0.4f;
    private CameraZoomController cameraZoomController;

    public CameraZoomController CameraZoomController{
        get{
            return cameraZoomController;
        }
    }

    /// <summary>
    /// Fetched lazily from this GameObject by Update or GetGyroQuaternion.
    /// </summary>
    private OpenDiveController androidDiveController;

    /// <summary>
    /// Restores the volume (default 1), loads the control preferences, registers the event handlers
    /// and places the camera at baseRotation. ForceGyro and ForceCompass run it again.
    /// </summary>
    public virtual void Awake() {
        AudioListener.volume = ObscuredPrefs.GetFloat("volume", 1);
		currentControlsType = UserPreferences.currentControlsType;
        _swipeSensitivity = UserPreferences.SwipeSensitivity;

        EvtBase<EvtDelegate>.Register("controlsTypeChanged", UpdateControlsType);
        EvtBase<EvtDelegate<float>>.Register("swipeSensitivityChanged", SwipeSensitivityChanged);
        EvtBase<EvtDelegate>.Register(Events.STOP_PLAYER_MOVEMENT, StopPlayer);

        // The world rotation is set first and the local rotation read afterwards, so a rotated
        // parent is already taken into account in currentLocalRotation.
        transform.rotation = Quaternion.Euler (baseRotation);
        currentLocalRotation = transform.localRotation;
        gameObjectTransform = gameObject.transform;
		swipeTargetRotation = gameObjectTransform.localRotation;
        isLockingOnTarget = false;
        lockOnTarget = null;
        lockOnTargetCameraSpeed = 0f;

        DDebug.Log("Before SensorAndroid.startGyro()", LogTags.defaultTag);

        DDebug.Log("Sensor android enabled", LogTags.defaultTag);

        // These device models read Input.gyro directly, with a 90 degree X base orientation.
        if (SystemInfo.deviceModel.Contains("KFAP") || SystemInfo.deviceModel.Contains("KFTH") || SystemInfo.deviceModel.Contains("KFJW") || SystemInfo.deviceModel.Contains("KFTT")) {
            useUnityGyro = true;
            Input.gyro.enabled = true;
            Input.compass.enabled = true;
            baseIdentity = Quaternion.Euler(90, 0, 0);
            baseOrientation = Quaternion.Euler(90, 0, 0);
            DDebug.Log("DETECTED KINDLE FIRE DEVICE, ENABLING NORMAL GYRO", LogTags.defaultTag);
        }

        // Records which landscape side the device starts on; any other orientation keeps false.
        if( Input.deviceOrientation == DeviceOrientation.LandscapeRight) {
            lastOrientationRight = true;
        }else if(Input.deviceOrientation == DeviceOrientation.LandscapeLeft){
            lastOrientationRight = false;
        }

        EvtBase<EvtDelegate>.Register("PlayerWeapon.MakeWeaponsAndHandVisible", SwitchWalkingSoundsOn);
		EvtBase<EvtDelegate>.Register("PlayerWeapon.MakeWeaponsAndHandInvisible", SwitchWalkingSoundsOff);
    }

    /// <summary>
    /// Mutes the AudioSource on this GameObject; ResumeSounds undoes it.
    /// </summary>
    public void PauseSounds() {
        GetComponent<AudioSource>().mute = true;
    }

    public void ResumeSounds() {
        GetComponent<AudioSource>().mute = false;
    }

    /// <summary>
    /// Removes each of the five handlers registered in Awake.
    /// </summary>
    void OnDestroy(){
        EvtBase<EvtDelegate>.Unregister("controlsTypeChanged", UpdateControlsType);
		EvtBase<EvtDelegate<float>>.Unregister("swipeSensitivityChanged", SwipeSensitivityChanged);
		EvtBase<EvtDelegate>.Unregister("PlayerWeapon.MakeWeaponsAndHandVisible", SwitchWalkingSoundsOn);
		EvtBase<EvtDelegate>.Unregister("PlayerWeapon.MakeWeaponsAndHandInvisible", SwitchWalkingSoundsOff);
        EvtBase<EvtDelegate>.Unregister(Events.STOP_PLAYER_MOVEMENT, StopPlayer);
	}

	void UpdateControlsType(){
		currentControlsType = UserPreferences.currentControlsType;
	}

	private void SwipeSensitivityChanged(float value){
        _swipeSensitivity = value;
	}

    /// <summary>
    /// Fills the buffer with 15 copies of one rotation, so SmoothedRotation sees no older history.
    /// </summary>
    private void ResetRotationSamples(Vector3 rotation) {
        rotationSamples.Clear();
        for (int x = 0; x < rotationSamplesBufferSize; x++) {
            rotationSamples.Add(rotation);
        }
    }

    /// <summary>
    /// Returns a weighted average when zoomed with a sniper rifle, otherwise the newest sample
    /// unchanged.
    /// </summary>
    private Quaternion SmoothedRotation() {

        if(playerWeaponComponent.IsInZoomMode && playerWeaponComponent.CurrentWeapon.category == GearItem.GearItemCategory.SNIPER_RIFLE){
            float newX = 0;
            float newY = 0;
            float newZ = 0;
            float divider = 0;
            int count = 0;
            foreach (Vector3 sample in rotationSamples) {
                // The sample at index k gets weight 1/(k/2+1), so 1, 0.667, 0.5 and so on, adding
                // up to about 4.76 over 15 entries. Because UpdateCommon refills the buffer with
                // its last output, the result is about 0.21 of the new sample plus 0.79 of the
                // previous output.
                float mul = (1.0f / (((float)count / 2) + 1));
                newX += sample.x * mul;
                newY += sample.y * mul;
                newZ += sample.z * mul;
                count++;
                divider += mul;
            }

            // Dividing by the sum of the weights turns the weighted sum into a weighted mean.
            newX /= divider;
            newY /= divider;
            newZ /= divider;

            return Quaternion.Euler(newX, newY, newZ);
        }else{
            Vector3 newestRotation = rotationSamples[0];
            return Quaternion.Euler(newestRotation.x, rotationSamples[0].y, rotationSamples[0].z);
        }
    }

    /// <summary>
    /// Unwraps each axis of the new sample against the newest one so that averages work across 0
    /// and 360. For example, newest y 359 and new y 1 differ by 358, so y becomes 361 and the mean
    /// of the two is 360.
    /// </summary>
    private void AddRotationSample(Vector3 sample) {
        // An empty or short buffer is first filled with the incoming sample.
        if (rotationSamples.Count < rotationSamplesBufferSize) {
            ResetRotationSamples(sample);
        }

        if (((sample.x - rotationSamples[0].x) > 180f)) {
            sample.x -= 360f;
        } else if (((rotationSamples[0].x - sample.x) > 180f)) {
            sample.x += 360f;
        }

        if (((sample.y - rotationSamples[0].y) > 180f)) {
            sample.y -= 360f;
        } else if (((rotationSamples[0].y - sample.y) > 180f)) {
            sample.y += 360f;
        }

        if (((sample.z - rotationSamples[0].z) > 180f)) {
            sample.z -= 360f;
        } else if (((rotationSamples[0].z - sample.z) > 180f)) {
            sample.z += 360f;
        }

        // With 15 entries the insert index is 0, so the new sample goes to the front and the
        // oldest is removed from the end.
        rotationSamples.Insert(rotationSamples.Count - rotationSamplesBufferSize, sample);
        rotationSamples.RemoveAt(rotationSamples.Count - 1);
    }

	/// <summary>
	/// Picks AndroidGyro when OpenDiveController reports a gyro and forceSwipe is false, otherwise
	/// AndroidCompass if there is an accelerometer, otherwise RequirementsNotMet. Only the two gyro
	/// cases make Update call UpdateGyro.
	/// </summary>
	public static void DetectBehavior(bool forceSwipe = false) {
        if(OpenDiveController.IsGyroAvailable() && !forceSwipe){
            DDebug.Log("Android Gyro", LogTags.defaultTag);
			_cameraBehavior = CameraBehavior.AndroidGyro;
        }else if(SystemInfo.supportsAccelerometer){
            DDebug.Log("Android Accelerometer", LogTags.defaultTag);
            _cameraBehavior = CameraBehavior.AndroidCompass;
        }else{
            DDebug.Log("Gyro or accelerometer not available", LogTags.defaultTag);
            _cameraBehavior = CameraBehavior.RequirementsNotMet;
        }
    }

    /// <summary>
    /// The getter reads false when there is no weapon component; the setter needs
    /// playerWeaponComponent assigned, and turning shooting off also leaves zoom mode.
    /// </summary>
    public bool playerShootingEnabled {
        get {
            return playerWeaponComponent != null && playerWeaponComponent.ShootingEnabled;
        }
        set {
            playerWeaponComponent.ShootingEnabled = value;
            if( value == false && playerWeaponComponent.IsInZoomMode == true){
                playerWeaponComponent.SetZoomMode( false );
            }
        }
    }

    /// <summary>
    /// The setter does nothing when there is no weapon component.
    /// </summary>
    public bool playerReloadingEnabled {
        get {
            return playerWeaponComponent != null && playerWeaponComponent.RelaodingEanabled;
        }
        set {
            if(playerWeaponComponent !=null){
                playerWeaponComponent.RelaodingEanabled = value;
            }
        }
    }

	/// <summary>
	/// Navigates to the point instantly.
	/// </summary>
	/// <param name="point">Point.</param>
	/// <param name="rotation">Rotation.</param>
	/// <param name="rotationEnabled">If set to <c>true</c> rotation enabled.</param>
	/// <param name="shootingEnabled">If set to <c>true</c> shooting enabled.</param>
	/// <param name="reloadingEnabled">If set to <c>true</c> reloading enabled.</param>
	/// <param name="stoppingAfterNavigation">If set to <c>true</c> stopping after navigation.</param>
	public void NavigateToPointInstantly(Vector3 point, Quaternion rotation, bool rotationEnabled = false,
        bool shootingEnabled = false, bool reloadingEnabled = false, bool stoppingAfterNavigation = false) {

        if (playerDead) {
            DDebug.LogError("Player dead and trying to navigate!", LogTags.defaultTag);
            return;
        }

        // Sets the flags for this navigation before moving, so setters such as
        // playerShootingEnabled act on the weapon right away.
        currentlyNavigating = true;
        playerRotationEnabled = rotationEnabled;
        playerShootingEnabled = shootingEnabled;
        playerReloadingEnabled = reloadingEnabled;
        stopAfterNavigation = stoppingAfterNavigation;

        oldBaseRotationY = baseRotation.y;

        // The stored pose is written together with the transform so the next Update does not snap
        // the camera back to the old pose.
        transform.position = currentPosition = point;
        transform.rotation = currentLocalRotation = rotation;
        // Re-centres the yaw window on the new heading; CacheValues must follow so UpdateCommon
        // uses the new edges.
        baseRotation.y = rotation.eulerAngles.y;
        CacheValues();

        currentlyNavigating = false;

        // A stopping navigation gives control back at once; otherwise the wait notification shows
        // while shooting is off.
        if (stopAfterNavigation) {
            playerRotationEnabled = true;
            playerShootingEnabled = true;
            playerReloadingEnabled = true;

            if (waitNotification != null) {
                waitNotification.Hide();
            }
        } else {
            if (!shootingEnabled && waitNotification != null) {
                waitNotification.Show();
            }
        }

        // Re-anchors the gyro so the device's current heading maps to the new camera yaw.
        resetAllGyro();
        playerWeaponComponent.ShootStop();
    }

    /// <summary>
    /// Navigates to a close point.
    /// </summary>
    /// <param name="point">Point.</param>
    /// <param name="rotation">Rotation.</param>
    /// <param name="rotationEnabled">If set to <c>true</c> rotation enabled.</param>
    /// <param name="shootingEnabled">If set to <c>true</c> shooting enabled.</param>
    /// <param name="reloadingEnabled">If set to <c>true</c> reloading enabled.</param>
    /// <param name="stoppingAfterNavigation">If set to <c>true</c> stopping after navigation.</param>
    public void NavigateToClosePoint(Vector3 point, Quaternion rotation, bool rotationEnabled = false,
        bool shootingEnabled = false, bool reloadingEnabled = false, bool stoppingAfterNavigation = false) {

        // Uses the same flag and notification handling as NavigateToPointInstantly, but keeps the
        // position, rotation and gyro anchor as they are.
        if (playerDead) {
            DDebug.LogError("Player dead and trying to navigate!", LogTags.defaultTag);
            return;
        }

        currentlyNavigating = true;
        playerRotationEnabled = rotationEnabled;
        playerShootingEnabled = shootingEnabled;
        playerReloadingEnabled = reloadingEnabled;
        stopAfterNavigation = stoppingAfterNavigation;
        currentlyNavigating = false;

        if (stopAfterNavigation) {
            playerRotationEnabled = true;
            playerShootingEnabled = true;
            playerReloadingEnabled = true;

            if (waitNotification != null) {
                waitNotification.Hide();
            }
        } else {
            if (!shootingEnabled && waitNotification != null) {
                waitNotification.Show();
            }
        }

        playerWeaponComponent.ShootStop();
    }

	public void HideWait(){
		if (waitNotification != null) {
			waitNotification.Hide();
		}
	}

	public void ShowWait(){
		if (waitNotification != null) {
			waitNotification.Show();
		}
	}

	public void CancelNavigation(){
		// Stops both kinds of movement on this GameObject, the ActionManager actions and the
		// LeanTween tweens.
		ActionManager.AbortTarget(gameObject);
		LeanTween.cancel(gameObject);
	}

	public void NavigateToPoint(Vector3 point, Quaternion rotation, float duration = 2.5f, bool rotationEnabled = false,
        bool shootingEnabled = false, bool reloadingEnabled = false, bool stoppingAfterNavigation = false, bool forceStateIdle = false, LeanTweenType ease = LeanTweenType.notUsed, LeanTweenType rotationEase = LeanTweenType.notUsed) {

        // Stored before the dead check, so even a call that is turned away changes
        // currentDuration.
        currentDuration = duration;

        if (playerDead) {
            DDebug.LogError("Player dead and trying to navigate!", LogTags.defaultTag);
            return;
        }

        // The wait notification is shown during a walk with shooting off and hidden when shooting
        // stays on.
        if (waitNotification != null) {
            if (!shootingEnabled) {
                waitNotification.Show();
            }else {
                waitNotification.Hide();
            }
        }

        currentlyNavigating = true;
        playerRotationEnabled = rotationEnabled;
        playerShootingEnabled = shootingEnabled;
        playerReloadingEnabled = reloadingEnabled;
        stopAfterNavigation = stoppingAfterNavigation;

        oldBaseRotationY = baseRotation.y;

        // The weapon takes its walking pose unless shooting is enabled or forceStateIdle asks for
        // idle.
        if (playerWeaponComponent != null) {
            if (!shootingEnabled && !forceStateIdle) {
                playerWeaponComponent.WalkWithWeapon();
            } else {
                playerWeaponComponent.SetIdle();
            }
        }
        moveToPosition(point, ease);

        // The target rotation is applied only when the player cannot rotate; with rotation
        // enabled, baseRotation and the window stay unchanged.
        if (!rotationEnabled) {
            rotateToRotation(rotation.eulerAngles, rotationEase);
            playerWeaponComponent.ShootStop();
        }
    }

    /// <summary>
    /// Without an ease, an ActionManager MoveTo is chained with a Call to playerPointReached; with
    /// one, LeanTween.move calls it on completion. Both keep currentPosition equal to the tweened
    /// position, because Update writes currentPosition to the transform while rotation is enabled.
    /// </summary>
    public void moveToPosition(Vector3 position, LeanTweenType ease) {
        if (walkingSoundEnabled) {
            PlayerManager.instance.PlayWalkSound();
        }

        shouldPlayWalkingSound = true;

        if(ease == LeanTweenType.notUsed){
            MoveTo moveTo = new MoveTo(position, currentDuration );
            moveTo.onUpdate = delegate {
                currentPosition = transform.position;
            };
            Sequence sequence = new Sequence(moveTo, new Call(playerPointReached));
            sequence.Start(gameObject);
        }else{
            LTDescr moveLTD = LeanTween.move(gameObject, position, currentDuration);
            moveLTD.onUpdateVector3 = delegate (Vector3 pos) {
                currentPosition = pos;
            };
            moveLTD.onComplete = playerPointReached;
        }
    }

    /// <summary>
    /// The tween runs only while player rotation is off, but baseRotation.y is always set to the
    /// target yaw and the window re-cached.
    /// </summary>
    public void rotateToRotation(Vector3 rotation, LeanTweenType rotationEase) {
        if (!playerRotationEnabled) {
            if(rotationEase == LeanTweenType.notUsed){
                new RotateQuaternionSpherically(Quaternion.Euler(rotation), currentDuration, false ).Start(gameObject);
            }else{
                LTDescr rotationLTD = LeanTween.rotate(gameObject, rotation, currentDuration);
            }
        }
        baseRotation.y = rotation.y;
        CacheValues();
    }

    /// <summary>
    /// Sets the window centre and refreshes the cached edges.
    /// </summary>
    private void baseRotationYSet(float rotation) {
        baseRotation.y = rotation;
        CacheValues();
    }

    private void UpdateWeapon() {
        // The bool cast uses Unity's object test, which is false for a missing or destroyed
        // GameObject.
        if (playerWeaponComponent == null && (bool)playerWeapon) {
            playerWeaponComponent = playerWeapon.GetComponent<PlayerWeapon>();
        }
    }

    /// <summary>
    /// Caches the recoil, shake and zoom components that Update and UpdateDrag use. Without
    /// PlayerBody the animation lookup is skipped; when an AnimationStateController is found, the
    /// weapon must already be assigned for SetIdle.
    /// </summary>
    private void Start() {
        cameraRecoil = GetComponent<CameraRecoil>();
        cameraShaker = GetComponent<CameraShaker>();
        cameraZoomController = GetComponentInChildren<CameraZoomController>();
        if (PlayerBody == null) {
            return;
        }
        animationController = PlayerBody.GetComponent<AnimationStateController>();
        if (animationController != null) {
            playerWeaponComponent.SetIdle();
        }
    }

    /// <summary>
    /// Returns identity when controls are not GYRO and no dive controller is cached yet, or when
    /// the lookup fails. Identity has x, y and z all zero, so Update's first-frame set-up keeps
    /// waiting.
    /// </summary>
    private Quaternion GetGyroQuaternion() {
        if (useUnityGyro) {
            return Input.gyro.attitude;
        }
        if (androidDiveController == null) {
            if (currentControlsType == ControlsType.GYRO) {
                androidDiveController = gameObject.GetComponent<OpenDiveController>();
                if (androidDiveController == null) { 
                    DDebug.LogError("Android dive controller is still null, exiting", LogTags.defaultTag);
                    return Quaternion.identity;
                }
            } else {
                return Quaternion.identity;
            }
        }
        return androidDiveController.GetRotation();
    }

    private void Update() {
        if (isLockingOnTarget) {
            // MoveTowards steps the forward vector by at most speed times deltaTime toward the
            // target direction; the result is copied into currentLocalRotation so normal control
            // resumes from it once the lock ends.
            transform.forward = Vector3.MoveTowards(transform.forward, (lockOnTarget.position - transform.position).normalized, lockOnTargetCameraSpeed * Time.deltaTime);
            currentLocalRotation = transform.localRotation;
            return;
        }

        // On the dive-controller path, the landscape side is tracked every frame and the
        // controller is enabled on first lookup; without one the frame ends here.
        if (!useUnityGyro) {
            if( Input.deviceOrientation == DeviceOrientation.LandscapeRight) {
                lastOrientationRight = true;
            }else if(Input.deviceOrientation == DeviceOrientation.LandscapeLeft){
                lastOrientationRight = false;
            }

            if (androidDiveController == null) {
                androidDiveController = gameObject.GetComponent<OpenDiveController>();
                if (androidDiveController == null) {
                    DDebug.LogError("Android dive controller is still null, exiting", LogTags.defaultTag);
                    return;
                }else{
                    androidDiveController.enabled = true;
                }
            }
        }

        // One-time gyro set-up, in this order: base orientation, horizontal calibration, camera
        // base, then the reference rotation built from the first two. angleOffset is then taken
        // from the converted reading.
        if (firstUpdate && currentControlsType == ControlsType.GYRO) {
            if (GetGyroQuaternion().x != 0 || GetGyroQuaternion().y != 0 || GetGyroQuaternion().z != 0) {
                lastUsedGyro = GetGyroQuaternion( );
                ResetBaseOrientation();
                UpdateCalibration(true);
                UpdateCameraBaseRotation(true);
                RecalculateReferenceRotation();
                angleOffset = ConvertRotation(referanceRotation * GetGyroQuaternion( )).eulerAngles.y;

                DDebug.Log("startingAngleOffset " + angleOffset, LogTags.defaultTag);

                CacheValues();
                firstUpdate = false;
            }
            // Runs on each GYRO frame until the set-up above succeeds.
            UpdateWeapon();
        }
        // While dead or locked, no rotation, recoil tracking or transform write happens here,
        // though tweens can still move the transform.
        if (playerDead || locked != 0) {
            return;
        }
        if (currentControlsType == ControlsType.GYRO) {
            if (playerRotationEnabled) {
                switch (_cameraBehavior){
                    case CameraBehavior.NotSet:
                        // Detection runs on the first gyro frame with rotation enabled; the
                        // behaviour it picks takes effect from the next frame.
                        DetectBehavior(false);
                        break;
                    case CameraBehavior.RequirementsNotMet:
                        break;
                    case CameraBehavior.IOSGyro:
                        UpdateGyro();
                        break;
                    case CameraBehavior.AndroidGyro:
                        UpdateGyro();
                        break;
                    case CameraBehavior.AndroidGyroCompass:
                        break;
                    case CameraBehavior.AndroidCompass:
                        break;
                    default:
                        break;
                }
            }
        } else {
            UpdateDrag();
        }
        
	    // Pitch and yaw above 180 are wrapped to negative values, the roll of the difference is
	    // dropped, and its length times deltaTime times movementIncreaseFactor is added, clamped
	    // to 0 to 1. A 2 degree change at deltaTime 0.016 with factor 1 adds 0.032.
	    Vector3 euler = currentLocalRotation.eulerAngles;
	    Vector3 euler2 = lastRotation.eulerAngles;
	    if (euler.x > 180f) {
	        euler.x -= 360f;
	    }
	    if (euler.y > 180f) {
	        euler.y -= 360f;
	    }
	    if (euler2.x > 180f) {
	        euler2.x -= 360f;
	    }
	    if (euler2.y > 180f) {
	        euler2.y -= 360f;
	    }
	    Vector3 euler3 = euler2 - euler;
	    euler3.z = 0;
	    cameraRecoil.AimingUpgradeSet.Movement = Mathf.Clamp01(cameraRecoil.AimingUpgradeSet.Movement + euler3.magnitude * Time.deltaTime * cameraRecoil.movementIncreaseFactor);
	    lastRotation = currentLocalRotation;

        if (playerRotationEnabled) {
            // Shake and recoil are added to the stored pose only on the transform, so they never
            // accumulate in currentLocalRotation.
            Vector3 combinedEularAngle = currentLocalRotation.eulerAngles + cameraShaker.ShakeRotationOffset;
            combinedEularAngle.x += cameraRecoil.RotationOffset.x;
            combinedEularAngle.y += cameraRecoil.RotationOffset.y;
            
            transform.localRotation = Quaternion.Euler(combinedEularAngle);
            transform.position = currentPosition + cameraRecoil.PositionOffset;
        	// Recoil is applied to the world position, then shake is added in local space.
        	transform.localPosition = transform.localPosition + cameraShaker.ShakePositionOffset;

            float rot2 = transform.localEulerAngles.x;

            if (rot2 > 180){
                rot2 -= 360;
            }

            // Pitch is clamped to -45 to 60 and roll zeroed on the transform only; for example 300
            // becomes -60 and then -45. The stored pose may lie outside this range.
            rot2 = Mathf.Clamp(rot2, -45, 60);
            transform.localEulerAngles = new Vector3(rot2, transform.eulerAngles.y, 0);
        } else {
            // Tweens own the transform here, so the stored pose follows it and rotation later
            // continues from where the tween ended.
            currentPosition = transform.position;
            currentLocalRotation = transform.rotation;
        }
    }

    #region Touch

    private Quaternion swipeTargetRotation;
    private Quaternion lerpedRotation;

    private bool noDrag = true;
    private float yRotationProgress = 0.5f;
    private float xRotationProgress = 0.5f;

    public float swipeLerp = 50f;

    /// <summary>
    /// Scales the drag by the curve sensitivity divided by FovToZoomRounded of the current field of
    /// view. The base angle is the transform minus recoil and shake; horizontal drag adds yaw and
    /// vertical drag lowers pitch. A drag of (10, 0) with factor 0.4 and divisor 1 turns the camera
    /// 4 degrees.
    /// </summary>
    private void UpdateDrag() {
        if (dragAmount != _cachedZero) {
            // SwipeSensitvity reads dragAmount before the multiplication, so the curve sees the
            // raw drag.
            dragAmount *= SwipeSensitvity / WeaponItem.FovToZoomRounded(cameraZoomController.Camera().fieldOfView);
            _cachedEuler = transform.rotation.eulerAngles - new Vector3(cameraRecoil.RotationOffset.x, cameraRecoil.RotationOffset.y, 0f) - cameraShaker.ShakeRotationOffset;
            swipeTargetRotation = Quaternion.Euler(_cachedEuler.x - dragAmount.y, _cachedEuler.y + dragAmount.x, _cachedEuler.z);
            // On the first frame of a drag, previous equals target, so the blend returns the
            // target exactly; on later frames it lands halfway.
            if (noDrag){
                previousTargetRotation = swipeTargetRotation;
                noDrag = false;
            }
            lerpedRotation = Quaternion.Lerp(previousTargetRotation, swipeTargetRotation, 0.5f);
            UpdateCommon(lerpedRotation);
            dragAmount = _cachedZero;
            previousTargetRotation = swipeTargetRotation;
        }else{
            noDrag = true;
        }
    }

	#endregion

    /// <summary>
    /// Shooting state is read before stopAfterNavigation can re-enable it; the gyro is re-anchored
    /// only if shooting was off on arrival. Drag collected during the walk is discarded.
    /// </summary>
    private void playerPointReached() {
        bool disableStentiveNotification = true;
        if (playerShootingEnabled) {
            disableStentiveNotification = false;
        }

        currentlyNavigating = false;
        if (stopAfterNavigation) {
            playerRotationEnabled = true;
            playerShootingEnabled = true;
            playerReloadingEnabled = true;

            if (waitNotification != null) {
                waitNotification.Hide();
            }
            PlayerManager.instance.WalkingFinished();
            shouldPlayWalkingSound = false;

            if (playerWeaponComponent != null) {
                playerWeaponComponent.SetIdle();
            }
        }

		if( disableStentiveNotification ){
            resetAllGyro();
        }

        dragAmount = Vector2.zero;
    }

    /// <summary>
    /// Turns the current camera yaw into the new centre: cameraBase gets that yaw, calibration and
    /// reference are rebuilt from the device's current heading, and angleOffset closes the
    /// remaining gap. If current yaw is 200 and the composed gyro yaw is 230, the offset is -30.
    /// </summary>
    private void resetAllGyro() {
        oldBaseRotationY = baseRotation.y;
        Vector3 euler = currentLocalRotation.eulerAngles;
        SetCameraBaseRotation(euler.y);
        UpdateCalibration(true);
        RecalculateReferenceRotation();
        lastUsedGyro = GetGyroQuaternion( );

        Quaternion tempGyroQuaternion = Quaternion.identity;
        if (useUnityGyro) {
            tempGyroQuaternion = cameraBase * ConvertRotation(referanceRotation * GetGyroQuaternion( ));
        } else {
            // On the dive-controller path the camera yaw is first snapped to the window centre.
            currentLocalRotation = Quaternion.Euler(currentLocalRotation.eulerAngles.x, baseRotation.y, currentLocalRotation.eulerAngles.z);
            tempGyroQuaternion = cameraBase * GetGyroQuaternion();
        }

        angleOffset = currentLocalRotation.eulerAngles.y - tempGyroQuaternion.eulerAngles.y;
        CacheValues();

        // The buffer is refilled so smoothing does not blend in rotations from before the reset.
        ResetRotationSamples(currentLocalRotation.eulerAngles);
    }

    Quaternion _newRotation = Quaternion.identity;
    Vector3 _eu = Vector3.zero;
    private float currentVerticalOffset;

    /// <summary>
    /// Builds a rotation from cameraBase, angleOffset and the gyro reading, wraps pitch into -180
    /// to 180 and clamps it to ±90, applies the vertical offset, then buffers, smooths and passes
    /// the result to UpdateCommon.
    /// </summary>
    private void UpdateGyro() {
        if (useUnityGyro) {
            Quaternion newRotation = cameraBase * Quaternion.Euler(0, angleOffset, 0) * ConvertRotation(referanceRotation * GetGyroQuaternion( ));
            Vector3 eu = newRotation.eulerAngles;
            if (eu.x > 180) {
                eu.x -= 360;
            }
            eu.x *= sensitivity;
            eu.x = Mathf.Clamp(eu.x, -90, 90);
            // Only the yaw's distance from the window centre is scaled: centre 200, reading 220
            // and sensitivity 1.5 give 230.
            eu.y = (eu.y - baseRotation.y) * sensitivity + baseRotation.y;
            newRotation = Quaternion.Euler(eu);
            newRotation *= Quaternion.Euler(-currentVerticalOffset, 0, 0);
            AddRotationSample(newRotation.eulerAngles);

            newRotation = SmoothedRotation();
            UpdateCommon(newRotation);

        } else {
            _newRotation = cameraBase * Quaternion.Euler(0, angleOffset, 0) * GetGyroQuaternion();
            _eu = _newRotation.eulerAngles;
            if (_eu.x > 180) {
                _eu.x -= 360;
            }
            if (_eu.x < -180) {
                _eu.x += 360;
            }
            _eu.x = Mathf.Clamp(_eu.x, -90, 90);

            _newRotation = Quaternion.Euler(_eu);
            // The offset sign depends on the landscape side, because the right-hand side is later
            // rolled 180 degrees in UpdateCommon.
            if (lastOrientationRight) {
                _newRotation *= Quaternion.Euler(currentVerticalOffset, 0, 0);
            } else {
                _newRotation *= Quaternion.Euler(-currentVerticalOffset, 0, 0);
            }
            AddRotationSample(_newRotation.eulerAngles);

            _newRotation = SmoothedRotation();
            UpdateCommon(_newRotation);
        }
    }

    /// <summary>
    /// Records the current device pitch, scaled by sensitivity and clamped to ±clampOverride, so
    /// UpdateGyro counter-rotates by it. With a device held 30 degrees up and sensitivity 1, that
    /// holding angle then reads as level.
    /// </summary>
    public void SetVerticalOffset(float clampOverride = 45) {
        Quaternion newRotation = Quaternion.identity;
        if (useUnityGyro) {
            newRotation = cameraBase * Quaternion.Euler(0, angleOffset, 0) * ConvertRotation(referanceRotation * GetGyroQuaternion());
        } else {
            newRotation = cameraBase * Quaternion.Euler(0, angleOffset, 0) * GetGyroQuaternion();
        }
        Vector3 eu = newRotation.eulerAngles;

        if (eu.x > 180) {
            eu.x -= 360;
        }
        eu.x *= sensitivity;

        eu.x = Mathf.Clamp(eu.x, -clampOverride, clampOverride);

        currentVerticalOffset = eu.x;
    }

    private float _rotationProgress;
    private float _angle;
    /// <summary>
    /// Keeps yaw inside the window around baseRotation.y. The three branches cover a window inside
    /// 0 to 360, one starting below 0 and one ending above 360; _angle is made relative to the
    /// window start and divided by its width.
    /// </summary>
    private void UpdateCommon(Quaternion newRotation){
        #region angle changer
        _rotationProgress = 0;
        _angle = newRotation.eulerAngles.y;

        float rotationYRangeNormalized = rotationYRange;

        #region old angle changer

        if (minAngle > 0f && maxAngle < 360) {
            _angle -= minAngle;
            // Angles past leftAngle (180 plus the range) count as beyond the lower edge.
            if (_angle > leftAngle) {
                _rotationProgress = -1;
            } else {
                _rotationProgress = _angle / rotationYRangeDouble;
            }
        } else if (minAngle < 0 && maxAngle < 360) {
            _angle -= minAngle;
            if (_angle > 360f) {
                _angle -= 360;
            }
            if (_angle > leftAngle) {
                _rotationProgress = -1;
            } else {
                _rotationProgress = _angle / rotationYRangeDouble;
            }
        } else if (minAngle > 0f && maxAngle > 360) {
            _angle += (360f - minAngle);
            if (_angle > 360f) {
                _angle -= 360;
            }
            if (_angle > leftAngle) {
                _rotationProgress = -1;
            } else {
                _rotationProgress = _angle / rotationYRangeDouble;
            }
        }

        // An overshoot clamps yaw to the edge and moves angleOffset by the same amount, so the
        // gyro heading drags the window along. With the defaults, yaw 280 gives _angle 150 and
        // progress 1.07, angleOffset drops by 10, and yaw is set to 270.
        if (_rotationProgress > 1f) {
            angleOffset -= (_angle - maxAngle + minAngle);
            if (angleOffset > 360f) {
                angleOffset -= 360;
            }
            newRotation = Quaternion.Euler(newRotation.eulerAngles.x, baseRotation.y + rotationYRangeNormalized, newRotation.eulerAngles.z);
        } else if (_rotationProgress < 0f) {
            angleOffset -= _angle;
            newRotation = Quaternion.Euler(newRotation.eulerAngles.x, baseRotation.y - rotationYRangeNormalized, newRotation.eulerAngles.z);
        }
        if (playerRotationEnabled) {
            #endregion
            if (!useUnityGyro) {
                if (currentControlsType == ControlsType.GYRO && lastOrientationRight) {
                    // On the dive-controller path in right landscape the image is rolled 180
                    // degrees.
                    newRotation *= Quaternion.Euler(0, 0, 180);
                }
            }

            currentLocalRotation = newRotation;

            // The buffer is refilled with the applied rotation, which is what makes the sniper
            // smoothing act as a running filter.
            ResetRotationSamples(currentLocalRotation.eulerAngles);
        }
        #endregion
    }

    private void SetAngleOffsetAfterNavigation() {
        // Moves angleOffset by how far the window centre moved, from oldBaseRotationY to
        // baseRotation.y.
        angleOffset = angleOffset + oldBaseRotationY - baseRotation.y;
    }

    /// <summary>
    /// Re-runs Awake and then forces a behaviour that makes Update call UpdateGyro; the static
    /// field affects every instance.
    /// </summary>
    public void ForceGyro() {
        Awake();
		_cameraBehavior = CameraBehavior.IOSGyro;
    }

    /// <summary>
    /// Re-runs Awake and sets AndroidCompass, for which Update's switch applies no gyro rotation.
    /// </summary>
    public void ForceCompass() {
        Awake();
		_cameraBehavior = CameraBehavior.AndroidCompass;
    }

    /// <summary>
    /// Must run after any change to baseRotation.y or rotationYRange, since UpdateCommon reads only
    /// these cached values.
    /// </summary>
    private void CacheValues() {
        rotationYRangeDouble = 2 * rotationYRange;
        minAngle = baseRotation.y - rotationYRange;
        maxAngle = baseRotation.y + rotationYRange;
        leftAngle = 360f - (360 - rotationYRangeDouble) / 2f;
    }

    /// <summary>
    /// Saves the volume under the same key Awake reads, and applies it at once.
    /// </summary>
    private void SetVolume(float volume) {
        ObscuredPrefs.SetFloat("volume", volume);
        AudioListener.volume = volume;
        ObscuredPrefs.Save();
    }

    private void ResetBaseOrientation(){
        baseOrientation = baseIdentity;
    }

    /// <summary>
    /// Horizontal mode projects the device's back direction onto the XY plane and rotates up onto
    /// it. A zero projection would have no direction, so it falls back to identity.
    /// </summary>
    private void UpdateCalibration(bool onlyHorizontal){
        if (onlyHorizontal) {
            Vector3 fw = (GetGyroQuaternion()) * -Vector3.forward;
            fw.z = 0;
            if (fw == Vector3.zero) {
                calibration = Quaternion.identity;
            } else {
                calibration = (Quaternion.FromToRotation(baseOrientationRotationFix * Vector3.up, fw));
            }
        } else {
            calibration = GetGyroQuaternion();
        }
    }

    /// <summary>
    /// Horizontal mode keeps only the yaw of the current rotation; looking straight up or down
    /// flattens forward to zero, and identity is used instead.
    /// </summary>
    private void UpdateCameraBaseRotation(bool onlyHorizontal){
        if (onlyHorizontal) {
            Vector3 fw = (currentLocalRotation) * Vector3.forward;
            fw.y = 0;
            if (fw == Vector3.zero) {
                cameraBase = Quaternion.identity;
            } else {
                cameraBase = (Quaternion.FromToRotation(Vector3.forward, fw));
            }
        } else {
            cameraBase = (currentLocalRotation);
        }

        DDebug.Log("Camera base " + cameraBase.eulerAngles, LogTags.defaultTag);
    }

    private void RecalculateReferenceRotation(){
        referanceRotation = Quaternion.Inverse(baseOrientation) * Quaternion.Inverse(calibration);
    }

    /// <summary>
    /// Builds a yaw-only rotation; a yaw of 0 gives identity either way.
    /// </summary>
    private void SetCameraBaseRotation(float rotationY) {
        if (rotationY == 0) {
            cameraBase = Quaternion.identity;    
        }else{
            cameraBase = Quaternion.Euler(0,rotationY,0);
        }
    }

    /// <summary>
    /// Negating z and w is the same rotation as negating x and y, which is the reading seen with
    /// the Z axis reflected.
    /// </summary>
    private static Quaternion ConvertRotation(Quaternion q) {
        return new Quaternion(q.x, q.y, -q.z, -q.w);
    }

    /// <summary>
    /// Stops the PlayerWeapon on this GameObject and tips the camera by subtracting 90 from each
    /// local axis over 0.5 seconds. With realDeath false, playerDead is cleared rather than set.
    /// </summary>
    public void playerDies(bool realDeath = true) {
        GetComponent<PlayerWeapon>().ShootStop();
        playerDead = realDeath;
        onDeadRotation = gameObjectTransform.rotation;
        LTDescr descriptor = LeanTween.rotateLocal(gameObject, gameObjectTransform.localRotation.eulerAngles - new Vector3(90, 90, 90), 0.5f);
        descriptor.setEase(LeanTweenType.easeOutQuad);
    }

    public void revivePlayer() {
        // The 0.7 second delay outlasts the 0.5 second tween, so Update stays blocked until the
        // camera is upright again.
        LTDescr descriptor = LeanTween.rotate(gameObject, onDeadRotation.eulerAngles, 0.5f);
        descriptor.setEase(LeanTweenType.easeOutQuad);
        LeanTween.delayedCall(gameObject, 0.7f, setPlayerAlive);
    }

    private void setPlayerAlive() {
        playerDead = false;
        dragAmount = Vector2.zero;
    }

	public void LockUserControlls(){
		// Calls nest: two locks need two unlocks before Update resumes rotation.
		locked++;
	}

    public void UnlockUserControlls(){
		locked--;
	}

    /// <summary>
    /// resetAllGyro must run first, because SetVerticalOffset reads the cameraBase and angleOffset
    /// it sets.
    /// </summary>
    public void ResetGyroAndCenter() {
        resetAllGyro();
        SetVerticalOffset();
    }

    public void SwitchWalkingSoundsOn() {
        walkingSoundEnabled = true;
    }

    /// <summary>
    /// Ends a walking sound only if moveToPosition started one; the flag stays set until a stopping
    /// arrival clears it.
    /// </summary>
    public void SwitchWalkingSoundsOff() {
        walkingSoundEnabled = false;
        if (shouldPlayWalkingSound) {
            PlayerManager.instance.WalkingFinished();
        }
    }

    public void AddDrag(Vector2 currentDrag){
        // Drags add up between frames until UpdateDrag uses them.
        dragAmount += currentDrag;
    }

    /// <summary>
    /// A null target ends the lock, and Update returns to normal control.
    /// </summary>
    public void LockCameraOnTarget(Transform target, float maxCameraSpeed) {
        lockOnTarget = target;
        isLockingOnTarget = (lockOnTarget != null);
        lockOnTargetCameraSpeed = maxCameraSpeed;
    }

    public void StopPlayer(){
        // Reuses playerDead, so navigation and per-frame rotation stop until setPlayerAlive runs.
        playerDead = true;
    }
}
