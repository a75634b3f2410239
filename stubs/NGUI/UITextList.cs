// Stand-in of NGUI's UITextList: paragraphs added one by one, shown one a line on the label on it or below it.
using System.Collections.Generic;
using UnityEngine;

public class UITextList : MonoBehaviour
{
	[SerializeField] int paragraphHistory = 100;

	List<string> mParagraphs = new List<string>();

	public void Add(string text)
	{
		mParagraphs.Add(text ?? "");
		if (mParagraphs.Count > paragraphHistory) mParagraphs.RemoveAt(0);
		UILabel label = GetComponentInChildren<UILabel>();
		if (label != null) label.text = string.Join("\n", mParagraphs.ToArray());
	}
}
