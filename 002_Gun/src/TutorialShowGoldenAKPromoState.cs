/*
 * Shows a fullscreen promotion popup for a base and a promo product as a one-off hint, after first
 * sending the player to the world view. The first step blocks input on entry and adjusts which map
 * buttons are visible on exit. The second step registers for the popup's hidden event and asks
 * PopupLoader for the popup; it ends either when the popup is hidden or when loading fails.
 * Completion is stored under the ID key, and Erase also clears every current periodical promotion.
 */
using System.Collections.Generic;
using UnityEngine;

using Galnovia.Interfaces;

/// <summary>
/// Show the ak 47 golden promo. Just as a hint to let the user know of it's existance
/// </summary>
public class TutorialShowGoldenAKPromoState : TutorialState
{
    #region Static
    private const string ID                     = "ShowGoldenAK";
	#endregion
	
	#region Private Variables	
	/// <summary>
	/// Product IDs that are looked up through PMPurchaseController each time the popup step is
	/// entered.
	/// </summary>
	private string _baseProductToOffer			= null;	
	private string _promoProductToOffer			= null;
	#endregion
	
	#region Public
	public TutorialShowGoldenAKPromoState(ICoroutable coroutinesRunner, string baseProductToOffer, string promoProductToOffer) : base(coroutinesRunner)
	{
		_baseProductToOffer 				= baseProductToOffer;
		_promoProductToOffer				= promoProductToOffer;
		DefineAndVerifyAllSteps();		
	}
	public override bool IsFinished()
	{		
		return GetStateComplete(ID);
	}
	public override void ResetToBasicState()
	{				
	}
	public override void Erase()
	{
		MarkStateFinished(false);

		// Clear promos until no promos activated
		List<TimePromotionData> allPromos = PeriodicalPromotions.GetCurrPromos();
		// The loop walks from the last index down to 0, so the walk stays in range even if
		// ClearPromo removes entries from the list being walked. An empty list skips the loop.
		for(int i = allPromos.Count - 1; i >= 0; i--)
		{
			TimePromotionData data = allPromos[i];
			PeriodicalPromotions.ClearPromo(data);
		}
	}
	#endregion
	
	#region Protected
	protected override void MarkStateFinished(bool value)
	{
		SetStateComplete(ID, value);
	}
	protected override void DefineAllSteps()
	{		
		DefineGotoMissionsView();
		DefineDisplayGoldenAKPopup();
	}
	
	private void DefineGotoMissionsView()
	{
		TutorialStepGotoMenuView gotoMissionsViewStep = new TutorialStepGotoMenuView(_coroutinesRunner, "worldView");
		
		// Enter
		gotoMissionsViewStep.OnEnter += delegate ()
		{			
			TooltipsManagerMainMenu.BlockScreenAsSoonAsPossible();
			MenuHubController.BlockSystemBackbutton = true;
		};
		
		// Exit
		gotoMissionsViewStep.OnExit += delegate ()
		{
			MakeMissionsScreenButtonsVisisble(false);
			MakeDailyTasksVisible(true);
			MakeStarsCrateVisible(true);
			MakeWeeklyRewardsButtonVisible(true);
			MakeChallengeButtonActive(true);
		};
		
		AddStep(gotoMissionsViewStep);
	}
	private void DefineDisplayGoldenAKPopup()
	{
		TutorialStateStep displayGoldenAKPopup = new TutorialStateStep();

		// Promo hidden cmd
		EvtDelegate onGoldenAKPromoHidden = delegate ()
		{
			displayGoldenAKPopup.Exit();
		};

		// Enter
		displayGoldenAKPopup.OnEnter += delegate ()
		{						
			// Listen for promo hidden event
			EvtBase<EvtDelegate>.Register("FullscreenPromotionPopup.HIDDEN", onGoldenAKPromoHidden);

			// Get base and promo products
			PMProductInfo baseProduct	= PMPurchaseController.Instance.GetProductInfoForID(_baseProductToOffer);
			PMProductInfo promoProduct	= PMPurchaseController.Instance.GetProductInfoForID(_promoProductToOffer);

			// Open fs popup
			PopupLoader.PopupDelegate<FullscreenPromotionPopup> onReadyCallback = delegate(FullscreenPromotionPopup promotion)
			{
				promotion.Show(baseProduct, promoProduct, 48 * 3600);				
			};
			// The failure callback logs and exits the step, so a popup that cannot load does not
			// leave the step waiting for the hidden event. The listener registered above is
			// removed by OnExit on both paths.
			PopupLoader.Instance.GetPopup<FullscreenPromotionPopup>(onReadyCallback, delegate ()
			{
				DDebug.LogError("Unable to show golden AK popup", LogTags.defaultTag);
				displayGoldenAKPopup.Exit();
			});
		};

		// Exit
		displayGoldenAKPopup.OnExit += delegate ()
		{			
			// Exit runs after either the hidden event or a load failure, so notifications are
			// shown and the tooltips hidden in both cases.
			EvtBase<EvtDelegate>.Unregister("FullscreenPromotionPopup.HIDDEN", onGoldenAKPromoHidden);

			MakeNotificationsVisible(true);
			UnityHelpers.MonoSingleton<TooltipsManagerMainMenu>.instance.Hide();
		};

		AddStep(displayGoldenAKPopup);
	}
	#endregion
}
