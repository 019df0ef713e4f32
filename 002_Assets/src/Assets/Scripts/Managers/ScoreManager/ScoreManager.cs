/*
 * Holds the running score, a capped multiplier and a combo count, and turns score gains into HUD
 * feedback. AddToScore multiplies by the current multiplier, while the fixed-value methods add
 * unchanged. AnimateScore plays a combo sound and animates only the score gained since the last
 * animation, updating the ScoreAnimator ring and spawning a floating label that fades and is
 * destroyed. Reset clears score, multiplier, combo and the animation baseline, and resets the ring
 * when one is registered.
 */
using UnityEngine;
using System.Runtime.CompilerServices;

public class ScoreManager : TorriRo.Singleton<ScoreManager>
{
    /// <summary>
    /// Set by ScoreAnimator.Awake; AnimateScore returns 0 while it is null.
    /// </summary>
    public ScoreAnimator scoreAnimator = null;
    public tk2dTextMesh scoreLabelPrefab = null;
	public int Multiplier { get; protected set; }
	public int Score { get; protected set; }
	/// <summary>
	/// Score at the last animation; its difference to Score is what the next AnimateScore shows.
	/// </summary>
	private int lastAnimatedScore = 0;
    private int combo = 0;
	public float scoreTimeout = 3f;
	public float scoreMoveUpAmount = 1f;
	
	public ScoreManager()
	{
		this.Multiplier = 1;
	}

    public void IncrementMultiplier()
    {
		// Multiplier and combo each stop at their GameConstants caps, so further increments leave
		// them there.
		if(this.Multiplier < GameConstants.Scoring.MaxMultiplier)
		{
			this.Multiplier ++;
		}
        
        if (this.combo < GameConstants.Scoring.MaxCombo)
        {
            this.combo ++;
        }
    }

    public void ResetMultiplier()
    {
		Multiplier = 1;
        this.combo = 0;
    }
	
	public void AddToScore(int baseScore)
	{
		AddFixedValueToScore(baseScore * Multiplier);
	}

	public void AddFixedValueToScore(int s)
	{
		Score += s;
	}
	
	public void AddFixedValueToScoreAndAnimate(int score, Vector2 position, Color color)
	{
		AddFixedValueToScore(score);
		AnimateScoreValue(position, color, score);
	}

	private void ResetScore()
	{
		Score = 0;
	}

	public int GetStarsAcquired()
	{
		return this.scoreAnimator.GetStarsAcquired();
	}

    /// <summary>
    /// Synchronized takes a lock on the instance for the whole call.
    /// </summary>
    [MethodImpl(MethodImplOptions.Synchronized)]
	public int AnimateScore(Vector2 animationPosition, Color color)
	{
        if (this.scoreAnimator == null)
        {
            return 0;
        }

        // Picks the clip that many entries after Combo1 in the enum, e.g. combo 2 plays the clip
        // two places after Combo1.
        var soundToPlay = (SoundController.ClipName)((int)SoundController.ClipName.Combo1 + this.combo);
        TorriRo.Singleton<SoundController>.Instance.PlayClipImmediately(soundToPlay);

		//The given score includes last combo times, we will add only the new portion to the score
		int scoreToAnimate = this.Score - this.lastAnimatedScore;
		
		// A zero or negative gain returns early with no label and no baseline update.
		if(scoreToAnimate < 1)
		{
			return scoreToAnimate;
		}
		
        AnimateScoreValue(animationPosition, color, scoreToAnimate);
        
		return scoreToAnimate;
	}
	
	private void AnimateScoreValue(Vector2 animationPosition, Color color, int scoreToAnimate)
	{
		scoreAnimator.AnimateToScore(Score);

		Vector3 labelPosition = new Vector3(animationPosition.x, animationPosition.y, scoreLabelPrefab.transform.position.z);
		// labelPosition is changed after the label spawns, so the move target is offset slightly
		// right, down and back from the start point.
		GameObject newScoreLabel = Instantiate(scoreLabelPrefab.gameObject, labelPosition, Quaternion.identity);

        labelPosition.x += 0.05f;
        labelPosition.y -= 0.05f;
        labelPosition.z += 0.01f;

		//Change text
		tk2dTextMesh textMesh = newScoreLabel.GetComponent<tk2dTextMesh>();
        textMesh.text = scoreToAnimate.ToString();

		BorderedLabel borderedLabel = newScoreLabel.GetComponent<BorderedLabel>();
        borderedLabel.foreground = color;
        borderedLabel.background = Color.white;

		//Fade out
		iTween.MoveTo(newScoreLabel, labelPosition + new Vector3(0,scoreMoveUpAmount,0), scoreTimeout);
		// With the default 3 second timeout the label fades over 0.2 seconds starting at 1 second
		// and is destroyed at 3 seconds; the fade tween runs on the manager's object, not the
		// label.
		iTween.ValueTo(this.gameObject, iTween.Hash("delay", scoreTimeout/3f, "from", 1, "to", 0, "time", 0.2f,
                    "onupdate", (System.Action<object>)((alpha) =>
                    {
                        Color foreground = borderedLabel.foreground;
                        foreground.a = (float)alpha;
                        borderedLabel.foreground = foreground;

                        Color border = borderedLabel.background;
                        border.a = (float)alpha;
                        borderedLabel.background = border;
                    }
                )));

        Destroy(newScoreLabel, scoreTimeout);
		
		// The baseline becomes the full score, so AddFixedValueToScoreAndAnimate moves it too.
		this.lastAnimatedScore = Score;
	}
	
	public void Reset()
	{
		ResetMultiplier();
		ResetScore();
		this.lastAnimatedScore = 0;

        if (scoreAnimator != null)
        {
            scoreAnimator.ResetAnimator();
        }
	}
}
