/*
 * Shows a level's goals in a banner panel that slides up from below the screen over a fading
 * backdrop. It then closes itself after a hold time, or earlier when the continue button is
 * pressed. ShowBannerWithContinueHandler fills the text, starts the enter tween and starts the
 * AutoContinue coroutine. Either AutoContinue or the button reaches CloseBanner, which plays the
 * exit tween and starts DelayedSetInactive. DelayedSetInactive runs the stored continuation and
 * hides the object once the tween time has passed. The hasContinued flag ensures a button press
 * closes the banner at most once per showing.
 */
using UnityEngine;
using System;
using System.Collections;
using TorriRo;

public class LevelTargetBanner : MonoBehaviour
{
	[SerializeField]
	private Animator model;
	
	public tk2dTextMesh Text;
	
	public tk2dSprite FadeLayer;
	
	[SerializeField]
	private tk2dSprite[] icons;
	
	public GameObject Panel;
	
	[SerializeField]
	private float initialDelay = 0.5f;
	
	[SerializeField]
	private iTween.EaseType enterEase;
	
	public AVtk2dButton ContinueButton;
	
	[SerializeField]
	private float moveUpSpeed = 0.5f;

	[SerializeField]
	private float holdDelayBeforeExit = 3f;
	
	[SerializeField]
	private float holdDelayBeforeAnim = 0.8f;
	
	[SerializeField]
	private iTween.EaseType exitEase;
	
	/// <summary>
	/// Reset on each show; set by the button so neither a second press nor AutoContinue can close
	/// the banner again.
	/// </summary>
	private bool hasContinued = false;
	
	private Action _contAction;
	
	/// <summary>
	/// World-space y of a point 1.5 screen heights up, used as the distance that puts the panel
	/// fully off screen below (negated) or above.
	/// </summary>
	private float offScreenAmount;
	
	private void Awake()
	{
		offScreenAmount = Camera.main.ScreenToWorldPoint(new Vector3(0, Screen.height * 1.5f, 0) ).y;
		
		ContinueButton.UIItem.OnClick += () =>
		{
			if(!hasContinued)
			{
				Singleton<SoundController>.Instance.PlayClipImmediately(SoundController.ClipName.ButtonPress);
				
				// Stopping by name works only because AutoContinue is started with the string
				// overload.
				StopCoroutine("AutoContinue");
				
				hasContinued = true;
				
				CloseBanner();
			}
		};
	}
	
	public void ShowBannerWithContinueHandler(WinConditions winConditions, Action continueAction)
	{
		hasContinued = false;
		
		SetTextForWinConditions(winConditions);
		
		gameObject.SetActive(true);
		this.FadeLayer.gameObject.SetActive(true);
		
		_contAction = continueAction;
		
		AViTween.FadeFrom(this.FadeLayer.gameObject, 0f, 1f, moveUpSpeed);
		this.model.SetTrigger("FlapUp");
		
		// Starts the panel below the screen so the enter tween slides it up to y = -2.13 after
		// initialDelay.
		Panel.transform.localPosition = new Vector3(0f, -offScreenAmount, 0f);
		
		iTween.MoveTo(Panel, iTween.Hash("time", moveUpSpeed, "delay", initialDelay, "position", new Vector3(0, -2.13f, 0), "easeType", enterEase, "looptype", "none", "islocal", true));
		
		// StartCoroutine cannot run on an inactive object; in that case there is no auto-close and
		// only the button closes the banner.
		if(gameObject.activeInHierarchy)
		{
			StartCoroutine("AutoContinue");
		}
	}
	
	/// <summary>
	/// With the defaults, the flap-forward trigger fires at 0.8 s and the banner closes at 0.8 + (3
	/// - 0.8) = 3 s, unless the player has already continued.
	/// </summary>
	private IEnumerator AutoContinue()
	{
		yield return new WaitForSeconds(holdDelayBeforeAnim);
		
		model.SetTrigger("FlapForward");
		
		yield return new WaitForSeconds(holdDelayBeforeExit - holdDelayBeforeAnim);
		
		if(!hasContinued)
		{
			CloseBanner();
		}
	}
	
	private void CloseBanner()
	{
		model.SetTrigger("FlapUp");
		
		iTween.MoveTo(Panel, iTween.Hash("time", moveUpSpeed, "position", new Vector3(0, offScreenAmount, 0), "easeType", exitEase, "looptype", "none", "islocal", true));
		AViTween.FadeTo(this.FadeLayer.gameObject, 0f, moveUpSpeed, easeType: iTween.EaseType.easeOutExpo);
		
		// Hiding the object before the exit tween finished would cut the tween short, so
		// deactivation is delayed.
		StartCoroutine(DelayedSetInactive());
	}
	
	private IEnumerator DelayedSetInactive()
	{
		// Waits the same time the exit tween and fade take.
		yield return new WaitForSeconds(moveUpSpeed);
		
		if(_contAction != null)
		{
			_contAction();
			// Cleared after the call so a later close without a new show does not run the same
			// continuation again.
			_contAction = null;
		}
		
		gameObject.SetActive(false);
		this.FadeLayer.gameObject.SetActive(false);
	}
	
	/// <summary>
	/// Builds one line per goal: the game mode, then moves or time, then the sand and camp fire
	/// requirements.
	/// </summary>
	private void SetTextForWinConditions(WinConditions winConditions)
	{
		Text.text = "";

		int starIndex = 0;
		
		string[] starsNames = new string[4];
		
		if(winConditions.GameMode == eGameModes.TugOWar)
		{
			Text.text += Language.Translate("Game.TargetTugOfWar") + "\n";
			
			starsNames[starIndex] = "hud-top-bar-star-lit";
			++starIndex;
		}
		else if(winConditions.GameMode == eGameModes.Limbo)
		{
			Text.text += Language.Translate("Game.TargetLimbo") + "\n";
			
			starsNames[starIndex] = "hud-top-bar-star-lit";
			++starIndex;
		}
		else if(winConditions.GameMode == eGameModes.Collection)
		{
			Text.text += Language.Translate("Game.TargetCollection") + "\n";
			
			starsNames[starIndex] = "hud-top-bar-star-lit";
			++starIndex;
		}
		
		// A move limit of zero or less adds no moves line.
		if(winConditions.EndCondition == eGameEndCondition.Moves && winConditions.Moves.NumberOfMoves > 0)
		{
			Text.text += String.Format(Language.Translate("Game.TargetMoves"), winConditions.Moves.NumberOfMoves) + "\n";
			
			starsNames[starIndex] = "hud-top-bar-star-lit";
			++starIndex;
		}
		else if(winConditions.EndCondition == eGameEndCondition.Timed)
		{
			float time = winConditions.Timed.TimeAvailable;
			// The float is cast before dividing, so 125.7 seconds gives mins 2 and secs 5.
			int mins = (int)time / 60;
			int secs = (int)time % 60;
			
			Text.text += String.Format(Language.Translate("Game.TargetTime"), mins, secs) + "\n";
			
			starsNames[starIndex] = "hud-top-bar-star-lit";
			++starIndex;
		}
		
		if(winConditions.Options.RequiresAllSandRemoved)
		{
			Text.text += Language.Translate("Game.TargetSand") + "\n";
			
			starsNames[starIndex] = "hud-top-bar-star-lit";
			++starIndex;
		}
		
		if(winConditions.Options.RequiresAllCampFiresLit)
		{
			Text.text += Language.Translate("Game.TargetCampFires") + "\n";
			
			starsNames[starIndex] = "hud-top-bar-star-lit";
			++starIndex;
		}
		
		// Removes the trailing newline left by the last appended line.
		Text.text = Text.text.Trim();
	}
}
