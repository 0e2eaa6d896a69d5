// Stand-in for the NGUI interface toolkit (not NGUI itself): widgets that keep their state,
// buttons and their EventDelegate lists, grids and tables that lay children out in order, tweens
// that run over their duration, drag and drop items, and UICamera, which delivers the host's
// clicks and drags as OnClick, OnDragStart, OnDrag(delta) and OnDragEnd messages.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

[Serializable]
public class EventDelegate
{
	public delegate void Callback();

	[SerializeField] MonoBehaviour mTarget;
	[SerializeField] string mMethodName;
	[NonSerialized] Callback mCallback;

	public EventDelegate(Callback call)
	{
		mCallback = call;
	}

	public EventDelegate(MonoBehaviour target, string methodName)
	{
		mTarget = target;
		mMethodName = methodName;
	}

	public void Execute()
	{
		if (mCallback != null)
		{
			mCallback();
		}
		else if (mTarget != null)
		{
			MethodInfo method = mTarget.GetType().GetMethod(mMethodName, BindingFlags.Instance | BindingFlags.Public, null, Type.EmptyTypes, null);
			method.Invoke(mTarget, null);
		}
	}

	public static void Set(List<EventDelegate> list, Callback callback)
	{
		list.Clear();
		list.Add(new EventDelegate(callback));
	}

	public static void Execute(List<EventDelegate> list)
	{
		foreach (EventDelegate del in list.ToArray())
		{
			del.Execute();
		}
	}
}

public static class NGUITools
{
	public static GameObject AddChild(GameObject parent, GameObject prefab)
	{
		GameObject go = (GameObject)UnityEngine.Object.Instantiate(prefab);
		go.name = prefab.name;
		Transform t = go.transform;
		t.parent = parent.transform;
		t.localPosition = Vector3.zero;
		t.localRotation = Quaternion.identity;
		t.localScale = Vector3.one;
		go.layer = parent.layer;
		return go;
	}
}

public class UIRoot : MonoBehaviour
{
	public int manualHeight = 720;

	public float pixelSizeAdjustment
	{
		get { return (float)manualHeight / Screen.height; }
	}

	void Awake()
	{
		Update();
	}

	void Update()
	{
		transform.localScale = Vector3.one * (2f / manualHeight);
	}
}

public class UICamera : MonoBehaviour
{
	public static GameObject hoveredObject;

	/// <summary>Host: a click on the object.</summary>
	public static void Click(GameObject go)
	{
		hoveredObject = go;
		go.SendMessage("OnClick");
	}

	/// <summary>Host: a drag on the object begins.</summary>
	public static void DragStart(GameObject go)
	{
		hoveredObject = go;
		go.SendMessage("OnDragStart");
	}

	/// <summary>Host: the pointer moved by delta pixels while dragging the object.</summary>
	public static void Drag(GameObject go, Vector2 delta)
	{
		go.SendMessage("OnDrag", delta);
	}

	/// <summary>Host: the drag ends over surface (null over nothing).</summary>
	public static void DragEnd(GameObject go, GameObject surface)
	{
		hoveredObject = surface;
		go.SendMessage("OnDragEnd");
	}
}

public class UIWidget : MonoBehaviour
{
	public Color color = Color.white;
	[NonSerialized] Transform anchor;
	[NonSerialized] Vector3 anchorOffset;

	public float alpha
	{
		get { return color.a; }
		set { color.a = value; }
	}

	/// <summary>The widget keeps its present place in the anchor's space as the anchor moves.</summary>
	public void SetAnchor(Transform t)
	{
		anchor = t;
		anchorOffset = (t != null) ? t.InverseTransformPoint(transform.position) : Vector3.zero;
	}

	void LateUpdate()
	{
		if (anchor != null)
		{
			transform.position = anchor.TransformPoint(anchorOffset);
		}
	}
}

public class UILabel : UIWidget
{
	public string text;
}

public class UISprite : UIWidget
{
}

public class UITexture : UIWidget
{
	public Texture mainTexture;
	public Material material;
}

public class UIButtonColor : MonoBehaviour
{
	public enum State
	{
		Normal,
		Disabled,
	}

	[NonSerialized] public State state;

	/// <summary>
	/// Only records the new state and ignores the instant flag, so no colour changes; NGUI's
	/// UIButtonColor moves the button's colour to that state's colour.
	/// </summary>
	public void SetState(State newState, bool instant)
	{
		state = newState;
	}
}

public class UIButton : UIButtonColor
{
	public List<EventDelegate> onClick = new List<EventDelegate>();
	[SerializeField] bool mIsEnabled = true;

	public bool isEnabled
	{
		get { return enabled && mIsEnabled; }
		set
		{
			mIsEnabled = value;
			SetState(value ? State.Normal : State.Disabled, false);
		}
	}

	void OnClick()
	{
		if (isEnabled)
		{
			EventDelegate.Execute(onClick);
		}
	}
}

public class UIGrid : MonoBehaviour
{
	public float cellHeight = 80f;

	public List<Transform> GetChildList()
	{
		List<Transform> list = new List<Transform>();
		for (int i = 0; i < transform.childCount; i++)
		{
			list.Add(transform.GetChild(i));
		}
		return list;
	}

	/// <summary>
	/// Stacks the active children in one column, cellHeight apart, going down from the origin;
	/// NGUI's UIGrid also uses cellWidth, its arrangement and its sorting options.
	/// </summary>
	public void Reposition()
	{
		int index = 0;
		foreach (Transform child in GetChildList())
		{
			if (!child.gameObject.activeSelf)
			{
				continue;
			}
			child.localPosition = new Vector3(0f, -index * cellHeight, 0f);
			index++;
		}
	}
}

public class UITable : MonoBehaviour
{
	public enum Sorting
	{
		None,
		Custom,
	}

	public Sorting sorting = Sorting.None;
	public Comparison<Transform> onCustomSort;
	public float rowHeight = 80f;

	/// <summary>
	/// Places each active child a fixed rowHeight apart, after the optional custom sort; NGUI's
	/// UITable lays rows out by the measured bounds of the children, with columns and padding.
	/// </summary>
	public void Reposition()
	{
		List<Transform> list = new List<Transform>();
		for (int i = 0; i < transform.childCount; i++)
		{
			if (transform.GetChild(i).gameObject.activeSelf)
			{
				list.Add(transform.GetChild(i));
			}
		}
		if (sorting == Sorting.Custom && onCustomSort != null)
		{
			list.Sort(onCustomSort);
		}
		for (int i = 0; i < list.Count; i++)
		{
			list[i].localPosition = new Vector3(0f, -i * rowHeight, 0f);
		}
	}
}

public class UITweener : MonoBehaviour
{
	public float duration = 1f;
	public List<EventDelegate> onFinished = new List<EventDelegate>();
	[NonSerialized] float tweenFactor;
	bool playing;

	public void ResetToBeginning()
	{
		tweenFactor = 0f;
	}

	public void PlayForward()
	{
		playing = true;
		enabled = true;
	}

	/// <summary>
	/// Only advances the factor and fires onFinished at the end, changing nothing on the object;
	/// NGUI's tweens apply the sampled value to their target every update.
	/// </summary>
	void Update()
	{
		if (!playing)
		{
			return;
		}
		tweenFactor = duration > 0f ? Mathf.Clamp01(tweenFactor + Time.deltaTime / duration) : 1f;
		if (tweenFactor >= 1f)
		{
			playing = false;
			EventDelegate.Execute(onFinished);
		}
	}
}

public class UIFont : MonoBehaviour
{
	public UIFont replacement;
	public Font dynamicFont;
}

public class UIDragDropItem : MonoBehaviour
{
	[NonSerialized] protected bool mDragging;
	[NonSerialized] protected Transform mTrans;

	protected virtual void Start()
	{
		mTrans = transform;
	}

	void OnDragStart()
	{
		if (!enabled || mDragging)
		{
			return;
		}
		mDragging = true;
		OnDragDropStart();
	}

	void OnDrag(Vector2 delta)
	{
		if (mDragging)
		{
			UIRoot root = GetComponentInParent<UIRoot>();
			OnDragDropMove(delta * (root != null ? root.pixelSizeAdjustment : 1f));
		}
	}

	void OnDragEnd()
	{
		StopDragging(UICamera.hoveredObject);
	}

	public void StopDragging(GameObject go)
	{
		if (mDragging)
		{
			mDragging = false;
			OnDragDropRelease(go);
		}
	}

	protected virtual void OnDragDropStart()
	{
	}

	protected virtual void OnDragDropMove(Vector2 delta)
	{
		mTrans.localPosition += (Vector3)delta;
	}

	protected virtual void OnDragDropRelease(GameObject surface)
	{
	}
}
