/*
 * Plays the shell-shock intro. The title and subtitle slide in from opposite off-screen sides,
 * drift near the centre, then slide out, after which the object destroys itself.
 * ShellShockDismissed fires at most once, either when the slide-out begins or on the first tap.
 * Taps are ignored until the loop sound starts 1.75 seconds in, and a third tap destroys the
 * object early.
 */
using UnityEngine;
using System.Collections;
using System;
using TorriRo;

public class ShellShockDisplay : MonoBehaviour {

	[SerializeField]
	GameObject title;
	[SerializeField]
	GameObject subtitle;
	[SerializeField]
	GameObject[] handTargets;

	public Action ShellShockDismissed;

	private int currentHandPosition;
	private int tapCount;
	private bool hasDismissed;

	float handFadeTime = 0.1f;
	float animateAwayTime = 0.3f;
	float animateMiddleTime = 1.5f;

	public bool UserCanInteract { get; protected set; }

	void Awake() {
		SoundController.Instance.PlayClipImmediately (SoundController.ClipName.ShellShockStart);
		UserCanInteract = false;
		
		StartCoroutine(PlayLoopSound());

		// Twice the screen width, or the height in landscape, puts both texts fully off-screen
		// before they slide in.
		float x = Utility.ScreenSizeWorldspace.x * 2;
		if (OrientationManager.Instance.IsOrientationLandscape ()) {
			x = Utility.ScreenSizeWorldspace.y * 2;
		}
		Vector3 titleStartPos = title.transform.localPosition;
		title.transform.localPosition = new Vector3(-x, titleStartPos.y, titleStartPos.z);
		Vector3 subtitleStartPos = subtitle.transform.localPosition;
		subtitle.transform.localPosition = new Vector3(x, subtitleStartPos.y, subtitleStartPos.z);
		AnimateInTitle();
	}

	IEnumerator PlayLoopSound() {
		yield return new WaitForSeconds(1.75f);

		SoundController.Instance.StreamAudioClip(SoundController.ClipName.ShellShockLoop);
		EnableUserInput();
	}

	void AnimateInTitle() {
		// Steps chain through iTween oncomplete messages: AnimateMiddleTitle, then
		// AnimateAwayTitle, then ForceDismissShellShockTutorial.
		Animate(0.2f, animateAwayTime, -1, "AnimateMiddleTitle", iTween.EaseType.easeOutExpo);
	}
	
	void AnimateMiddleTitle() {
		FadeInHand();
		// Drifts linearly from the centre to an offset of 1 over animateMiddleTime.
		Animate(0, animateMiddleTime, 1, "AnimateAwayTitle", iTween.EaseType.linear);
	}

	void AnimateAwayTitle() {
		ConvertPieces();
		float x = Utility.ScreenSizeWorldspace.x * 2;
		if ( OrientationManager.Instance.IsOrientationLandscape() ) {
			x = Utility.ScreenSizeWorldspace.y * 2;
		}
		Animate(0, animateAwayTime*2, x, "ForceDismissShellShockTutorial", iTween.EaseType.easeOutExpo);
	}

	void Animate(float delay, float time, float target, string onComplete, iTween.EaseType tween = iTween.EaseType.easeOutExpo) {
		// The title moves to target while the subtitle moves to its negative, so they travel in
		// opposite directions.
		iTween.MoveTo(title, iTween.Hash("delay", delay, "time", time, "x", target, "islocal", true, "easetype", tween));
		Hashtable h = iTween.Hash("delay", delay, "time", time, "x", -target, "islocal", true, "easetype", tween);
		// Only the subtitle tween carries the callback, so each step is triggered once.
		if (onComplete != null) {
			h.Add("oncompletetarget", gameObject);
			h.Add("oncomplete", onComplete);
		}
		iTween.MoveTo(subtitle, h);
	}

	void FadeOutHand() {
	}

	void MoveHand() {
	}

	void FadeInHand() {
	}

	void EnableUserInput() {
		UserCanInteract = true;
	}

	void ConvertPieces() {
		if (ShellShockDismissed != null) ShellShockDismissed();
		// Cleared after firing so the tap path and the slide-out path cannot both trigger it.
		ShellShockDismissed = null;
	}

	public void DismissShellShockTutorial() {
		if (!UserCanInteract) return;
		tapCount++;
		if (tapCount==1) {
			ConvertPieces();
		}
		if (tapCount>=3) ForceDismissShellShockTutorial();
	}

	public void ForceDismissShellShockTutorial() {
		// hasDismissed stops the tween callback and the third tap from destroying the object
		// twice.
		if (!hasDismissed && gameObject!=null) {
			hasDismissed=true;
			Destroy (gameObject);
		}
	}

}
