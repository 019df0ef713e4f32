/*
 * Sand hazard of up to two layers using sprites sand01 and sand02. All layers are turned by one
 * shared random quarter turn, and each removed layer scores a fixed constant.
 */
using UnityEngine;
using TorriRo;

public class RearHazardHandler : HazardBase 
{

	public RearHazardHandler() : base()
	{
	}

	override protected void RotatePieces(){
		// Random.Range with int arguments excludes 4, so the angle is 0, 90, 180 or 270.
		float angle = Random.Range(0, 4)*90;

		if (AmountOfHazard >= 1)
		{
			hazards[0].transform.localEulerAngles = new Vector3(0,0,angle);
		}

		if (AmountOfHazard >= 2)
		{
			hazards[1].transform.localEulerAngles = new Vector3(0,0,angle);
		}
	}

	override protected void SetSprite(int i)
	{ 
		if(i==0){
			hazards[0].GetComponent<tk2dSprite>().SetSprite("sand01");
		}else if(i==1){
			hazards[1].GetComponent<tk2dSprite>().SetSprite("sand02");
		}
	}

	override protected void HandleScore()
	{
		ScoreManager.Instance.AddFixedValueToScore(GameConstants.Scoring.SandScore);
	}
}
