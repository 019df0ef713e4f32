/*
 * Tracks a level's end condition, either a move count or a timer, plus tug-of-war mode, and
 * decides whether play continues, ends in success or ends in failure. CheckGameModeHudObjects must
 * run first. It fetches the level HUD, turns on the move counter or timer, and for tug-of-war
 * spawns the rope and hooks its callback. Gameplay then reports back through CompletedMatch,
 * MatchedChain and RemoveMoveOrSecond, which can set endConditionsMet, read back by LevelHasEnded.
 * HasCompletedLevel combines HUD state, grid counts and score into a GameState, and the
 * shell-shock methods hand out the end-of-level reward once each.
 */
using UnityEngine;
using System;
using TorriRo;

public class LevelCompleteCheck : MonoBehaviour {
	/// <summary>
	/// Of these states, HasCompletedLevel returns only Playing, LevelEndBonusStart and
	/// LevelEndFailure.
	/// </summary>
	public enum GameState { Playing, LevelEndBonusStart, LevelEndBonusInProgress, LevelEndSuccess, LevelEndFailure, None };
	public WinConditions winConditions;
	/// <summary>
	/// hudTimer is assigned only for Timed levels and moveCounter only for Moves levels, so
	/// unchecked uses below rely on the end condition matching.
	/// </summary>
	private LevelHudTimer hudTimer;
	private MoveCountdown moveCounter;
	private ShellShockTimer shockTimer;
	private MenuLevelHud menu;

	public bool ExplosionEndedLevel { get; protected set; }

	private TugWarHandler tugWarHandle;
	/// <summary>
	/// Set by the timer running out, the rope reaching an end, the last move or EndLevel, and
	/// cleared only by LevelWillContinue.
	/// </summary>
	private bool endConditionsMet = false;

	/// <summary>
	/// hadShellShock and hadSpecialShells make their reward methods answer once; later calls return
	/// 0.
	/// </summary>
	private bool hadShellShock = false;
	private bool hadSpecialShells = false;

	// This is called from the MenuGame instance
	public void CheckGameModeHudObjects (WinConditions conditions) {
		winConditions = conditions;
		menu = GetHudMenu();
		// When the HUD is not the current menu, nothing is set up and the counters stay
		// unassigned.
		if(menu == null) return;
		menu.SetWinConditions(winConditions);
		ExplosionEndedLevel = false;

		// Only Moves and Timed turn on a HUD counter; any other end condition leaves both counters
		// unset.
		switch(winConditions.EndCondition){
		case eGameEndCondition.Moves:
			moveCounter = menu.MoveCounter;
			moveCounter.gameObject.SetActive(true);
			moveCounter.BeginLevel(winConditions.Moves.NumberOfMoves);
			menu.DisableExtraMovesIfApplicable();
			break;
		case eGameEndCondition.Timed:
			hudTimer = menu.LevelTimer;
			hudTimer.gameObject.SetActive(true);
			hudTimer.BeginLevel(winConditions.Timed.TimeAvailable);
			hudTimer.TimeRunOutAction = () => {
				// End condition met of level timer ending...
				SoundController.Instance.StopClip();
				// The flag is set before InvokeEndConditions so the grid sees the level as ended
				// when it evaluates.
				endConditionsMet = true;
				GridManager.Instance.InvokeEndConditions();
			};
			break;
		}

		//must happen second, as tug is innnit2
		switch(winConditions.GameMode){
		case eGameModes.TugOWar:
			// The prefab is loaded, instantiated at z -2 and parented under the HUD so it lives
			// and dies with the menu.
			GameObject tugObject = (GameObject) Resources.Load("Prefabs/GameComponents/TugWar");
			tugObject = Instantiate(tugObject, new Vector3(0,0,-2), Quaternion.identity);
			tugWarHandle = tugObject.GetComponent<TugWarHandler>();
			tugObject.transform.parent = this.menu.transform;
			tugWarHandle.StartWithInfo(
				winConditions.TugOWar.DeclineRatePerSecond,
				winConditions.TugOWar.BoostPerMatch,
				()=>{//rope is at threshold
					// Fires on either outcome of the rope. It only marks the board dirty rather
					// than invoking end conditions directly.
					endConditionsMet = true;
					GridManager.Instance.SetBoardIsDirty();
				});
		break;
		}
	}

	/// <summary>
	/// Removes one move or one second and pulses the matching counter; it does nothing for other
	/// end conditions.
	/// </summary>
	public void RemoveMoveOrSecond () {
		if (winConditions.EndCondition == eGameEndCondition.Moves){
			moveCounter.AddExtraMoves(-1);
			moveCounter.PulseShockwave();

		}else if (winConditions.EndCondition == eGameEndCondition.Timed){
			hudTimer.AddToTime(-1);
			hudTimer.PulseShockwave();
		}
	}

	private MenuLevelHud GetHudMenu () {
		MenuLevelHud hudMenu = MenuManager.Instance.GetCurrentMenu() as MenuLevelHud;
		if (hudMenu == null){
			AVDebug.LogError ("Fatal error! MenuLevelHud was expected to be the current menu.");
			return null;
	   	}

		return hudMenu;
	}

	public float GetTimeRemaining () {
		// Valid only on Timed levels, since hudTimer is not assigned otherwise.
		return hudTimer.LevelTimer;
	}

	public void AddTimeBonus (float seconds) {
		// The null checks make a bonus for the other mode a no-op.
		if ( hudTimer != null ) hudTimer.AddToTime(seconds);
	}

	public void AddMoveBonus (int moves) {
		if ( moveCounter != null ) moveCounter.AddExtraMoves(moves);
	}

	public void LevelWillContinue () {
		endConditionsMet = false;
		// Any end condition other than Moves takes the timer branch, so this expects a Timed level
		// there.
		if ( winConditions.EndCondition == eGameEndCondition.Moves ){
			moveCounter.AddExtraMoves(GameConstants.GameDefaults.LevelContinueMoves);
		}else{
			hudTimer.AddToTime(GameConstants.GameDefaults.LevelContinueTime);
		}
	}

	public void CompletedMatch () {
		// Matches made in the level editor consume no moves.
		if ( GridManager.Instance.LevelEditorMode ) return;

		// Short-circuit keeps moveCounter untouched unless this is a Moves level; AddMoveCompleted
		// returning true ends the level.
		if ( winConditions.EndCondition == eGameEndCondition.Moves && moveCounter.AddMoveCompleted() ) {
			endConditionsMet = true;
		}
	}

	public void MatchedChain () {
		if ( winConditions.GameMode == eGameModes.TugOWar && tugWarHandle != null ) {
			tugWarHandle.MatchCompleted();
		}
	}

	public bool LevelHasEnded () {
		return endConditionsMet;
	}

	/// <summary>
	/// Combines the pieces. When any optional check applies, success rests only on those checks and
	/// the score is ignored. Otherwise success needs the end condition met and at least the
	/// one-star score. For example, a Moves level needing all sand removed, with sand at 0 and
	/// moves left, returns LevelEndBonusStart. With no optional checks, moves run out and the score
	/// below OneStar, it returns LevelEndFailure.
	/// </summary>
	public GameState HasCompletedLevel () {
		// gameplay success booleans
		bool scoreValid = ScoreManager.Instance.Score >= winConditions.TargetScores.OneStar;
		bool conditionsValid = false;
		// optional gameplay boolean checks
		// Collection mode
		bool checksCollectables = false;
		bool collectableSuccess = false;
		// rear hazard
		bool checksRearHazard = false;
		bool rearHazardSuccess = false;
		// campfire
		bool checksCampfires = false; 
		bool campfireSuccess = false;
		// tug of war
		bool tugFailed = false;

		switch(winConditions.EndCondition){
		case eGameEndCondition.Moves:
			if ( moveCounter.HasMovesRunOut() ) {
				conditionsValid = true;
			}
			break;
		case eGameEndCondition.Timed:
			if ( hudTimer.HasTimeRunOut() ) {
				conditionsValid = true;
			}
			break;
		}

		MenuLevelHud hud = GetHudMenu();
		if ( hud != null) {
			switch(winConditions.GameMode){
			case eGameModes.Collection:
				checksCollectables = true;
				if ( hud.AreCollectablesComplete() ) collectableSuccess = true;
				
				break;
			case eGameModes.TugOWar:
				// Tug-of-war reuses the collectables flag. Before the rope hits an end,
				// collectableSuccess stays false, so the optional checks fail.
				checksCollectables = true;
				if ( tugWarHandle != null && tugWarHandle.HasHitEndCondition() ) {
					// Reaching either rope end counts as the end condition met; the rope's outcome
					// is carried by tugFailed.
					conditionsValid = true;
					collectableSuccess = true;
					tugFailed = !tugWarHandle.EndConditionWasSuccess();
				}
				break;
			}
		}

		if (winConditions.Options.RequiresAllSandRemoved) {

			checksRearHazard = true;
			rearHazardSuccess = GridManager.Instance.AmountOfRearHazard==0;

		}

		if (winConditions.Options.RequiresAllCampFiresLit) {

			// Starts from the total and subtracts each lit bonfire. For example, 4 bonfires with 3
			// lit leaves 1, so the campfire check fails.
			int unlitCount = GridManager.Instance.AmountOfBonfires;
			foreach(PieceObject bonfire in GridManager.Instance.bonfires) {
				if(bonfire.isLit)
					unlitCount--;
			}
			checksCampfires = true;
			campfireSuccess = unlitCount==0;
		}

	
		bool gameComplete = false;
	
		// win & lose, check conditions
		// failure already checked
		if(ExplosionEndedLevel) {
			gameComplete = false;
		}else {


			bool checksOptional = false;

			bool optionalSuccess = true;

			if (checksCollectables) {
				optionalSuccess &= collectableSuccess;
				checksOptional = true;
			}

			if (checksRearHazard) {
				optionalSuccess &= rearHazardSuccess;
				checksOptional = true;
			}

			if(checksCampfires) {
				optionalSuccess &= campfireSuccess;
				checksOptional = true;
			}

			if(winConditions.GameMode == eGameModes.TugOWar) {
				optionalSuccess &= !tugFailed;
				checksOptional = true;
			}

			if(checksOptional && optionalSuccess)
				gameComplete = true;
			else if(!checksOptional && conditionsValid)
				gameComplete = scoreValid;

		}
		// The level is over once the end condition is met, even if not complete, in which case it
		// is a failure.
		bool gameOver = conditionsValid || gameComplete || ExplosionEndedLevel;
		if (gameOver){
			// if gameOver, but complete 
			return gameComplete ? GameState.LevelEndBonusStart : GameState.LevelEndFailure;
		}else{
			return GameState.Playing;
		}
	}

	// The meat and potatoes of the end of game reward
	public int GetNumberOfShellsToConvert (){
		// only convert when player has the rewards
		if(hadSpecialShells) return 0;

		// The flag is set before the checks, so even a 0 result uses up the reward.
		hadSpecialShells = true;

		if (winConditions.EndCondition == eGameEndCondition.Moves){
			if (moveCounter != null){
				return (int)moveCounter.MovesRemaining;
			}
		}else if (winConditions.EndCondition == eGameEndCondition.Timed) {
			if ( hudTimer != null) {
				// The timer is truncated to whole seconds, so 12.8 seconds gives 12 shells.
				return (int)hudTimer.LevelTimer;
			}
		}
		
		return 0;
	}

	public float GetShellShockActivationTime () {
		// only show shell shock when player has shells
		if(hadShellShock) return 0;

		// Set before checking for remaining moves, so a later call returns 0 even if this one also
		// did.
		hadShellShock = true;

		// don't show shell shock when there's no moves left
		// need this here to let gametimer finish, normally this method is called before
		// gameState changes

		bool hasMovesLeft = false;


		if ( winConditions.EndCondition == eGameEndCondition.Moves){
			if (moveCounter != null){
				hasMovesLeft = moveCounter.MovesRemaining > 0;
			}
		}else if (winConditions.EndCondition == eGameEndCondition.Timed) {
			if ( hudTimer != null) {
				hasMovesLeft = hudTimer.LevelTimer>0;
			}
		}

		if(!hasMovesLeft)
			return 0;

		// 3 star = 5, 2 = 4, 1 = 3
		int starsAcquired = ScoreManager.Instance.GetStarsAcquired();
	
		// One to three stars give 3, 4 or 5 seconds; any other star count gives 0.
		if ( starsAcquired == 1 ) return 3;
		else if ( starsAcquired == 2 ) return 4;
		else if ( starsAcquired == 3 ) return 5;

		// shouldn't get here, but we'll account for it anyways
		return 0;
	}

	// Returns true if shell shock was activated
	public bool ActivateShellShockMode (float shockTimeToGive, Action OnComplete=null) {
		// A positive time swaps the HUD counter for the shock timer. A zero time runs OnComplete
		// at once so the caller's flow still continues.
		if(shockTimeToGive>0) {
			shockTimer = menu.ShockTimer;
			shockTimer.gameObject.SetActive(true);
			if ( winConditions.EndCondition == eGameEndCondition.Moves ){
				moveCounter.gameObject.SetActive(false);
			}else if (winConditions.EndCondition == eGameEndCondition.Timed) {
				hudTimer.gameObject.SetActive(false);
			}
			shockTimer.PrepareTimerWithTime(shockTimeToGive, OnComplete);
			return true;
		} else {
			if(OnComplete!=null)
				OnComplete();
			return false;
		}
	}

	public void RemoveTimeOrMovesWarningLabel () {
		if ( winConditions.EndCondition == eGameEndCondition.Moves ){
			moveCounter.RemoveWarningLabel();
		}else if (winConditions.EndCondition == eGameEndCondition.Timed) {
			hudTimer.RemoveWarningLabel();
			// On timed levels this also stops the clock.
			hudTimer.Pause();
		}
	}

	public void SetLevelPaused (bool isPaused) {
		if (winConditions.EndCondition == eGameEndCondition.Timed) {
			if(isPaused) {
				hudTimer.Pause();
			} else {
				hudTimer.Resume();
			}
		}
		// The rope is paused with the timer so it does not drain while the game is paused.
		if (winConditions.GameMode == eGameModes.TugOWar && tugWarHandle != null) {
			tugWarHandle.SetPaused (isPaused);
		}
	}

	public void EndLevel () {
		endConditionsMet = true;
		// Marks the level as ended by an explosion, which HasCompletedLevel always treats as
		// failure.
		ExplosionEndedLevel = true;
		GridManager.Instance.InvokeEndConditions();
	}

	public bool TugFailed () {
		if ( tugWarHandle == null) return false;
		// A score below one star counts as a tug failure even when the rope itself succeeded;
		// non-tug levels never fail here.
		if ( ScoreManager.Instance.Score < winConditions.TargetScores.OneStar ) return true;
		return !tugWarHandle.EndConditionWasSuccess();
	}

	void OnDestroy () {
		// Resume time, possibly shell shock paused it.
		Time.timeScale = 1f;
	}
}
