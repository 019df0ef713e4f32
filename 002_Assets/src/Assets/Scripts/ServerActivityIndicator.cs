/*
 * Shows a spinning busy indicator while any server request is open, counting overlapping requests,
 * and shows an error indicator for a few seconds after a failed one. Each HasStartedServerRequest
 * call should be matched by one HasEndedServerRequest call so the count returns to zero.
 */
using UnityEngine;

public class ServerActivityIndicator : MonoBehaviour {
	public GameObject activityIndicator;
	public GameObject errorIndicator;
	float secondsPerFrame = 0.1f;
	float rotationPerFrame = 30;
	float lastFrameChangeTime;
	float errorRemainTime = 5;
	float lastErrorTime;
	/// <summary>
	/// Number of requests started but not yet ended; the busy indicator is shown only on the change
	/// from zero to one.
	/// </summary>
	int activeServerRequests = 0;
	bool errorIsShowing = false;
	
	// Use this for initialization
	void Start () {
		activityIndicator.SetActive(false);
		errorIndicator.SetActive(false);
		// set indicator to render in front of other things in the scene
		activityIndicator.transform.position = new Vector3(activityIndicator.transform.position.x, activityIndicator.transform.position.y, -9);
		errorIndicator.transform.position = new Vector3(errorIndicator.transform.position.x, errorIndicator.transform.position.y, -9.01f);
		// set indicator camera
		GetComponent<tk2dCameraAnchor>().AnchorCamera = Camera.main;
	}
	
	public void HasStartedServerRequest() {
		if (activeServerRequests == 0) {
			activityIndicator.SetActive(true);
		}
		activeServerRequests ++;
	}

	public void HasEndedServerRequest(bool withError, string message) {
		// While an error is showing, the busy indicator is left visible here; Update hides it once
		// the error expires and no requests remain.
		activeServerRequests --;
		if (withError == true) {
			TorriRo.AVDebug.LogError ("Server activity indicator received error with message: " + message);
			errorIndicator.SetActive (true);
			lastErrorTime = Time.time;
			errorIsShowing = true;
		}else if (errorIsShowing == false) {
			if (activeServerRequests == 0) {
				activityIndicator.SetActive(false);
			}
		}
	}

	// Update is called once per frame
	void Update () {
		// hide error after a few seconds
		if (errorIsShowing == true) {
			// With an error logged at time 10, the error indicator hides at time 15.
			if ((Time.time >= (lastErrorTime + errorRemainTime))) {
				errorIsShowing = false;
				errorIndicator.SetActive(false);
				if (activeServerRequests == 0) {
					activityIndicator.SetActive(false);
				}
			}
		}else {
			// show busy indicator
			if (activeServerRequests > 0) {
				// Rotates in 30-degree steps, at most one step per frame and no more often than
				// every 0.1 seconds.
				if (Time.time >= (lastFrameChangeTime + secondsPerFrame)) {
					activityIndicator.transform.Rotate(new Vector3(0, 0, -rotationPerFrame));
					lastFrameChangeTime = Time.time;
				}
			}
		}
	}
}
