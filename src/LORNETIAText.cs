/*
 * A UI Text that, in play mode, localizes its string, can upper-case it, and shrinks its font to
 * fit its RectTransform. Start reads marker components on the same object into flags, records the
 * starting font size, and sizes once unless the lock marker is present. Update sizes again
 * whenever the text, the rect width or forceRecalc changes. Texts that overflow horizontally are
 * scaled by width in one step. All others step down one point at a time until the height fits and,
 * with the break check, the longest word fits one line. Shrinking stops at MIN_FONTSIZE or at the
 * override.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using MisaFen;

public class LORNETIAText : Text
{
	public static int MIN_FONTSIZE			= 14;
	/// <summary>
	/// -1 means no override. Start replaces it with the override marker's value.
	/// </summary>
	private int OverrideMinSize				= -1;

	/// <summary>
	/// Each sizing pass starts from this baseline, so a text that gets shorter can grow back.
	/// </summary>
	private int mOriginalFontSize			= 0;

	private LORNETIAText mText;
	private RectTransform mRectTransform;

	private bool Lock = false;
	private bool Caps = false;
	private bool BreakCheck = false;
	private bool NotLocalize = false;
	private bool forceRecalc = false;

	private string mPrevText;
	private float mPrevRectWidth;
	private float mCurrentRectWidth;

	protected override void Start()
	{
		if (Application.isPlaying)
		{
			// If the not-localize component is attached to the gameobject, skip localization
			LORNETIATextNotLocalize TextNotLocalizeComp = base.GetComponent<LORNETIATextNotLocalize>();
			if (TextNotLocalizeComp != null)
			{
				NotLocalize = true;
			}
			if (NotLocalize == false)
			{
				text = MisaFen.LORNETIALocalization.Get(text);
			}

			LORNETIATextAllCaps TextAllCaps = base.GetComponent<LORNETIATextAllCaps>();
			if (TextAllCaps != null)
			{
				Caps = true;
			}
			if (Caps == true)
			{
				text = text.ToUpper();
			}

			LORNETIATextLockSize TextLockSize = base.GetComponent<LORNETIATextLockSize>();
			if (TextLockSize != null)
			{
				Lock = true;
			}

			LORNETIATextBreakCheck TextBreakCheck = base.GetComponent<LORNETIATextBreakCheck>();
			if (TextBreakCheck != null)
			{
				BreakCheck = true;
			}

			LORNETIATextOverrideMinimumSize TextOverrideMinimumSize = base.GetComponent<LORNETIATextOverrideMinimumSize>();
			if (TextOverrideMinimumSize != null)
			{
				OverrideMinSize = TextOverrideMinimumSize.newMinimumSize;
			}

			// Update reads this field being null as "Start has not set up sizing" and skips all
			// work.
			mText = base.GetComponent<LORNETIAText>();
			mOriginalFontSize = mText.fontSize;
			mRectTransform = base.GetComponent<RectTransform>();

			// Locked texts skip this first sizing pass. Update can still size them when the break
			// check is present.
			if (Lock == false)
			{
				AdjustSizeForString();
				base.Start();
			}
		}
	}

	void AdjustSizeForString()
	{
		// A lock without a break check is never resized.
		if ((Lock == true) && (BreakCheck == false))
		{
			return;
		}
			
		// Handle titles
		if (mText.horizontalOverflow == HorizontalWrapMode.Overflow)
		{
			// A locked text that overflows is left alone even with the break check.
			if (Lock == true)
			{
				return;
			}

			AdjustForTitleType();
		}
		// Handle Descriptions
		else
		{
			AdjustForDescriptionType();
		}
	}

	void AdjustForTitleType()
	{
		mText.fontSize = mOriginalFontSize;
		float preferredWidth = mText.preferredWidth;
		float rectWidth = mRectTransform.GetWidth();
		// Example: original 40, preferred width 500, rect 250 gives wScale 0.5 and size 20. A
		// wider rect caps wScale at 1, so titles never grow past the original. A result of 10 is
		// raised to the minimum of 14.
		float wScale = rectWidth / preferredWidth;

		if (wScale > 1) {
			wScale = 1;
		}
		int minFontSize = (OverrideMinSize != -1) ? OverrideMinSize : MIN_FONTSIZE;
		int newFontSize = (int)(mOriginalFontSize * wScale) <= minFontSize ? minFontSize : (int)(mOriginalFontSize * wScale);
		mText.fontSize = newFontSize;
	}

	void AdjustForDescriptionType()
	{
		fontSize = mOriginalFontSize;
		SetFontSizeForHeight();
	}

	void SetFontSizeForHeight()
	{
		float mRectHeight = mRectTransform.GetHeight();

		int minFontSize = (OverrideMinSize != -1) ? OverrideMinSize : MIN_FONTSIZE;

		if (BreakCheck == false)
		{
			// Case: word wrap style, normal text, no line break check
			while (fontSize > minFontSize && preferredHeight > mRectHeight)
			{
				fontSize -= 1;
			}
		}
		else
		{
			// The locked case is also bounded by the minimum size.
			if (Lock == true)
			{
				// case: lock size: only shrink until the longest word fits on one line
				while (fontSize > minFontSize && IsMidWordLineBreakPrevented() == false)
				{
					fontSize -= 1;
				}
			}
			else
			{
				// case: word wrap style: line break check
				while (fontSize > minFontSize && (preferredHeight > mRectHeight || IsMidWordLineBreakPrevented() == false))
				{
					fontSize -= 1;
				}
			}
		}
	}

	bool IsMidWordLineBreakPrevented()
	{
		string originalText	= mText.text;

		// Swaps in the longest word to measure it alone, and restores the full text afterwards.
		mText.text = GetLongestWord();

		float longestWordWidth = mText.preferredWidth;
		float rectWidth = mRectTransform.GetWidth();

		bool isPreventingMidWordLineBreak = true;
		// A rect of zero width counts as fitting, which ends the shrink loops instead of dropping
		// to the minimum.
		if (longestWordWidth > rectWidth && rectWidth > 0)
		{
			isPreventingMidWordLineBreak = false;
		}

		mText.text = originalText;

		return isPreventingMidWordLineBreak;
	}

	float CalculateLongestWordWidth()
	{
		float preferredWidth = mText.preferredWidth;
		int characterCount = mText.text.Length;
		float eachCharacterWidth = (preferredWidth / characterCount) * 1.2f;

		string[] words = mText.text.Split(" "[0]);

		int longestLength = 0;
		for (int i=0; i<words.Length; i++)
		{
			if (words[i].Length > longestLength)
			{
				longestLength = words[i].Length;
			}
		}

		return (eachCharacterWidth * longestLength);
	}

	string GetLongestWord()
	{
		// Splits on spaces only. With the strict comparison, the first of several equally long
		// words wins, and empty text gives "".
		string[] words = mText.text.Split(" "[0]);

		string longestWord = "";
		for (int i=0; i<words.Length; i++)
		{
			if (words[i].Length > longestWord.Length)
			{
				longestWord = words[i];
			}
		}

		return longestWord;
	}

	void Update()
	{
		if (Application.isPlaying)
		{
			if (mText == null) {
				return;
			}

			////// Update every frame stuff: Can't think of a better way to do this :(
			mCurrentRectWidth = mRectTransform.GetWidth();
			if (mText.text != mPrevText || mPrevRectWidth != mCurrentRectWidth || forceRecalc == true)
			{
				if (Caps == true)
				{
					// Text set from elsewhere may be mixed case, so caps are applied again before
					// sizing.
					mText.text = mText.text.ToUpper();
				}

				AdjustSizeForString();

				// Recorded after the case change and the sizing, so these edits do not trigger
				// another pass.
				mPrevText = mText.text;
				mPrevRectWidth = mCurrentRectWidth;
				if (forceRecalc == true)
				{
					forceRecalc = false;
				}
			}
		}
	}

	public void OverrideInitialFontSize(int newInitialFontSize)
	{
		
		mOriginalFontSize = newInitialFontSize;
		fontSize = newInitialFontSize;
		// Forces the next Update to size from the new baseline even if the text and width are
		// unchanged.
		forceRecalc = true;
	}
}
