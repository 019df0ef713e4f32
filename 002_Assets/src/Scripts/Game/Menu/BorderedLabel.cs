using UnityEngine;

// A tk2dTextMesh drawn with a border: the border labels are copies of the text set behind it, in the background colour
public class BorderedLabel : MonoBehaviour
{
	public tk2dTextMesh[] borderLabels;

	[SerializeField]
	private Color backgroundColor = Color.white;

	private tk2dTextMesh label;

	private tk2dTextMesh Label
	{
		get
		{
			if (label == null)
			{
				label = GetComponent<tk2dTextMesh>();
			}
			return label;
		}
	}

	public Color foreground
	{
		get { return Label.color; }
		set { Label.color = value; }
	}

	public Color background
	{
		get { return backgroundColor; }
		set
		{
			backgroundColor = value;
			foreach (tk2dTextMesh border in borderLabels)
			{
				border.color = value;
			}
		}
	}

	// The border shows the same text as the label
	void LateUpdate()
	{
		foreach (tk2dTextMesh border in borderLabels)
		{
			if (border.text != Label.text)
			{
				border.text = Label.text;
				border.Commit();
			}
		}
	}
}
