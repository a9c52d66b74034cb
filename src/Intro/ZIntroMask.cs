// Missing game code: the intro dialog's dark mask, its tap area and the highlighted target's rect.
using UnityEngine;
using UnityEngine.UI;

/// <summary>Sits on the intro dialog's object (ZIntroDialog.UpdateHand reads GetCanvasRect).</summary>
public class ZIntroMask : MonoBehaviour
{
	public GameObject maskRoot;
	/// <summary>Full-screen button: a tap goes to ZIntroDialog.OnClick.</summary>
	public Button clickArea;
	public RectTransform target;

	void Awake()
	{
		clickArea.onClick.AddListener(GetComponent<ZIntroDialog>().OnClick);
	}

	public void Show(bool show, RectTransform highlightTarget)
	{
		target = highlightTarget;
		maskRoot.SetActive(show);
	}

	/// <summary>The target's rect relative to the canvas (zero-sized at the canvas origin without a target).</summary>
	public Rect GetCanvasRect()
	{
		if (target == null)
		{
			return new Rect(0, 0, 0, 0);
		}
		var canvas = GetComponentInParent<Canvas>();
		Vector3 p = canvas != null ? target.position - canvas.transform.position : target.position;
		Vector2 size = target.rect.size;
		return new Rect(p.x - size.x * target.pivot.x, p.y - size.y * target.pivot.y, size.x, size.y);
	}
}
