/*
 * Drives a tug-of-war rope whose value starts at 0.5, drains by the decline rate per second while
 * running, and rises by the boost on each match. Reaching 1 is success and reaching 0 is failure;
 * either fires the registered callback once and stops the rope. The rope sprite eases toward a
 * position proportional to the value across a width derived from the grid. StartWithInfo leaves it
 * stopped, so nothing drains or boosts until SetPaused(false) runs.
 */
using UnityEngine;
using System;
using TorriRo;

public class TugWarHandler : MonoBehaviour
{
	public tk2dTiledSprite TiledRope;
	public tk2dSprite LeftMarker;
	public tk2dSprite RightMarker;

	private tk2dCamera cam;
	private float totalTugWidth;

	/// <summary>
	/// Ranges from 0 to 1, with 0.5 as the centre.
	/// </summary>
	private float currentValue = 0.5f;

	private float deteriationRate = 0.1f;
	private float matchBoost = 2f;

	private bool isRunning;
	private bool hasHitEndCondition;
	private bool conditionSuccess;

	private Action RopeHasHitTargetZone;

	private void Start ()
	{
		cam = GridCameraContainer.Instance.GridCamera;
		
		if (cam == null) cam = FindObjectOfType<tk2dCamera>();
		SetupTugOfWarLength();
	}

	private void SetupTugOfWarLength ()
	{
		MeshRenderer meshRenderer = TiledRope.GetComponent<MeshRenderer>();
		gameObject.transform.localScale = new Vector3(1,1,1);
		// Divides out the current scale to get the rope's width at scale 1.
		float originalSize = meshRenderer.bounds.size.x / TiledRope.gameObject.transform.localScale.x;

		float targetSize = cam.ScreenExtents.width / originalSize;

		Vector2 dims = TiledRope.dimensions;
		dims.x *= targetSize * 2.1f;
		TiledRope.dimensions = dims;
		// The markers sit at half this width on each side, matching where the value reaches 0 or
		// 1.
		totalTugWidth = GridManager.Instance.GridWidth * 1.58f + .22f; 
		LeftMarker.transform.localPosition = new Vector3(-0.5f * totalTugWidth, 0, 0.01f);
		RightMarker.transform.localPosition = new Vector3(0.5f * totalTugWidth, 0, 0.01f);
	}

	public void StartWithInfo (float rateOfDecline, float boostPerMatch, Action completeAction) {
		// Uses +=, so calling StartWithInfo again adds another callback rather than replacing it.
		RopeHasHitTargetZone += completeAction;

		currentValue = 0.5f;
		deteriationRate = rateOfDecline;
		matchBoost = boostPerMatch;

		isRunning = false;
		hasHitEndCondition = false;
		conditionSuccess = false;
	}

	public void MatchCompleted () {
		if ( !isRunning) {
			return;
		}
		
		currentValue += matchBoost;

		// Clamped at 1. For example, a boost of 0.25 from 0.8 gives 1.05, which becomes 1 and ends
		// in success.
		if ( currentValue >= 1f ) {
			currentValue = 1f;
			
			isRunning = false;
			hasHitEndCondition = true;
			conditionSuccess = true;
			
			if (RopeHasHitTargetZone != null ) RopeHasHitTargetZone();
		}
	}

	public bool HasHitEndCondition () {
		return hasHitEndCondition;
	}

	public bool EndConditionWasSuccess () {
		return conditionSuccess;
	}

	public void SetPaused (bool paused) {
		isRunning = !paused;
	}

	void Update ()
	{

		// Keeps easing after an end is hit so the rope settles at its final position.
		if ( isRunning || hasHitEndCondition ) {

			
			if (!hasHitEndCondition) {
				currentValue -= deteriationRate*Time.deltaTime;
			}
			
			// For example, a value of 0.75 with a width of 10 targets 2.5, and each frame the rope
			// covers 10% of the remaining gap.
			float targetDelta = (currentValue-0.5f)*totalTugWidth;
			float ropeX = TiledRope.transform.localPosition.x;
			float newPos = ropeX + (targetDelta-ropeX) * .1f;
			
			TiledRope.transform.localPosition = new Vector3(newPos, 0,0);

			if ( currentValue <= 0f && !hasHitEndCondition ) {
				isRunning = false;
				hasHitEndCondition = true;
				conditionSuccess = false;
				
				if (RopeHasHitTargetZone != null ) RopeHasHitTargetZone();
			}
		}
	}
}
