/*
 * On the first launch, one frame after startup, shows a data privacy overlay once and stores a
 * PlayerPrefs flag so later launches skip it. The static LogEvent sends a Unity Analytics custom
 * event named after the enum value. It attaches parameters read from ViewManager, LayoutManager
 * and HomeViewController when they are available, and otherwise sends the event name alone.
 */
using UnityEngine;
using UnityEngine.Analytics;
using System.Collections;
using System.Collections.Generic;

using Object = UnityEngine.Object;

public class AnalyticsManager : Singleton<AnalyticsManager>
{
	public enum AnalyticEvent
	{
		Invalid = -1,
		ScreenNavigated,
		ContentViewed,
		ContentShared,
		CarouselContentLaunched,
	}

	const string DataPrivacyKey = "DataPrivacy";
	// ********************************************************************************
	//
	// ********************************************************************************
	IEnumerator Start()
	{
		// Yielding once defers the privacy check to the next frame instead of running it during
		// the first Start pass.
		yield return null;
		if (!PlayerPrefs.HasKey(DataPrivacyKey))
		{
			LayoutManager.ShowOverlayView(ViewManager.ViewType.DataPrivacy);
			// The stored value is never read; only the key's presence matters, so any value marks
			// the overlay as already shown.
			PlayerPrefs.SetInt(DataPrivacyKey, 0);
		}
	}
	// ********************************************************************************
	//
	// ********************************************************************************
	public static void LogEvent(AnalyticEvent analyticEvent)
	{
		bool hasParameters = false;
		Dictionary<string, object> customEventParameters = new Dictionary<string, object>();
		switch (analyticEvent)
		{
		case AnalyticEvent.ScreenNavigated:
			int screenID = (int)ViewManager.GetCurrentView();
			customEventParameters["screenID"] = screenID;
			// The subscreen is the Home view's current subcategory only when the current screen is
			// Home; on any other screen it falls back to SubCategory.None, and both are cast to
			// int.
			customEventParameters["subscreenID"] = (int)(screenID == (int)ViewManager.ViewType.Home ? HomeViewController.CurrentSubCategory : HomeViewController.SubCategory.None);
			hasParameters = true;
			break;
		case AnalyticEvent.ContentViewed:
			// These three cases add an ID only when one is set; with a null or empty ID,
			// hasParameters stays false and only the bare event name is sent, as it is for
			// Invalid.
			if (!string.IsNullOrEmpty(LayoutManager.ActiveID))
			{
				customEventParameters["ID"] = LayoutManager.ActiveID;
				customEventParameters["duration"] = LayoutManager.ActiveDuration;
				hasParameters = true;
			}
			break;
		case AnalyticEvent.ContentShared:
			if (!string.IsNullOrEmpty(LayoutManager.ShareID))
			{
				customEventParameters["ID"] = LayoutManager.ShareID;
				hasParameters = true;
			}
			break;
		case AnalyticEvent.CarouselContentLaunched:
			if (!string.IsNullOrEmpty(HomeViewController.GetBannerID()))
			{
				customEventParameters["ID"] = HomeViewController.GetBannerID();
				hasParameters = true;
			}
			break;
		}

		// For example, ContentShared with ShareID "abc" sends the event "ContentShared" with a
		// single parameter ID = "abc".
		if (hasParameters)
		{
			Analytics.CustomEvent(analyticEvent.ToString(), customEventParameters);
		}
		else
		{
			Analytics.CustomEvent(analyticEvent.ToString());
		}
	}
	// ********************************************************************************
	//
	// ********************************************************************************
	#region IEnumerator Methods
	#endregion
}
