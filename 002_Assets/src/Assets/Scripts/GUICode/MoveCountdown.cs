/*
 * Tracks the moves left in a level and shows them in a text mesh, with -1 meaning unlimited and
 * shown as an infinity sign. Each AddMoveCompleted decrements the count and reports whether moves
 * have run out. Landing on exactly five spawns a translated warning label and enables the bounce
 * on the extra-moves background, which AddExtraMoves and RemoveWarningLabel switch off again.
 */
using UnityEngine;

public class MoveCountdown : MonoBehaviour
{
	private const int UnlimitedMoves = -1;

	public tk2dTextMesh CounterText;

	[SerializeField] private GameObject moreMovesBackground;
	[SerializeField] private OscillationAnimation moreMovesBounce;

	private int m_movesRemaining = 0;
	private GameObject warningObject;
	public ParticleSystem shockwave;
	private float warningMoves = 5f;

	public bool Unlimited { get; protected set; }

	public float MovesRemaining 
	{ 
		get{ return m_movesRemaining; } 
	}

	public void BeginLevel(int movesForLevel)
	{
		m_movesRemaining = movesForLevel;
		moreMovesBounce.enabled = false;

		// Only the exact value -1 means unlimited; any other negative count reports as already run
		// out.
		Unlimited = movesForLevel == UnlimitedMoves;

		if(Unlimited == true)
		{
			CounterText.text = "∞";
			CounterText.scale = new Vector3(0.85f, 0.85f,1f);

			var localPos = CounterText.transform.localPosition;
			localPos.y -= 0.1f;
			CounterText.transform.localPosition = localPos;
		}
		else
		{
			CounterText.text = m_movesRemaining.ToString();
		}
	}

	public bool HasMovesRunOut()
	{
		if(Unlimited == true)
		{
			return false;
		}
		else
		{
			return m_movesRemaining <= 0;
		}
	}

	public bool AddMoveCompleted()
	{
		if(Unlimited == true)
		{
			return false;
		}

		m_movesRemaining --;
		CounterText.text = m_movesRemaining.ToString();

		// The int count is compared with the float threshold, so the warning appears only on the
		// move that leaves exactly five.
		if(m_movesRemaining == warningMoves)
		{
			var warningPrefab = (GameObject)Resources.Load("Prefabs/GameComponents/WarningLabel");
			warningObject = Instantiate(warningPrefab);
			warningObject.transform.position = Vector3.zero;
			var warningPopup = warningObject.GetComponentInChildren<GridWarningAnimation>();
			warningPopup.WarningText.text = Language.Translate("Game.FiveMovesRemaining");
			this.moreMovesBounce.enabled = true;
		}
		
		// The extra-moves background is hidden once the count reaches zero or below.
		if(m_movesRemaining <= 0)
		{
			moreMovesBackground.SetActive(false);
		}

		return m_movesRemaining <= 0;
	}

	public void AddExtraMoves(int movesToAdd)
	{
		TorriRo.Singleton<SoundController>.Instance.PlayClipImmediately(SoundController.ClipName.ExtraTimeAdded);

		m_movesRemaining += movesToAdd;
		CounterText.text = m_movesRemaining.ToString();

        // The background returns only when moves are positive and the grid manager allows the
        // button; a total above five then turns the bounce back off.
        if (m_movesRemaining > 0 && TorriRo.Singleton<GridManager>.Instance.ShouldAddExtraMovesButton())
        {
            moreMovesBackground.SetActive(true);
            this.moreMovesBounce.enabled = true;
        }

		if(m_movesRemaining > this.warningMoves)
		{
			this.moreMovesBounce.enabled = false;
		}
	}
	
	public void RemoveWarningLabel()
	{
		this.moreMovesBounce.enabled = false;

		if(warningObject != null)
		{
			Destroy(warningObject);
		}
	}

    public void PulseShockwave()
    {
        shockwave.Clear();
        shockwave.Play();
    }

}
