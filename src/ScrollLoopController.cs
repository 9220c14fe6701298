/*
 * Keeps a fixed set of UI objects looping endlessly inside a ScrollRect. Init records each
 * object's starting local position and the cell step along the scroll axis, then each frame Update
 * turns the content offset into a wrapped current index and moves the two neighbours of that
 * object one step to either side of it, so the row never runs out at an end. GetCurrentIndex does
 * the offset-to-index rounding, and ResetPosition puts every object back at its recorded spot and
 * folds the content offset back into one loop length.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class ScrollLoopController : MonoBehaviour {
	[SerializeField] private ScrollRect _mScrollRect;
	[SerializeField] private RectTransform _mScrollTransform;
	
	[SerializeField] private RectTransform _mContent;

	public Vector2 CellSize;
	public Vector2 Spacing;
	public GameObject[] Objs;

	public int CurrentIndex { get; private set; }

	/// <summary>
	/// Local positions captured by Init, matched to Objs by index; ResetPosition copies them back,
	/// so Objs must not be reordered after Init.
	/// </summary>
	List<Vector2> Positions;
	bool active;
	float startPos;
	float endPos;
	/// <summary>
	/// One cell step along the scroll axis, cell size plus spacing; half of it is the rounding
	/// threshold in GetCurrentIndex.
	/// </summary>
	float padding;
	float half_padding;

	/// <summary>
	/// Must run before Update does anything; with an empty Objs array active stays false and the
	/// loop stays idle.
	/// </summary>
	public void Init()
	{
		active = false;
		CurrentIndex = 0;

		Positions = new List<Vector2> ();
		for (int i = 0; i < Objs.Length; ++i) 
		{
			Vector2 pos = new Vector2 (Objs [i].transform.localPosition.x, Objs [i].transform.localPosition.y);
			Positions.Add (pos);

		}
		
		if (Positions.Count > 0) 
		{
			active = true;

			// cache start pos (left or top)
			// cache end pos (right or bottom)
			// cache cell size
			// cache padding
			if (_mScrollRect.horizontal) 
			{
				// Start and end come from the first and last entries, so Objs are expected in
				// layout order along the scroll axis.
				startPos = Positions [0].x;
				endPos = Positions [Positions.Count - 1].x;
				padding = CellSize.x + Spacing.x;
			} 
			else 
			{
				startPos = Positions [0].y;
				endPos = Positions [Positions.Count - 1].y;
				padding = CellSize.y + Spacing.y;
			}

			half_padding = padding * 0.5f;
		}
	}

	void Update () 
	{
		
		if (active) 
		{
			if (Positions == null)
				return;
			
			int result = GetCurrentIndex ();

			// Wraps any index into 0..Count-1, e.g. -7 with 5 objects gives -7 % 5 = -2, then 5 +
			// -2 = 3.
			if( Mathf.Abs(result) >= Positions.Count ) {
				result %= Positions.Count;
			}
			if( result < 0 ) {
				result = Positions.Count + result;
			} else if( result >= Positions.Count ) {
				result %= Positions.Count;
			}
			
			CurrentIndex = result;

			List<int> copyIndex = new List<int>();
			copyIndex.Add(result);

			// Add the neighbour indices of the current index
			for( int i = 1; i < 2; i ++ ) {
				copyIndex.Add(result+i);
				copyIndex.Add(result-i);
			}

			GameObject obj = Objs[result];
			
			for (int i = 1; i < copyIndex.Count; i ++) 
			{
				int index = copyIndex[i];
				if( index < 0 ) {
					index = Positions.Count + index;
				}
				if( index >= Positions.Count ) {
					index %= Positions.Count;
				}
				GameObject temp = Objs[index];

				if( temp == null )
					continue;

				if( _mScrollRect == null )
					continue;

				if( obj == null )
					continue;

				Vector3 pos = temp.transform.localPosition;
				float moveDistance;

				// Uses the unwrapped indices, so the offset is always +1 or -1 steps even when the
				// wrapped index jumps, e.g. current 4 of 5 puts object 0 one step after object 4.
				int MoveIndexMultiply = copyIndex[i] - copyIndex[0];

				if( _mScrollRect.horizontal ) {
					moveDistance = padding * MoveIndexMultiply;
					pos.x = obj.transform.localPosition.x + moveDistance;
				} else {
					moveDistance = (padding * MoveIndexMultiply);
					pos.y = obj.transform.localPosition.y + moveDistance;
				}
				
				temp.transform.localPosition = pos;
			}
		}
	}

	/// <summary>
	/// Negates the content offset, subtracts startPos, then rounds to the nearest whole step, e.g.
	/// step 100, startPos 0, content x -250 gives 250 + 50 = 300, so index 3, while -40 stays
	/// inside the half step and gives 0.
	/// </summary>
	public int GetCurrentIndex()
	{
		int result = 0;

		float pos = 0.0f;
		float current = 0.0f;

		// get current localposition & start pos (left or top)
		if( _mScrollRect.horizontal )
			pos = _mContent.localPosition.x;
		else
			pos = _mContent.localPosition.y;

		// flip
		current = -1.0f * pos;
		// minus start pos
		current -= startPos;

		// if nearby center
		if (Mathf.Abs (current) < half_padding) 
		{
			result = 0;
		}
		else 
		{
			// cutting
			float temp = current;
			if (temp > 0f) 
			{
				temp += half_padding;
			} 
			else 
			{
				temp -= half_padding;
			}
			
			// The cast truncates toward zero, which is why half a step is added or subtracted
			// first to get round-to-nearest on both signs.
			result = (int)(temp/ padding);
		}


		return result;
	}

	public int ResetPosition()
	{
		for (int i = 0; i < Objs.Length; i++)
		{
			if (Objs[i] == null)
				continue;

			Vector3 currentPos = Objs[i].transform.localPosition;
			Vector2 contentPos = Positions[i];

			currentPos.x = contentPos.x;
			currentPos.y = contentPos.y;

			Objs[i].transform.localPosition = currentPos;
		}


		// Set scroll rect based on first and last position
		
		float scrollPos = 0.0f;
		// Length of one full loop: distance from first to last object plus one more step, e.g. 0
		// to 400 with step 100 gives 500.
		float cellSize = ( endPos - startPos );

		// get new pos
		if( _mScrollRect.horizontal ) {
			scrollPos = _mContent.localPosition.x;
			cellSize = cellSize + CellSize.x + Spacing.x;
		} else {
			scrollPos = _mContent.localPosition.y;
			cellSize = cellSize + CellSize.y + Spacing.y;
		}
			
		// calculate position
		scrollPos = -1.0f * scrollPos;
		
		// Folds the offset into one loop and keeps it at or below zero, e.g. with loop 500,
		// content x -1200 becomes -200 and x 300 becomes -300 % 500 = -300... then 300 > 0 after
		// negation gives -200.
		scrollPos = -scrollPos % cellSize;
		if( scrollPos > 0.0f ) {
			scrollPos -= cellSize;
		}

		Vector3 _CurrentPos = _mContent.localPosition;
		
		// set pos
		if( _mScrollRect.horizontal ) {
			_CurrentPos.x = scrollPos;
		} else {
			_CurrentPos.y = scrollPos;
		}
		
		_mContent.localPosition = _CurrentPos;
		
		// get current index

		return GetCurrentIndex();
	}
}
