// Stand-in for 2D Toolkit's tk2dUIScrollableArea (written from the game's calls): holds the content, scrolls nothing.
using UnityEngine;

public class tk2dUIScrollableArea : MonoBehaviour
{
	public GameObject contentContainer;
	public tk2dUILayoutContainer ContentLayoutContainer;
	public float ContentLength;

	public float MeasureContentLength()
	{
		return ContentLayoutContainer == null ? 0f : ContentLayoutContainer.Length;
	}
}
