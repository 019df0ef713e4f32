using System;
using System.Collections.Generic;
using UnityEngine;

namespace TorriRo
{
	// The system's message box. On a phone the native dialog answers by a message to the GameObject "AVMsgBox";
	// here the dialog is written to the console as "[dialog] title: message [1 YES | 2 NO]" and waits for that message:
	// DialogResponse(answer), where answer is the button's number (1 = first), its label or the AVMsgBoxResponse name.
	// Dialogs shown while one is waiting are answered in turn.
	public class AVMsgBox : Singleton<AVMsgBox>
	{
		class Dialog
		{
			public string[] labels;
			public AVMsgBoxResponse[] responses;
			public Action<AVMsgBoxResponse> callback;
		}

		[NonSerialized] readonly List<Dialog> waiting = new List<Dialog>();

		public static void Show(string title, string message, AVMsgBoxType type = AVMsgBoxType.OK, Action<AVMsgBoxResponse> callback = null)
		{
			if (type == AVMsgBoxType.YES_NO)
				Instance.Open(title, message, new string[] { "YES", "NO" }, new AVMsgBoxResponse[] { AVMsgBoxResponse.YES, AVMsgBoxResponse.NO }, callback);
			else
				Instance.Open(title, message, new string[] { "OK" }, new AVMsgBoxResponse[] { AVMsgBoxResponse.OK }, callback);
		}

		public static void ShowCustomTwoButton(string title, string message, string buttonOneText, string buttonTwoText, Action<AVMsgBoxResponse> callback)
		{
			Instance.Open(title, message, new string[] { buttonOneText, buttonTwoText },
				new AVMsgBoxResponse[] { AVMsgBoxResponse.CUSTOM_BUTTON_ONE, AVMsgBoxResponse.CUSTOM_BUTTON_TWO }, callback);
		}

		public static bool IsShowingDialog()
		{
			return HasInstance() && instance.waiting.Count > 0;
		}

		// The native side's answer to the oldest waiting dialog.
		public void DialogResponse(string answer)
		{
			if (waiting.Count == 0)
			{
				Debug.LogWarning("AVMsgBox: no dialog is waiting for \"" + answer + "\"");
				return;
			}
			Dialog dialog = waiting[0];
			answer = (answer ?? string.Empty).Trim();
			for (int i = 0; i < dialog.labels.Length; i++)
			{
				if (answer == (i + 1).ToString()
					|| string.Equals(answer, dialog.labels[i], StringComparison.OrdinalIgnoreCase)
					|| string.Equals(answer, dialog.responses[i].ToString(), StringComparison.OrdinalIgnoreCase))
				{
					waiting.RemoveAt(0);
					if (dialog.callback != null)
						dialog.callback(dialog.responses[i]);
					return;
				}
			}
			Debug.LogWarning("AVMsgBox: \"" + answer + "\" is not a button of the dialog");
		}

		void Open(string title, string message, string[] labels, AVMsgBoxResponse[] responses, Action<AVMsgBoxResponse> callback)
		{
			string[] buttons = new string[labels.Length];
			for (int i = 0; i < labels.Length; i++)
				buttons[i] = (i + 1) + " " + labels[i];
			Console.WriteLine("[dialog] " + title + ": " + message + " [" + string.Join(" | ", buttons) + "]");
			waiting.Add(new Dialog { labels = labels, responses = responses, callback = callback });
		}
	}
}
