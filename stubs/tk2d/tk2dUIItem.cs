// Stand-in for 2D Toolkit's tk2dUIItem (written from the game's calls): a host taps it with Press then Release.
using System;
using UnityEngine;

public class tk2dUIItem : MonoBehaviour
{
	[field: NonSerialized] public event Action OnDown;
	[field: NonSerialized] public event Action OnUp;
	[field: NonSerialized] public event Action OnClick;

	// A click can also be wired in the prefab: the method named here is sent to the target object
	[HideInInspector] public GameObject sendMessageTarget;
	public string SendMessageOnClickMethodName = "";

	public bool Press(tk2dUITouch touch = default(tk2dUITouch))
	{
		if (OnDown != null) OnDown();
		return true;
	}

	public void Release()
	{
		if (OnUp != null) OnUp();
		if (OnClick != null) OnClick();
		if (sendMessageTarget != null && SendMessageOnClickMethodName != "") sendMessageTarget.SendMessage(SendMessageOnClickMethodName);
	}
}
