/*
 * Reports the game's economy and progress to GameAnalytics. Stakes spent and cash from ads, wins
 * and purchases go out as resource events. Tutorial steps and game starts and results go out as
 * progression or design events, and purchases as business events. Several methods read
 * Game.game.currentGame, so they need a game in progress.
 */
using GameAnalyticsSDK;
using UnityEngine;
using UnityEngine.Purchasing;
using TELTATRA;

public class GAConnector
{
	public static void sinkPlayGame(int stake)
	{
		GameAnalytics.NewResourceEvent(
			GAResourceFlowType.Sink, 
			"cash",
			stake,
			"game",
			"Stake:" + stake
		);
	}

	public static void sourceAdIncome()
	{
		GameAnalytics.NewResourceEvent(
			GAResourceFlowType.Source, 
			"cash",
			Economy.adReward,
			"Ad",
			"rewarded"
		);
	}

	public static void sourceGameIncome(int winnings)
	{
		GameAnalytics.NewResourceEvent(
			GAResourceFlowType.Source, 
			"cash",
			winnings,
			"game",
			"Stake:" + Game.game.currentGame.stake
		);
	}

	public static void sourceIAPIncome(int cash, Product product) {
		GameAnalytics.NewResourceEvent(
			GAResourceFlowType.Source, 
			"cash",
			cash,
			"purchase",
			product.definition.id
		);
	}

	public static void eventStartTutorial()
	{
		GameAnalytics.NewProgressionEvent(
			GAProgressionStatus.Start,
			"tutorial"
		);
	}

	public static void eventCompleteTutorial()
	{
		GameAnalytics.NewProgressionEvent(
			GAProgressionStatus.Complete,
			"tutorial"
		);
	}

	public static void eventTutorialStep(int tutorialMsgIndex)
	{
		GameAnalytics.NewDesignEvent("totrial:step" + tutorialMsgIndex);
	}

	public static void eventStartGame()
	{
		GameAnalytics.NewProgressionEvent(
			GAProgressionStatus.Start,
			"Stake:" + Game.game.currentGame.stake
		);		
	}

	public static void eventGameResult(int winnings)
	{
		GameAnalytics.NewProgressionEvent(
			winnings > Game.game.currentGame.stake ? GAProgressionStatus.Complete : GAProgressionStatus.Fail,
			"Stake:" + Game.game.currentGame.stake
		);
	}

	public static void purchased(Product product)
	{
		// The localized price is converted to hundredths and floored, e.g. 4.99 becomes 499.
		int price = (int)Mathf.Floor((float)(product.metadata.localizedPrice * 100));
		GameAnalytics.NewBusinessEventGooglePlay(
			product.metadata.isoCurrencyCode,
			price,
			"cash",
			product.definition.id,
			"store", product.receipt, null
		);
	}
}
