/*
 * Keeps a stack of screen views whose top entry, at index 0, is the current view, and builds each
 * view from a prefab picked by enum value and screen orientation. Public static methods forward to
 * the singleton instance; when no instance exists they do nothing or return Invalid or false.
 * Push, change and pop all log a navigation event. When the orientation flips, every stacked view
 * is checked, and a view built from the other orientation's prefab is rebuilt in place. Escape
 * pops the Info view or shows the Exit overlay.
 */
using UnityEngine;
using System.Collections.Generic;

public class ViewManager : Singleton<ViewManager> {

	public enum OrientationMode {
		Invalid = -1,
		Landscape,
		Portrait,
	}
	public enum ViewType {
		Invalid = -1,
		Launch,
		Home,
		Collection,
		About,
		Help,
		Settings,
		Info,
		Loading,
		DataPrivacy,
		Accounts,
		Search,
		Exit,
		MemoryManagement,
	}
	/// <summary>
	/// This starts as Invalid, so the first UpdateOrientation call always finds a change and
	/// refreshes everything.
	/// </summary>
	static OrientationMode Orientation = OrientationMode.Invalid;

	/// <summary>
	/// Both arrays are indexed by the ViewType value, so their element order must match the enum;
	/// for example, Collection = 2 uses element 2.
	/// </summary>
	public GameObject[] viewPrefabs;
	public GameObject[] portraitViewPrefabs;

	/// <summary>
	/// This is filled lazily from the main canvas bridge the first time a view is pushed or changed
	/// without an explicit root.
	/// </summary>
	Transform viewRoot;

	// Items in this list are ordered by layer, with the top view at index 0
	[SerializeField]
	private List<Tuple<ViewType,ViewController>> viewStack = new List<Tuple<ViewType, ViewController>>();

	public static OrientationMode GetOrientation()
	{
		return Orientation;
	}

	public static void UpdateOrientation()
	{
		// A width equal to the height counts as landscape, so a 1080x1080 screen is Landscape.
		OrientationMode newOrientation = DeviceManager.ScreenWidth >= DeviceManager.ScreenHeight ? OrientationMode.Landscape : OrientationMode.Portrait;
		if (Orientation != newOrientation)
		{
			Orientation = newOrientation;

			// Since the main canvas orientation changes, we need to update everything that's dependent on it
			LayoutManager.UpdateMainCanvasUI();
			Refresh(true);
		}
	}

    private void Start() 
	{
		// By default, the application will start by pushing the default view
		PushView(ViewType.Home);
    }

    private void Update()
    {
		// If Exit is already the current view, Escape does nothing.
		if (Input.GetKeyDown(KeyCode.Escape))
		{
			ViewType viewType = GetCurrentView();
			if (viewType == ViewType.Info)
			{
				PopView();
			}
			else if (viewType != ViewType.Exit)
			{
				LayoutManager.ShowOverlayView(ViewType.Exit);             
			}
		}
    }

	// Static methods for ease of use and readability
	public static ViewType GetCurrentView()
	{
		if (Singleton<ViewManager>.instance)
		{
			return Singleton<ViewManager>.instance.internalGetCurrentView();
		}

		return ViewType.Invalid;
	}

	public static bool ContainsView(ViewType viewType)
	{
		if(Singleton<ViewManager>.instance)
		{
			return Singleton<ViewManager>.instance.internalContainsView(viewType);
		}

		return false;
	}

	public static void ChangeToView(ViewType view, Transform root = null, int index = 0)
	{
		if (Singleton<ViewManager>.instance)
		{
			Singleton<ViewManager>.instance.internalChangeToView(view, root, index);
		}
	}

	public static void PushView(ViewType view, Transform root = null)
	{
		if (Singleton<ViewManager>.instance)
		{
			Singleton<ViewManager>.instance.internalPushView(view, root);
		}
	}

	public static void PopView()
	{
		if (Singleton<ViewManager>.instance)
		{
			Singleton<ViewManager>.instance.internalPopView();
		}
	}

	public static void PopToBottomScreen()
	{
		if(Singleton<ViewManager>.instance)
		{
			Singleton<ViewManager>.instance.internalPopToBottomScreen();
		}
	}

	public static void Refresh(bool refreshAll = false)
	{
		if (Singleton<ViewManager>.instance)
		{
			Singleton<ViewManager>.instance.internalRefresh(refreshAll);
		}
	}

	public static void Request(bool requestAll = false)
	{
		if (Singleton<ViewManager>.instance)
		{
			Singleton<ViewManager>.instance.internalRequest(requestAll);
		}
	}

	// User can only see one View at a time. Views can be layered to show a stack of any number of Views, 
	// where only the top View is being actively shown to the client
	private ViewType internalGetCurrentView()
	{
		if (viewStack.Count > 0)
		{
			return viewStack[0].first;
		}

		return ViewType.Invalid;
	}

	private bool internalContainsView(ViewType viewType)
	{
		for (int i = 0; i < viewStack.Count; i++)
		{
			if (viewStack[i].first == viewType)
			{
				return true;
			}
		}

		return false;
	}

	/// <summary>
	/// A valid index replaces that stack entry in place: the old object is destroyed and a new one
	/// is instantiated. Any index at or past the stack's end pushes the view on top instead, not at
	/// that index.
	/// </summary>
	private void internalChangeToView(ViewType view, Transform root, int index)
	{
		if (!AllowViewChange(view))
		{
			return;
		}

		if (viewStack.Count > index)
		{
			// We want to change which screen is on top of the stack, replacing with a new reference
			viewStack[index].first = view;

			if (viewStack[index].second != null)
			{
				Destroy(viewStack[index].second.gameObject);
			}

			if (root == null)
			{
				if (viewRoot == null)
				{
					MainCanvasBridge mainCanvasBridge = LayoutManager.GetMainCanvasBridge();
					if (mainCanvasBridge != null)
					{
						viewRoot = mainCanvasBridge.viewRoot;
					}
				}

				root = viewRoot;
			}

			GameObject viewGO = GetPrefabByView(view);
			viewStack[index].second = GameObject.Instantiate(viewGO, root).GetComponent<ViewController>();
			// This moves the new object to the start of its parent's child list, which is the
			// position the UI draws first.
			viewStack[index].second.transform.SetAsFirstSibling();
			AnalyticsManager.LogEvent(AnalyticsManager.AnalyticEvent.ScreenNavigated);
		}
		else
		{
			PushView(view, root);
		}
	}

	private void internalPushView(ViewType view, Transform root)
	{
		if (!AllowViewChange(view))
		{
			return;
		}

		if (root == null)
		{
			if (viewRoot == null)
			{
				MainCanvasBridge mainCanvasBridge = LayoutManager.GetMainCanvasBridge();
				if (mainCanvasBridge != null)
				{
					viewRoot = mainCanvasBridge.viewRoot;
				}
			}

			root = viewRoot;
		}

		GameObject viewGO = GetPrefabByView(view);
		Tuple<ViewType, ViewController> newView = new Tuple<ViewType, ViewController>(view, GameObject.Instantiate(viewGO, root).GetComponent<ViewController>());

		// Both branches leave the new view at index 0, the top of the stack.
		if (viewStack.Count > 0)
		{
			viewStack.Insert(0, newView);
		}
		else
		{
			viewStack.Add(newView);
		}
		AnalyticsManager.LogEvent(AnalyticsManager.AnalyticEvent.ScreenNavigated);
	}
	
	/// <summary>
	/// The navigation event is logged even when the stack was already empty and nothing was popped.
	/// </summary>
	private void internalPopView()
	{
		if (viewStack.Count > 0)
		{
			// Destroy the screen object referenced at the top of our stack
			if (viewStack[0].second != null)
			{
				Destroy(viewStack[0].second.gameObject);
			}

			// Remove our reference to the screen at the top of the stack
			viewStack.RemoveAt(0);
		}

		if (viewStack.Count > 0 && viewStack[0].second != null)
		{
			// Make sure the new top of the stack is shown, since it is the current view
			viewStack[0].second.gameObject.SetActive(true);
		}
		AnalyticsManager.LogEvent(AnalyticsManager.AnalyticEvent.ScreenNavigated);
	}

	private void internalPopToBottomScreen()
	{
		// Leaves exactly one view, the bottom one; with three stacked views this pops twice.
		while (viewStack.Count > 1)
		{
			PopView();
		}
	}

	private void internalRefresh(bool refreshAll)
	{
		if (refreshAll)
		{
			// EvaluateViewOrientation may swap the controller at i, so Refresh is read from the
			// stack afterward and reaches the rebuilt view.
			for (int i = 0; i < viewStack.Count; ++i)
			{
				EvaluateViewOrientation(i);
				viewStack[i].second.Refresh();
			}
		}
		else if (viewStack.Count > 0)
		{
			EvaluateViewOrientation(0);
			viewStack[0].second.Refresh();
		}
	}

	private void internalRequest(bool requestAll)
	{
		if (requestAll)
		{
			for (int i = 0; i < viewStack.Count; ++i)
			{
				viewStack[i].second.Request();
			}
		}
		else if (viewStack.Count > 0)
		{
			viewStack[0].second.Request();
		}
	}

	private GameObject GetPrefabByView(ViewType view)
	{
		// An enum value past the end of the chosen array returns null, which AllowViewChange
		// reports as a missing prefab.
		int index = (int)view;
		if (GetOrientation() == OrientationMode.Portrait)
		{
			if (index < portraitViewPrefabs.Length)
			{
				return portraitViewPrefabs[index];
			}
		}
		else if (index < viewPrefabs.Length)
		{
			return viewPrefabs[index];
		}

		return null;
	}

	/// <summary>
	/// When this returns false, the callers leave the stack untouched, so no old view is destroyed
	/// for a view that cannot be built.
	/// </summary>
	private bool AllowViewChange(ViewType view)
	{
		GameObject viewGO = GetPrefabByView(view);
		if (viewGO == null)
		{
			Debug.LogError("Missing UI Prefab for " + view);
			return false;
		}
		else if (viewGO.GetComponent<ViewController>() == null)
		{
			Debug.LogError("Missing ScreenController component for " + view);
			return false;
		}

		return true;
	}

	private void EvaluateViewOrientation(int index)
	{
		if (index >= 0 && index < viewStack.Count)
		{
			GameObject viewGO = null;

			if (viewStack[index].second != null)
			{
				viewGO = viewStack[index].second.gameObject;
			}

			GameObject viewPrefab = GetPrefabByView(viewStack[index].first);
			// Unity names an instantiated copy after its prefab with "(Clone)" appended. If the
			// landscape prefab is "A" and the portrait prefab is "B", then "A(Clone)" differs from
			// "B(Clone)" in portrait and the view is rebuilt. Prefabs that share a name are never
			// rebuilt.
			if (viewGO != null && viewPrefab != null && viewGO.name != viewPrefab.name + "(Clone)")
			{
				// The rebuilt view is placed under viewRoot, not under any custom root the
				// original was created in.
				ChangeToView(viewStack[index].first, viewRoot, index);
			}
		}
	}
}
