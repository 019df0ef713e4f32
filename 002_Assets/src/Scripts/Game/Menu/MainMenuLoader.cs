/*
 * Starts the app: it keeps itself across scene loads, sets frame rate, sleep and touch options,
 * picks tk2d's 1x or 2x assets by memory size, and starts the SDK and ad services. Whichever comes
 * first, the AVFacebook init callback or a 5-second timeout, sets delayedLoadHasStarted and starts
 * DelayedLoad, so scene 1 loads only once.
 */
using UnityEngine;
using System.Collections;
using System;
using TorriRo;
public class MainMenuLoader : MonoBehaviour {
	
	public StretchBackground backgroundStretch;
	
	private bool delayedLoadHasStarted = false;
	
	void Start () {
		DontDestroyOnLoad(gameObject);

		Input.multiTouchEnabled = false;
		Application.targetFrameRate = 60;
		
		Screen.sleepTimeout = SleepTimeout.NeverSleep;
		
		Time.timeScale = 1;
		
		int mem = SystemInfo.systemMemorySize;
		
		// Devices reporting 1024 MB or less get the 1x set.
		if(mem <= 1024){
			tk2dSystem.CurrentPlatform = "1x";
		}else{
			tk2dSystem.CurrentPlatform = "2x";
		} 

		backgroundStretch.StretchToFullScreen();
		
		DateTime timeStarted = DateTime.Now;
		
		// The handler is subscribed before Initialize is called, so a completion raised during
		// that call is still caught.
		AVFacebook.Instance.OnInitComplete += () => {
			// delete the delegate so it doesn't try and get called again.. some issues with this
			AVFacebook.Instance.OnInitComplete = null;
			StopCoroutine("SdkLoadFailCatch");
			
			TimeSpan FBSDKLoadTime = DateTime.Now - timeStarted;
			
			if(!delayedLoadHasStarted){
				delayedLoadHasStarted = true;
				StartCoroutine(DelayedLoad());
			}
		};
		
		AVUnityAdManager.Instance.Init();
		AVFacebook.Instance.Initialize();
		InAppUnity.Instance.RequestPurchasePrices();
		AVInterstitialManager.Instance.CreateInterstitial();

		AVHouseAdManager.Instance.GetXMLFromServer(true); 
		Singleton<HouseAdsTrackingServerInterface>.Instance.Init();
		
		StartCoroutine("SdkLoadFailCatch");
	}

	IEnumerator SdkLoadFailCatch(){
	
		yield return new WaitForSeconds(5);

		if (!delayedLoadHasStarted) {
			delayedLoadHasStarted = true;
			AVFacebook.Instance.OnInitComplete = null;

			StartCoroutine(DelayedLoad());
		}
	}
	
	IEnumerator DelayedLoad(){		
		yield return new WaitForEndOfFrame();
		Application.LoadLevel(1);
		
		Destroy(gameObject);
	}
}
