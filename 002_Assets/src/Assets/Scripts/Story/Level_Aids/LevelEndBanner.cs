/*
 * Shows a banner that rises from below the screen over a fade layer, animates its model, leaves
 * again and then runs a continuation. ShowEndMessageWithContinueHandler starts two timed
 * coroutines side by side. AutoContinue drives the model and the exit tween, and ContinueAction
 * calls the stored handler once, 0.3 s after the exit begins.
 */
using UnityEngine;
using System.Collections;
using TorriRo;
using System;

using Debug = UnityEngine.Debug;

public class LevelEndBanner : MonoBehaviour
{
    private float offScreenAmount;
    
    [SerializeField]
    private tk2dTextMesh Text;
    
    [SerializeField]
    private tk2dSprite FadeLayer;
    
    [SerializeField]
    private float initialDelay = 0.5f;
    
    [SerializeField]
    private float moveUpSpeed = 0.5f;
    
    [SerializeField]
    private float holdDelayBeforeExit = 3f;
    
    [SerializeField]
    private float holdDelayBeforeAnim = 0.8f;

    [SerializeField]
    private GameObject Panel;

    [SerializeField]
    private Animator model;

    [SerializeField]
    private iTween.EaseType enterEase;

    [SerializeField]
    private iTween.EaseType exitEase;

    private System.Action _contAction;

    /////////////////
    /// Callbacks ///
    /////////////////

    public void ShowEndMessageWithContinueHandler(System.Action continueAction, string endMessage = null)
    {
        // This is the world Y of a point 1.45 screen heights up. The panel starts this far below
        // and exits this far above, so it begins and ends off screen.
        offScreenAmount = Camera.main.ScreenToWorldPoint(new Vector3(0f, Screen.height * 1.45f, 0f)).y;

        if (endMessage != null)
        {
            Text.text = endMessage;
        }
        
        gameObject.SetActive (true);
        
        gameObject.transform.position = new Vector3(0f, 0f, -0.3f);
        
        FadeLayer.gameObject.SetActive(true);
        _contAction = continueAction;
        FadeLayer.color = new Color(1f, 1f, 1f, 1f);
        
        AViTween.FadeFrom(FadeLayer.gameObject, 0f, 1f, moveUpSpeed, 0f, null, iTween.LoopType.none);

        model.SetTrigger("FlapUp");
        Panel.transform.localPosition = new Vector3(0f, -offScreenAmount, 0f);
        
        iTween.MoveTo(Panel, iTween.Hash("time", moveUpSpeed, "delay", initialDelay, "position", new Vector3(0, -2.23f, 0), "easeType", enterEase, "looptype", "none", "islocal", true));
        
        StartCoroutine("AutoContinue");
        StartCoroutine(ContinueAction());
    }

	IEnumerator AutoContinue()
	{
        yield return new WaitForSeconds(holdDelayBeforeAnim);
        model.SetTrigger("FlapForward");
        // The second wait subtracts the first, so with the defaults the exit starts 3 s after the
        // coroutine begins: 0.8 s to the flap, then 2.2 s more.
        yield return new WaitForSeconds(holdDelayBeforeExit - holdDelayBeforeAnim);
        CloseBanner();    
	}

    private void CloseBanner()
    {
        model.SetTrigger("FlapUp");
        iTween.MoveTo(Panel, iTween.Hash("time", moveUpSpeed, "position", new Vector3(0, offScreenAmount, 0), "easeType", exitEase, "looptype", "none", "islocal", true));
        AViTween.FadeTo(FadeLayer.gameObject, 0f, moveUpSpeed, 0f, null, iTween.LoopType.none, iTween.EaseType.easeOutExpo);
        
        // Destruction waits for the exit tween of moveUpSpeed seconds, 0.5 s by default, so the
        // object is removed at 3.5 s.
        Destroy(gameObject, moveUpSpeed);
    }

    IEnumerator ContinueAction()
    {
        yield return new WaitForSeconds(holdDelayBeforeExit + 0.3f); // 0.3 for exiting animaiton
    
        if (_contAction != null)
        {
            _contAction();
            // Cleared after the call so the handler runs at most once; with the defaults it fires
            // at 3.3 s, before the destroy.
            _contAction = null;        
        }
    }
}
