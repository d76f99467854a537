/*
 * Owns the marker views: it initializes each one in Awake and indexes them by NotificationType in
 * a static dictionary, so static helpers can reach them through Instance. Start polls a fixed set
 * of notification sources, spacing most checks 0.1 s apart. CheckNotifications maps each type to
 * its game data, then activates the view, sets its count or dispatches the view's deactivation
 * event. After each change, UpdateParentViews refreshes the views that list the changed type among
 * their children.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using CodeStage.AntiCheat.ObscuredTypes;
using Gun;
using Gun.PvP;
using UnityEngine;
using UnityHelpers;

public class NotificationMarkersController : MonoBehaviour
{
	[SerializeField] private List<NotificationMarkerView> notificationViews;
	
	public static Dictionary<NotificationType, NotificationMarkerView> notificationTypes;
	
	public static NotificationMarkersController Instance;

	private string lastWeaponPromoKey = "LastWeaponPromotionKey";
	private string lastSeenOffersKey = "lastSeenOfferKey";
	
	/// <summary>
	/// Holds the gear name of the last promoted weapon, so the arsenal marker lights up only once
	/// for each new promotion.
	/// </summary>
	private string LastWeaponPromo
	{
		get => ObscuredPrefs.GetString(lastWeaponPromoKey, string.Empty);
		set => ObscuredPrefs.SetString(lastWeaponPromoKey, value);
	}
	/// <summary>
	/// Holds the comma-joined offer IDs from the last check; a changed list re-arms the offers
	/// marker.
	/// </summary>
	private string LastSeenOffers
	{
		get => ObscuredPrefs.GetString(lastSeenOffersKey, string.Empty);
		set => ObscuredPrefs.SetString(lastSeenOffersKey, value);
	}
	
	#region Unity callbacks
	

	private void Awake()
	{
		Instance = this;
		notificationTypes = new Dictionary<NotificationType, NotificationMarkerView>();

		foreach (var notificationView in notificationViews)
		{
			notificationView.Initialize();
			
			// A duplicate is still initialized and stays in notificationViews, but lookups by type
			// reach only the first view.
			if (!notificationTypes.ContainsKey(notificationView.NotificationType))
			{
				notificationTypes.Add(notificationView.NotificationType, notificationView);
			}
			else
			{
				DDebug.LogError($"There is two notification markers of type: {notificationView.NotificationType}");
			}
		}
		
		RegisterEvents();
	}

	private IEnumerator Start()
	{
		CheckNotifications(NotificationType.ArsenalPromotion);
		CheckNotifications(NotificationType.ProfileMenuButton);
		// While the main tutorial is active, only the two checks above run.
		if (!FriendlyTutorial.instance.main.active)
		{
			yield return new WaitForSeconds(0.1f);
			CheckNotifications(NotificationType.ChallangeWeaponTrial);
			yield return new WaitForSeconds(0.1f);
			CheckNotifications(NotificationType.OffersMenuButton);
			yield return new WaitForSeconds(0.1f);
			CheckNotifications(NotificationType.StarBonus);
			yield return new WaitForSeconds(0.1f);
			CheckNotifications(NotificationType.DailyTasks);
			yield return new WaitForSeconds(0.1f);
			CheckNotifications(NotificationType.NewSpecops);
			yield return new WaitForSeconds(0.1f);
			CheckNotifications(NotificationType.PvpLeagues);
			yield return new WaitForSeconds(0.1f);
			CheckNotifications(NotificationType.DailyCrateFreeBonus);
		}
	}

	/// <summary>
	/// Unregisters each view's handlers and the controller's own, then clears Instance so the
	/// static helpers log instead of acting.
	/// </summary>
	private void OnDestroy()
	{
		foreach (var notificationView in notificationViews)
		{
			notificationView.OnDestroy();
		}
		UnregisterEvents();
		Instance = null;
	}
	#endregion
	
	public void CheckNotifications(NotificationType type)
	{
		switch (type)
		{
			case NotificationType.DailyCrateFreeBonus:
				// When no daily reward is ready, an active marker is cleared through its own
				// deactivation event.
				if (DailyRewardController.CheckDaily())
				{
					Notify(type);
				}
				else if (notificationTypes[type].Active)
				{
					Evt.Dispatch(GetNotificationDeavtivationEventName(type));
				}

				break;
			case NotificationType.ArsenalPromotion:
				if (WeaponArsenalPromoManager.IsAnyPromo())
				{
					var w = WeaponArsenalPromoManager.GetPromoWeapon();
					// Notifies only when the promoted weapon differs from the stored name, so the
					// same promotion seen twice lights the marker once.
					if (w != null && LastWeaponPromo != w.gearName)
					{
						LastWeaponPromo = w.gearName;
						Notify(type);
					}
				}
				else
				{
					Evt.Dispatch(GetNotificationDeavtivationEventName(type));
				}

				break;
			case NotificationType.ProfileMenuButton:
				// The count arrives through a callback, which sets it on the view.
				AchievementManager.GetAchievementsToClaimCount(this, count => { SetActiveCount(type, count); });
				break;
			case NotificationType.DailyTasks:
				// One extra count is added when unseen new tasks exist; for example, 2 claimable
				// tasks plus unseen tasks shows 3.
				SetActiveCount(type, DailyTaskManager.Instance.TasksToClaim + (DailyTaskManager.HaveNotSeenNewTasks ? 1 : 0));
				break;
			case NotificationType.ChallangeWeaponTrial:
				if (WeaponTrialMissionTimer.TimeUntilNextMission <= 0)
				{
					Notify(type);
				}

				break;
			case NotificationType.StarBonus:
				if (StarBonusManager.IsBoxOpenDetected())
				{
					Notify(type);
				}

				break;
			case NotificationType.OffersMenuButton:
			{
				// Builds a signature such as "5,7," from the current promo IDs. The count is
				// updated only when this signature differs from the stored one, so an unchanged
				// list leaves whatever Deactivate left.
				var allOffers = string.Empty;

				List<TimePromotionData> offers = PeriodicalPromotions.GetCurrPromos();
				
				foreach (var offer in offers)
				{
					allOffers += offer.ID;
					allOffers += ",";
				}

				if (allOffers != LastSeenOffers)
				{
					LastSeenOffers = allOffers;
					SetActiveCount(type, offers.Count);
				}
				
				break;
			}
			// NewSpecops is driven by OnNewSpecOpNotificationLabelChange rather than polled.
			case NotificationType.NewSpecops:
				break;
			case NotificationType.PvpNotification:
			{
				if (!PvpMenuNotifications.HavePlayedPvpThisSession)
				{
					Notify(type);
				}
				break;
			}
			case NotificationType.PvpLeagues:
			{
				int count = PvPRankManager.Instance.GetUnclaimedRanksCount();
				SetActiveCount(type, count);
				break;
			}
			default:
				// Any type without a case, such as All, throws here.
				throw new ArgumentOutOfRangeException(nameof(type), type, null);
		}
	}
	
	/// <summary>
	/// Logs instead of throwing when Awake has not run or no view has the type.
	/// </summary>
	private static void SetActiveCount(NotificationType notificationType, int count)
	{
		if (Instance)
		{
			notificationTypes.TryGetValue(notificationType, out var view);
			if (view != null)
			{
				view.SetActiveCount(count);
				
				UpdateParentViews(notificationType);
			}
			else
			{
				DDebug.LogError($"View with notificitaion type of: {notificationType} not found");
			}
		}
		else
		{
			DDebug.LogError($"Do not use this method before Awake! Instance of NotificationMarkersController does not exist. ({notificationType})");
		}
	}
	
	/// <summary>
	/// With active false the call goes to Deactivate, which may only decrement a count rather than
	/// hide the marker.
	/// </summary>
	private static void Notify(NotificationType notificationType, bool active = true)
	{
		if (Instance)
		{
			notificationTypes.TryGetValue(notificationType, out var view);

			if (view != null)
			{
				if (active)
				{
					view.Activate();
				}
				else
				{
					view.Deactivate();
				}
				
				UpdateParentViews(notificationType);
			}
			else
			{
				DDebug.LogError($"View with notificitaion type of: {notificationType} not found");
			}
		}
		else
		{
			DDebug.LogError($"Do not use this method before Awake! Instance of NotificationMarkersController does not exist. ({notificationType})");
		}
	}

	/// <summary>
	/// The dictionary indexer throws KeyNotFoundException for an unregistered type, and the call
	/// fails before Awake because the dictionary is still null.
	/// </summary>
	public static string GetNotificationDeavtivationEventName(NotificationType notificationType)
	{
		return notificationTypes[notificationType].EventKey;
	}

	/// <summary>
	/// Refreshes only direct parents, but each parent's UpdateView calls this again with its own
	/// type, so the refresh climbs the hierarchy.
	/// </summary>
	public static void UpdateParentViews(NotificationType notificationType)
	{
		if (Instance)
		{
			foreach (var view in Instance.notificationViews)
			{
				if (view.HasChildOfType(notificationType))
				{
					view.UpdateView();
				}
			}
		}
	}

	#region Events

	private void RegisterEvents()
	{
		// The subscription lasts as long as the controller and is removed in OnDestroy.
		Evt.Register<bool>("ChallengeMissionSetSlot.specOpNotificationLabelChange",  OnNewSpecOpNotificationLabelChange);
	}
	
	private void UnregisterEvents()
	{
		Evt.Unregister<bool>("ChallengeMissionSetSlot.specOpNotificationLabelChange", OnNewSpecOpNotificationLabelChange);
	}

	private void OnNewSpecOpNotificationLabelChange(bool visible)
	{
		Notify(NotificationType.NewSpecops, visible);
	}
	
	#endregion
}
