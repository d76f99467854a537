/*
 * Test screen for a one-on-one PvP match built on MultiplayerMatch and the Evt event bus. Find
 * Match keeps requesting quick play until the match starts or the UI resets, and the Ready button
 * dispatches a readiness event. Once the match starts, a ten-second countdown opens a shooting
 * range where clicks or taps spawn local bullets and send their origin and target to the opponent.
 * Packages received from the opponent spawn matching bullets here.
 */
using UnityEngine;
using System.Collections;

public class MultiplayerTestUi : MonoBehaviour 
{
	public UILabel statusLabel;
	public UILabel messageLabel;
	public UILabel hostTimerLabel;

	public GameObject host;
	public GameObject guest;
	public Animator shootingRange;
	public UIButtonDelegate readyButton;
	public UIButtonDelegate findMatchButton;
	public UIButtonDelegate leaveMatchButton;

	public GameObject bullet;
	public Camera uiCamera;

	GameObject localPlayer;
	GameObject opponent;
	MultiplayerMatch match;
	/// <summary>
	/// Set while FindMatch is looping, so a match cancellation during a search does not reset the
	/// UI.
	/// </summary>
	bool isSearching;

	/// <summary>
	/// Precomputed trigger hashes for the four target animations, which ShowShootingTargets cycles
	/// through in order.
	/// </summary>
	int[] showTargetAnimHashes = new int []
	{
		Animator.StringToHash("ShowTargetA"),
		Animator.StringToHash("ShowTargetB"),
		Animator.StringToHash("ShowTargetC"),
		Animator.StringToHash("ShowTargetD")
	};

	void Start() 
	{
		match = MultiplayerMatch.Instance;
		readyButton.onClickHandler = OnReadyButtonClicked;
		findMatchButton.onClickHandler = OnFindMatchButtonClicked;
		leaveMatchButton.onClickHandler = OnLeaveMatchButtonClicked;
		ResetUi ();
		
		Evt.Register ("pvp.opponentFound", OnOpponentFound);
		Evt.Register ("pvp.matchStarted", OnMatchStarted);
		Evt.Register ("pvp.matchCanceled", OnMatchCanceled);
		Evt.Register ("pvp.matchEnded", OnMatchEnded);
		
		Evt<PlayerShootPackage>.Register ("pvp.packageReceivedEvent", OnPlayerShootPackageReceived);
	}
	
	void OnDestroy() 
	{
		Evt.Unregister ("pvp.opponentFound", OnOpponentFound);
		Evt.Unregister ("pvp.matchStarted", OnMatchStarted);
		Evt.Unregister ("pvp.matchCanceled", OnMatchCanceled);
		Evt.Unregister ("pvp.matchEnded", OnMatchEnded);
		
		Evt<PlayerShootPackage>.Unregister ("pvp.packageReceivedEvent", OnPlayerShootPackageReceived);
	}

	void Update() 
	{
		PrintMatchStatusLog();
		Shooting();
	}
	
	void PrintMatchStatusLog()
	{
		if (match.MatchStatus == MultiplayerMatch.Status.connecting)
		{
			statusLabel.text = "Connecting";
		}
		else if (match.MatchStatus == MultiplayerMatch.Status.idle)
		{
			statusLabel.text = "Idle";
		}		
		else
		{
			// Any status other than connecting or idle counts as an ongoing match and is described
			// by its detailed status.
			if (match.OngoingMatchStatus == MultiplayerMatch.OngoingMatchDetailedStatus.playing)
				statusLabel.text = "playing";
			else if (match.OngoingMatchStatus == MultiplayerMatch.OngoingMatchDetailedStatus.pinging)
				statusLabel.text = "Pinging opponent";
			else if (match.OngoingMatchStatus == MultiplayerMatch.OngoingMatchDetailedStatus.startCountdown)
				statusLabel.text = "Start countdown";
			else
				statusLabel.text = "Wait for player to ready up";
		}
	}
	
	
	void Shooting()
	{		
		// Shots need localPlayer, which is assigned only in OnOpponentFound.
		if (match.OngoingMatchStatus == MultiplayerMatch.OngoingMatchDetailedStatus.playing)
		{
			if (Input.GetMouseButtonDown (0)) 
			{
				// Reuses the player's screen depth so the click maps to a world point at the same
				// camera distance as the player.
				Vector3 spawnPlayersPos = uiCamera.WorldToScreenPoint(localPlayer.transform.position);
				Vector3 mousePos = uiCamera.ScreenToWorldPoint(new Vector3(Input.mousePosition.x, Input.mousePosition.y, spawnPlayersPos.z));
				
				PlayerShootPackage package = new PlayerShootPackage();
				
				// The bullet is created locally right away; the package sent next holds the same
				// origin, with the clicked point stored as bulletDirection.
				CreateBullet (localPlayer.transform.position, mousePos);
				
				package.bulletOrigin	= localPlayer.transform.position;
				package.bulletDirection	= mousePos;

				match.SendDataPackage (package, false);
			}
			
			// Touch is read only when no mouse press came this frame; only the first finger's
			// press starts a shot.
			else if (Input.touchCount > 0)
			{
				Touch touch = Input.GetTouch(0);
				if(touch.phase == TouchPhase.Began)
				{
					Vector3 spawnPlayersPos = uiCamera.WorldToScreenPoint(localPlayer.transform.position);
					Vector3 mousePos = uiCamera.ScreenToWorldPoint(new Vector3(touch.position.x, touch.position.y, spawnPlayersPos.z));
					
					PlayerShootPackage package = new PlayerShootPackage();
					
					CreateBullet (localPlayer.transform.position, mousePos);
					
					package.bulletOrigin	= localPlayer.transform.position;
					package.bulletDirection	= mousePos;
					
					match.SendDataPackage (package, false);
				}
			}
		}
	}

	void ResetUi()
	{
		// Stopping all coroutines ends FindMatch, the countdown and the target cycling before the
		// controls go back to the find-match state.
		StopAllCoroutines();
		messageLabel.text = string.Empty;
		hostTimerLabel.text = string.Empty;
		isSearching = false;
		leaveMatchButton.gameObject.SetActive(false);
		readyButton.gameObject.SetActive(false);
		findMatchButton.gameObject.SetActive(true);
		hostTimerLabel.gameObject.SetActive(false);
		
		host.SetActive (false);
		guest.SetActive (false);
		shootingRange.gameObject.SetActive(false);
	}

	void CreateBullet(Vector3 origin, Vector3 destination)
	{
		// Clones the template bullet under the same parent and scale, places it at origin with its
		// destination, then activates the clone.
		MultiplayerTestBullet _bullet = Instantiate (bullet).GetComponent<MultiplayerTestBullet>();
		_bullet.transform.parent = bullet.transform.parent;
		_bullet.transform.localScale = bullet.transform.localScale;
		_bullet.transform.position = origin;
		_bullet.destination = destination;			
		_bullet.gameObject.SetActive(true);
	}

	void OnPlayerShootPackageReceived(PlayerShootPackage package)
	{
		CreateBullet (package.bulletOrigin, package.bulletDirection);
	}

	void OnMatchEnded()
	{
		ResetUi();
	}

	void OnMatchCanceled()
	{
		// A cancel received while searching is ignored, so the quick-play loop keeps running.
		if (!isSearching)
			ResetUi();
	}

	void OnMatchStarted ()
	{
		// Stops the search loop and clears the flag before showing both players and starting the
		// countdown.
		StopAllCoroutines();
		isSearching = false;
		host.SetActive (true);
		guest.SetActive (true);
		leaveMatchButton.gameObject.SetActive(true);
		hostTimerLabel.gameObject.SetActive(true);

		StartCoroutine( PrintStartMessage () );
	}

	void OnOpponentFound ()
	{
		readyButton.gameObject.SetActive(true);
		// The host plays as the host object and the guest as the guest object; Shooting fires from
		// localPlayer.
		localPlayer = match.IsHost ? host : guest;
		opponent = match.IsHost ? guest : host;
	}
	
	void OnReadyButtonClicked ()
	{
		readyButton.gameObject.SetActive (false);
		
		Evt.Dispatch ("pvp.playerIsReadyToPlay");
	}

	void OnFindMatchButtonClicked()
	{
		// The button is hidden right after the loop starts, so it cannot start a second loop.
		StartCoroutine(FindMatch ());
		findMatchButton.gameObject.SetActive (false);
	}

	void OnLeaveMatchButtonClicked()
	{
		match.LeaveMatch();
		ResetUi();
		leaveMatchButton.gameObject.SetActive (false);
	}

	/// <summary>
	/// Requests quick play once a second until the match starts or ResetUi stops all coroutines; one
	/// WaitForSeconds is reused to avoid allocating each loop.
	/// </summary>
	IEnumerator FindMatch()
	{
		WaitForSeconds wait = new WaitForSeconds (1);
		
		isSearching = true;

		while (true)
		{
			MultiplayerMatch.Instance.StartQuickPlayGame ();
			yield return wait;
		}
	}

	IEnumerator PrintStartMessage ()
	{
		// Counts ten seconds down by Time.deltaTime and writes the remaining time to the label
		// every frame.
		float time = 10;
		messageLabel.gameObject.SetActive(true);

		while (time > 0)
		{
			time -= Time.deltaTime;
			messageLabel.text =  time.ToString();
			yield return null;
		}

		messageLabel.text = "Go!";
		shootingRange.gameObject.SetActive(true);
		// Target cycling runs as a separate coroutine, so hiding the "Go!" label one second later
		// does not stop it.
		StartCoroutine(ShowShootingTargets ());
		yield return new WaitForSeconds (1);
		messageLabel.gameObject.SetActive(false);
	}

	IEnumerator ShowShootingTargets()
	{
		int animHashAmount = 0;
		// The first target appears once host game time passes 10 and another every 3 units after
		// that: at 10, 13, 16 and 19 targets A, B, C and D show, and 22 wraps back to A.
		float nextTimeToShow = 10;
	
		while (true) 
		{
			hostTimerLabel.text =  match.HostGameTime.ToString();
			
			// At most one trigger fires per frame, so a large jump in host time is caught up over
			// several frames.
			if (match.HostGameTime > nextTimeToShow)
			{
				shootingRange.SetTrigger (showTargetAnimHashes [animHashAmount]);
				nextTimeToShow += 3;
				animHashAmount++;
				if (animHashAmount >= showTargetAnimHashes.Length)
					animHashAmount = 0;
			}
			yield return null;
		}		
	}
}
