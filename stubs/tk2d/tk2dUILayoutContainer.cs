// Stand-in for 2D Toolkit's tk2dUILayoutContainer (written from the game's calls): an ordered list of layouts, one world unit each.
using System.Collections.Generic;
using UnityEngine;

public class tk2dUILayoutContainer : tk2dUILayout
{
	[SerializeField] private List<tk2dUILayout> layouts = new List<tk2dUILayout>();

	internal float Length
	{
		get { return layouts.Count; }
	}

	public void AddLayoutAtIndex(tk2dUILayout layout, tk2dUILayoutItem item, int index)
	{
		layouts.Insert(Mathf.Clamp(index, 0, layouts.Count), layout);
	}

	public void RemoveLayout(tk2dUILayout layout)
	{
		layouts.Remove(layout);
	}
}
