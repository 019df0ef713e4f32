/*
 * Drives the HUD score ring: a numeric label, four rotating ring pieces and three star markers
 * placed along a 270 degree arc. ResetAnimator must run first, because it is the only place that
 * builds the star sprite array that SetStarScores and every star check use. SetStarScores stores
 * the thresholds and maximum and places the stars. AnimateToScore tweens the pieces and counts the
 * label up with iTween, lighting each star as the count passes it, and a follow-up coroutine snaps
 * everything to the final state. Awake registers the instance with ScoreManager.
 */
using UnityEngine;
using System.Collections;
using System;

public class ScoreAnimator : MonoBehaviour
{
    public int maxScore { get; set; }

    [SerializeField]
    private GameObject piece1;

    [SerializeField]
    private GameObject piece2;

    [SerializeField]
    private GameObject piece3;

    [SerializeField]
    private GameObject piece4;

    [SerializeField]
    private GameObject star1;

    [SerializeField]
    private GameObject star2;

    [SerializeField]
    private GameObject star3;

    [SerializeField]
    private ParticleSystem star1Effect;

    [SerializeField]
    private ParticleSystem star2Effect;

    [SerializeField]
    private ParticleSystem star3Effect;

    [SerializeField]
    private tk2dTextMesh scoreLabel;

    [SerializeField]
    private Animator model;

    private GameObject[] stars;

    private tk2dSprite[] starSprites;

    /// <summary>
    /// Star thresholds, star one to three, replaced by SetStarScores.
    /// </summary>
    private int[] scores = new int[3];

    /// <summary>
    /// Handle to the pending FixPieces coroutine so a newer AnimateToScore can cancel it.
    /// </summary>
    private IEnumerator fixPieces;

	void Awake()
	{
		TorriRo.Singleton<ScoreManager>.Instance.scoreAnimator = this;
	}

    public void ResetAnimator()
    {
        starSprites = new tk2dSprite[]{star1.GetComponent<tk2dSprite>(),star2.GetComponent<tk2dSprite>(),star3.GetComponent<tk2dSprite>()};
        scoreLabel.text = "0";
        for (int i = 0; i < 3; i++)
        {
            starSprites[i].SetSprite("hud-top-bar-star-unlit");
        }

        // Resting angles of the four pieces are 0, 270, 180 and 90 degrees, a quarter turn apart.
        piece1.transform.localEulerAngles = new Vector3(0f,0f,0f);
        piece2.transform.localEulerAngles = new Vector3(0f, 0f, 270f);
        piece3.transform.localEulerAngles = new Vector3(0f, 0f, 180f);
        piece4.transform.localEulerAngles = new Vector3(0f, 0f, 90f);
    }

    public void AnimateToScore(int score)
    {
        // Maps the score to a negative angle over 270 degrees, e.g. 500 of a 1000 maximum gives
        // -135; scores beyond the maximum are clamped to -270.
        float finalAngle = -(((float)score/(float)maxScore)* 270);

        if (finalAngle < -270)
        {
            finalAngle = -270;
        }

        Hashtable parameters = iTween.Hash("time", 0.5f, "z", finalAngle, "islocal", true, "easetype", iTween.EaseType.easeInOutSine);

        // Pieces turn by quarters: under 90 degrees only piece one moves, under 180 pieces one and
        // two, up to 270 pieces one to three; piece four never rotates here. The -135 example
        // moves pieces one and two.
        if (Mathf.Abs(finalAngle) < 90)
        {
            iTween.RotateTo(this.piece1, parameters);
        }
        else if (Mathf.Abs(finalAngle) >= 90 && Mathf.Abs(finalAngle) < 180)
        {
            iTween.RotateTo(this.piece1, parameters);
            iTween.RotateTo(this.piece2, parameters);
        }
        else if (Mathf.Abs(finalAngle) >= 180 && Mathf.Abs(finalAngle) <= 270)
        {
            iTween.RotateTo(this.piece1, parameters);
            iTween.RotateTo(this.piece2, parameters);
            iTween.RotateTo(this.piece3, parameters);
        }
            
        var currentScore = float.Parse(this.scoreLabel.text);
        // The label counts from its shown value to the new score over half a second, and every
        // step checks all three stars so each lights as the count passes its threshold.
        iTween.ValueTo(this.scoreLabel.gameObject, 
            iTween.Hash("from", currentScore,
                "to", (float)score,
                "time", 0.5f,
                "easetype", iTween.EaseType.easeInOutSine,
                "onupdate", (Action<object>)((newScore) =>
                {
                    var newScoreValue = (float)newScore;
                    this.scoreLabel.text = newScoreValue.ToString("#,0");
                    CheckStar(newScoreValue, this.scores[0], starSprites[0], 1);
                    CheckStar(newScoreValue, this.scores[1], starSprites[1], 2);
                    CheckStar(newScoreValue, this.scores[2], starSprites[2], 3);
                })
                )
                );

        // Cancels a snap pending from an earlier call so only the latest score's final state is
        // applied; the coroutine is only started while the object is active in the hierarchy,
        // since Unity cannot start coroutines on inactive objects.
        if (fixPieces != null)
            StopCoroutine(fixPieces);

        if (gameObject.activeInHierarchy == true)
        {
            fixPieces = FixPieces(0.55f, score, finalAngle);
            StartCoroutine(fixPieces);
        }
    }

    /// <summary>
    /// Runs 0.05 seconds after the 0.5 second tweens end and sets the star states and piece angles
    /// directly, in case the tweens did not complete.
    /// </summary>
    IEnumerator FixPieces(float delay,float finalScore, float finalAngle)
    {
		//Wait for itween to finish
        yield return new WaitForSeconds(delay);

		//Check for star in case game was paused
        CheckStar(finalScore, this.scores[0], starSprites[0], 1);
        CheckStar(finalScore, this.scores[1], starSprites[1], 2);
        CheckStar(finalScore, this.scores[2], starSprites[2], 3);

		//Check piece itween failed to perform
        if (Mathf.Abs(finalAngle) < 90)
        {
            piece1.transform.localEulerAngles = new Vector3(0f, 0f, finalAngle);
        }
        else if (Mathf.Abs(finalAngle) >= 90 && Mathf.Abs(finalAngle) < 180)
        {
            piece1.transform.localEulerAngles = new Vector3(0f, 0f, finalAngle);
            piece2.transform.localEulerAngles = new Vector3(0f, 0f, finalAngle);
        }
        else if (Mathf.Abs(finalAngle) >= 180 && Mathf.Abs(finalAngle) <= 270)
        {
            piece1.transform.localEulerAngles = new Vector3(0f, 0f, finalAngle);
            piece2.transform.localEulerAngles = new Vector3(0f, 0f, finalAngle);
            piece3.transform.localEulerAngles = new Vector3(0f, 0f, finalAngle);
        }
    }

    void CheckStar(float intermittentValue, int target, tk2dSprite starSprite, int star)
    {
        // The sprite name check makes each star light only once per reset, so its trigger, sound
        // and particles don't repeat on later tween steps.
        if (intermittentValue >= target && starSprite.CurrentSprite.name != "hud-top-bar-star-lit")
        {
            model.SetTrigger("Spin");
            starSprite.SetSprite("hud-top-bar-star-lit");
            // Any star number other than 1 or 2 is handled as star three.
            if (star == 1)
            {
                TorriRo.Singleton<SoundController>.Instance.PlayClipImmediately(SoundController.ClipName.Star01);
                star1Effect.Play();
            }
            else if (star == 2)
            {
                TorriRo.Singleton<SoundController>.Instance.PlayClipImmediately(SoundController.ClipName.Star02);
                star2Effect.Play();
            }
            else
            {
                TorriRo.Singleton<SoundController>.Instance.PlayClipImmediately(SoundController.ClipName.Star03);
                star3Effect.Play();
            }
        }
    }

    public void SetStarScores(int star1Score, int star2Score, int star3Score, int max)
    {
        this.maxScore = max;

        scores = new int[] { star1Score, star2Score, star3Score };

        stars = new GameObject[] { star1, star2, star3 };

        for (int i = 0; i < scores.Length; i++)
        {
            var currentScore = scores[i];
            var star = stars[i];

            // The variable named radians holds degrees until converted: start at -135 and subtract
            // the threshold's share of 270, e.g. half the maximum gives -270 degrees, which lands
            // at (0, 1.52) on the 1.52 radius circle.
            float percent = (float)currentScore / (float)maxScore;            
            float radians = -135f;
            //Apply Angle (270 for 100%)
            radians -= (percent * (270));

            //Convert Degrees to Radians
            const float RadToDeg = 180.0f / Mathf.PI;
            const float DegToRad = 1 / RadToDeg;
            radians *= DegToRad;

            //Apply Positions
            float radius = 1.52f;
            float x = radius * Mathf.Cos(radians);
            float y = radius * Mathf.Sin(radians);
            star.transform.localPosition = new Vector3(x, y, star.transform.localPosition.z); 

            //Apply Rotation
            float angle = radians * RadToDeg;
            // The star's z rotation is its position angle minus 90 degrees, e.g. -360 for the
            // half-maximum star.
            angle -= 90;
            star.transform.localEulerAngles = new Vector3(0, 0, angle);
            
            starSprites[i].SetSprite("hud-top-bar-star-unlit");
        }


    }

    /// <summary>
    /// Checks from the highest threshold down and returns the first one met, using ScoreManager's
    /// current score rather than the animated label.
    /// </summary>
    public int GetStarsAcquired()
    {
        var score = TorriRo.Singleton<ScoreManager>.Instance.Score;

        if (score >= scores[2])
        {
            return 3;
        }
        if (score >= scores[1])
        {
            return 2;
        }
        if (score >= scores[0])
        {
            return 1;
        }

        return 0;
    }
}
