using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

#if LORNETIA_UNITY_SDK
using GameObject = UnityEngine.GameObject;
#endif

public class ScrollRectCarousel : ScrollRect
{
	public enum Direction
	{
		Horizontal,
		Vertical
	}
	public Direction direction = Direction.Horizontal;
	public AnimationCurve snapCurve;

	public int gridCellCount = 3;

	public float snapVelocityThreshold = 777.0f;
	public float snapSpeed = 1700.0f;
	public float autoMoveSpeed = 1000.0f;

	private RectTransform[] mGridCells;

	protected override void Awake()
	{
		base.Awake();
	}

	public override void OnBeginDrag(PointerEventData eventData)
	{
		base.OnBeginDrag(eventData);
	}

	public override void OnDrag(PointerEventData eventData)
	{
		base.OnDrag(eventData);
	}

	public override void OnEndDrag(PointerEventData eventData)
	{
		base.OnEndDrag(eventData);
	}
}
