/*
 * Keeps one signed-in account for the app and talks to a remote accounts service over HTTP through
 * Unity coroutines. The static action methods check for the singleton instance and start a
 * coroutine that posts a form or issues a GET, attaches the CSRF token and session cookie, and
 * reports the outcome through a shared status event. On start it restores the saved account and
 * profile from SecurePlayerPrefs, fetches a CSRF token, then logs in again with the saved
 * credentials. A successful login chains into loading the collection, the profile and then the
 * profile picture, each step triggered by a one-shot event handler. Logging out or deleting the
 * account clears the saved account, the profile and the session id, and resets the picture to the
 * default texture.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using System;
using System.IO;

/// <summary>
/// The Singleton base supplies the static instance that every entry point below checks before doing
/// anything.
/// </summary>
public class AccountsManager : Singleton<AccountsManager> {

	/// <summary>
	/// Shape of the JSON body most endpoints return; JsonUtility fills the public status field and
	/// GetStatus turns it into the enum.
	/// </summary>
	[Serializable]
	public class ServerResponse {
		public string status = "none";

		/// <summary>
		/// Cached parse result; Status.none here also means "not parsed yet", so a failed parse or
		/// a literal "none" is parsed again on each call.
		/// </summary>
		Status enumStatus = Status.none;
		/// <summary>
		/// Maps the status string by enum member name, e.g. "duplicate_email" gives
		/// Status.duplicate_email (2); text that matches no member falls back to Status.none.
		/// </summary>
		public Status GetStatus() {
			if (enumStatus == Status.none){
				try {
					enumStatus = (Status) Enum.Parse(typeof(Status), status);
				}
				catch {
					enumStatus = Status.none;
				}
			}
			return enumStatus;
		}
	}
	/// <summary>
	/// Status.none is also what the coroutines report for network or HTTP errors and unreadable
	/// bodies, so callers cannot tell those apart from a server that sent no status.
	/// </summary>
	public enum Status {
		none = -1,
		success = 0, duplicate_username = 1, duplicate_email = 2, invalid_credentials = 3, not_verified = 4, invalid_email = 5, wrong_old_password = 6, invalid_new_password = 7, username_not_found = 8, username_not_provided = 9
	}

	[Serializable]
	public class DRANELIXAccount {
		public string username;
		public string password;

		public string sessionID;
		/// <summary>
		/// Local file the picture was downloaded to, set by DoGetProfilePic and cleared again if
		/// that download fails.
		/// </summary>
		public string profilePicPath;
		public DRANELIXAccount(string username, string password) {
			this.username = username;
			this.password = password;
		}
	}
	[Serializable]
	public class Profile {
		public string display_name;
		public string email;
		public string profile_pic;
		public string bio;
	}

	[Serializable]
	public class Collection {
		public string[] collections;
	}

	/// <summary>
	/// Raised by almost every request coroutine when it finishes; being static and shared, each
	/// subscriber hears the result of whichever request completed, not only the one it started.
	/// </summary>
	public delegate void ServerResponded(Status status);
	public static event ServerResponded OnServerResponded;
	/// <summary>
	/// Private events used only to chain the profile and picture steps; their handlers subscribe
	/// just before a request and unsubscribe on the first response.
	/// </summary>
	delegate void RequestProfileResponded(Status status);
	delegate void RequestProfilePicResponded(Status status);
	static event RequestProfileResponded OnRequestProfileServerResponded;
	static event RequestProfileResponded OnRequestProfilePicServerResponded;
	public delegate void ProfileUpdated();
	public static event ProfileUpdated OnProfileLoaded;
	public delegate void ProfilePicUpdated();
	public static event ProfilePicUpdated OnProfilePicLoaded;
	/// <summary>
	/// Set while a profile refresh chain runs so a second RequestProfile call is ignored; cleared
	/// by OnHandleProfileServerResponse on failure or by OnHandleProfilePicServerResponded at the
	/// end.
	/// </summary>
	bool isUpdating = false;


	/// <summary>
	/// Last profile received or restored from prefs; null when logged out or when parsing failed.
	/// </summary>
	public static Profile ActiveProfile {
		get; private set;
	}
	/// <summary>
	/// Starts as the inspector default texture and is swapped for a loaded texture by
	/// TryLoadProfilePic.
	/// </summary>
	public static Texture2D ProfilePicTexture {
		get; private set;
	}

	/// <summary>
	/// Base URL that every endpoint path below is appended to.
	/// </summary>
	public const string Domain = "https://api.studio.example";

	[SerializeField] Texture2D defaultProfilePic;
	public static Texture2D DefaultProfilePic = null;
	/// <summary>
	/// Restores state in a fixed order: prefs are initialised first, the picture load is queued (it
	/// waits one second), the profile is read, and the token request runs last so the restored
	/// account is in place when DoGetToken decides whether to log in again. If the saved account
	/// JSON fails to parse, account and profile are both dropped; a bad profile alone drops only
	/// the profile.
	/// </summary>
	private void Awake() {
		SecurePlayerPrefs.Init();

		ProfilePicTexture = defaultProfilePic;

		if (SecurePlayerPrefs.HasKey(accountKey)) {
			try {
				account = JsonUtility.FromJson<DRANELIXAccount>(SecurePlayerPrefs.GetString(accountKey));
				StartCoroutine(TryLoadProfilePic());
				if (SecurePlayerPrefs.HasKey(profileKey)) {
					try{
						ActiveProfile = JsonUtility.FromJson<Profile>(SecurePlayerPrefs.GetString(profileKey));
						if (OnProfileLoaded != null)
							OnProfileLoaded();
					}
					catch {
						ActiveProfile = null;
					}
				}
			}
			catch {
				account = null;
				ActiveProfile = null;
			}
		}

		StartCoroutine(DoGetToken());
	}

	/// <summary>
	/// Non-null exactly when the user counts as logged in; IsLoggedIn checks only this field, not
	/// the session cookie.
	/// </summary>
	DRANELIXAccount account;
	string accountKey = "DRANELIXAccount";
	string profileKey = "DRANELIXProfile";

	/// <summary>
	/// Both values come from Set-Cookie response headers and are sent back by SetTokens; they live
	/// only in memory, so each start needs DoGetToken and a fresh login.
	/// </summary>
	string csrftoken = string.Empty;
	string sessionID = string.Empty;

	#region Public Methods -- Session Management

	/// <summary>
	/// Like the other static entry points, returns a neutral value or does nothing when no instance
	/// exists, so calls made before the singleton is created are dropped.
	/// </summary>
	public static bool IsLoggedIn() {
		if (Singleton<AccountsManager>.instance)
			return Singleton<AccountsManager>.instance.account != null;
		return false;
	}
	/// <summary>
	/// Admin status depends only on the cached profile's email containing the service's domain
	/// text; it is false until a profile has been loaded.
	/// </summary>
	public static bool IsAdmin() {
		if (IsLoggedIn() && ActiveProfile != null)
			return ActiveProfile.email.Contains("studio.example");
		return false;
	}

	public static string GetUsername() {
		if (Singleton<AccountsManager>.instance)
			return Singleton<AccountsManager>.instance.internalGetUsername();
		return string.Empty;
	}
	string internalGetUsername() {
		if (account != null)
			return account.username;
		return string.Empty;
	}

	public static string GetProfilePicPath() {
		if (Singleton<AccountsManager>.instance)
			return Singleton<AccountsManager>.instance.internalGetProfilePicPath();
		return string.Empty;
	}
	string internalGetProfilePicPath() {
		if (account != null)
			return account.profilePicPath;
		return string.Empty;
	}

	public static void SignUp(string email, string username, string password, string displayName) {
		if (Singleton<AccountsManager>.instance)
			Singleton<AccountsManager>.instance.internalSignUp (email, username, password, displayName);
	}
	void internalSignUp(string email, string username, string password, string displayName) {
		StartCoroutine(DoRegister(email, username, password, displayName));
	}

	public static void LogIn(string username, string password) {
		if (Singleton<AccountsManager>.instance)
			Singleton<AccountsManager>.instance.internalLogIn (username, password);
	}
	void internalLogIn(string username, string password) {
		StartCoroutine(DoLogIn(username, password));
	}

	public static void LogOut() {
		if (Singleton<AccountsManager>.instance)
			Singleton<AccountsManager>.instance.internalLogOut ();
	}
	void internalLogOut() {
		StartCoroutine(DoLogOut());
	}

	public static void RequestProfile() {
		if (Singleton<AccountsManager>.instance)
			Singleton<AccountsManager>.instance.internalRequestProfile ();
	}
	/// <summary>
	/// Entry of the profile chain: the handler added here fires once on the profile response and,
	/// on success, asks for the picture. Skipped while a chain is running or when logged out.
	/// </summary>
	void internalRequestProfile() {
		if (isUpdating || !IsLoggedIn())
			return;

		isUpdating = true;
		OnRequestProfileServerResponded += OnHandleProfileServerResponse;
		StartCoroutine (DoGetProfile ());
	}

	public static void RequestProfilePic() {
		if (Singleton<AccountsManager>.instance)
			Singleton<AccountsManager>.instance.internalRequestProfilePic ();
	}
	/// <summary>
	/// Unlike internalRequestProfile this checks neither isUpdating nor the login; DoGetProfilePic
	/// performs the login and profile checks itself.
	/// </summary>
	void internalRequestProfilePic() {
		OnRequestProfilePicServerResponded += OnHandleProfilePicServerResponded;
		StartCoroutine (DoGetProfilePic ());
	}

	public static void ResetPassword(string email) {
		if (Singleton<AccountsManager>.instance)
			Singleton<AccountsManager>.instance.internalResetPassword (email);
	}
	void internalResetPassword(string email) {
		StartCoroutine(DoResetPassword (email));
	}

	public static void CheckVerification(string username) {
		if (Singleton<AccountsManager>.instance)
			Singleton<AccountsManager>.instance.internalCheckVerification (username);
	}
	void internalCheckVerification(string username) {
		StartCoroutine(DoCheckVerification (username));
	}

	public static void ResendVerification(string username) {
		if (Singleton<AccountsManager>.instance)
			Singleton<AccountsManager>.instance.internalResendVerification (username);
	}
	void internalResendVerification(string username) {
		StartCoroutine(DoResendVerification (username));
	}

	public static void UpdateProfile(string displayName, string email, string picPath, string bio) {
		if (Singleton<AccountsManager>.instance)
			Singleton<AccountsManager>.instance.internalUpdateProfile (displayName, email, picPath, bio);
	}
	void internalUpdateProfile(string displayName, string email, string picPath, string bio) {
		StartCoroutine(DoUpdateProfile (displayName, email, picPath, bio));
	}

	public static void ChangePassword(string oldPassword, string newPassword) {
		if (Singleton<AccountsManager>.instance)
			Singleton<AccountsManager>.instance.internalChangePassword (oldPassword, newPassword);
	}
	void internalChangePassword(string oldPassword, string newPassword) {
		StartCoroutine(DoChangePassword (oldPassword, newPassword));
	}

	public static void DeleteAccount() {
		if (Singleton<AccountsManager>.instance)
			Singleton<AccountsManager>.instance.internalDeleteAccount ();
	}
	void internalDeleteAccount() {
		StartCoroutine(DoDeleteUser ());
	}

	public static void GetCollection() {
		if (Singleton<AccountsManager>.instance)
			Singleton<AccountsManager>.instance.internalGetCollection ();
	}
	void internalGetCollection() {
		StartCoroutine(DoGetCollection());
	}

	public static void UpdateCollection(string[] browserItemIDs) {
		if (Singleton<AccountsManager>.instance)
			Singleton<AccountsManager>.instance.internalUpdateCollection (browserItemIDs);
	}
	void internalUpdateCollection(string[] browserItemIDs) {
		StartCoroutine(DoUpdateCollection (browserItemIDs));
	}
	#endregion
	#region Coroutines -- Accounts
	
	/// <summary>
	/// Fetches the CSRF cookie that later requests need. On failure OnServerResponded gets
	/// Status.none and no automatic login happens; on success with a restored account it logs in
	/// again with the saved credentials to obtain a fresh session id.
	/// </summary>
	IEnumerator DoGetToken() {
		string url = Domain + "/accounts/token/";

		using (UnityWebRequest www = UnityWebRequest.Get(url)) {
			yield return www.SendWebRequest();
			if (www.isNetworkError || www.isHttpError) {
				Debug.Log(www.error + "\t" + www.downloadHandler.text);
				if (OnServerResponded != null)
					OnServerResponded(Status.none);
				yield break;
			}

			string setCookie = www.GetResponseHeader("Set-Cookie");
			csrftoken = GetCookie(setCookie, "csrftoken");

			ServerResponse response = ObjectifyServerResponse(www.downloadHandler.text);

			if (IsLoggedIn())
				LogIn(account.username, account.password);
		}
	}

	/// <summary>
	/// The display name is optional and left out of the form when empty; registering neither logs
	/// the user in nor stores anything locally.
	/// </summary>
	IEnumerator DoRegister(string email, string username, string password, string displayName) {
		string url = Domain + "/accounts/register/";

		WWWForm form = new WWWForm();
		form.AddField("username", username);
		form.AddField("password", password);
		form.AddField("email", email);
		if (!string.IsNullOrEmpty(displayName))
			form.AddField("display_name", displayName);

		using (UnityWebRequest www = UnityWebRequest.Post(url, form)) {
			SetTokens(www);
			yield return www.SendWebRequest();
			if (www.isNetworkError || www.isHttpError) {
				Debug.Log(www.error + "\t" + www.downloadHandler.text);
				if (OnServerResponded != null)
					OnServerResponded(Status.none);
				yield break;
			}

			ServerResponse response = ObjectifyServerResponse(www.downloadHandler.text);
			if (OnServerResponded != null)
				OnServerResponded(response.GetStatus());
		}
	}
	/// <summary>
	/// An empty username or password is rejected locally with Status.none before any request.
	/// Success stores and persists the account and starts the collection fetch; any other status
	/// wipes the saved account and profile.
	/// </summary>
	IEnumerator DoLogIn(string username, string password) {
		if (string.IsNullOrEmpty(username) || string.IsNullOrEmpty(password)) {
			if (OnServerResponded != null)
				OnServerResponded(Status.none);
			yield break;
		}

		string url = Domain + "/accounts/login/";

		WWWForm form = new WWWForm();
		form.AddField("username", username);
		form.AddField("password", password);

		using (UnityWebRequest www = UnityWebRequest.Post(url, form)) {
			SetTokens (www);
			yield return www.SendWebRequest();
			if (www.isNetworkError || www.isHttpError) {
				Debug.Log(www.error + "\t" + www.downloadHandler.text);
				if (OnServerResponded != null)
					OnServerResponded(Status.none);
				yield break;
			}

			// The session cookie is read before the body is handled, so requests started from the
			// handlers below already carry it.
			string setCookie = www.GetResponseHeader("Set-Cookie");
			sessionID = GetCookie(setCookie, "sessionid");

			ServerResponse response = ObjectifyServerResponse(www.downloadHandler.text);

			if (response.GetStatus() == Status.success) {
				account = new DRANELIXAccount(username, password);
				SecurePlayerPrefs.SetString(accountKey, JsonUtility.ToJson(account));
				// Subscribed before the event is raised below, so OnLoginServerResponded runs in
				// that same raise with the login status and removes itself; the later collection
				// response does not reach it.
				OnServerResponded += OnLoginServerResponded;
				GetCollection();
			} else {
				account = null;
				SecurePlayerPrefs.DeleteKey(accountKey);
				SecurePlayerPrefs.DeleteKey(profileKey);
			}

			if (OnServerResponded != null)
				OnServerResponded(response.GetStatus());
		}
	}
	/// <summary>
	/// One-shot handler used after login and after a profile update; on success it starts a profile
	/// refresh, which in turn fetches the picture.
	/// </summary>
	void OnLoginServerResponded(Status status) {
		OnServerResponded -= OnLoginServerResponded;
		
		if (status == Status.success)
			internalRequestProfile ();
	}

	void OnHandleProfileServerResponse(Status status) {
		OnRequestProfileServerResponded -= OnHandleProfileServerResponse;
		// Keeps the flag set only when the chain continues to the picture step, which clears it;
		// on failure it is cleared right here so RequestProfile can run again.
		isUpdating = status == Status.success;

		// Status.none (network error or unparseable profile) stays silent; any other status is
		// shown to the user as its enum name.
		if (status == Status.success)
			internalRequestProfilePic();
		else if (status != Status.none)
			MessageManager.ShowMessage (MessageManager.MessageStyle.Negative, status.ToString (), string.Empty, true);
	}
	/// <summary>
	/// Raises OnProfileLoaded first because the profile is ready whatever the picture outcome, then
	/// loads the downloaded file on success. On Status.none the current texture is kept.
	/// </summary>
	void OnHandleProfilePicServerResponded(Status status) {
		OnRequestProfilePicServerResponded -= OnHandleProfilePicServerResponded;

		if (OnProfileLoaded != null)
			OnProfileLoaded();

		if (status == Status.success)
			InternalLoadProfilePic();
		else if (status != Status.none) {
			ProfilePicTexture = defaultProfilePic;
			if (OnProfilePicLoaded != null)
				OnProfilePicLoaded();
		}

		isUpdating = false;
	}

	/// <summary>
	/// Sends both cookies so the server can end this session; only a success status clears local
	/// state, so a failed logout leaves the user logged in locally.
	/// </summary>
	IEnumerator DoLogOut() {
		string url = Domain + "/accounts/logout/";

		using (UnityWebRequest www = UnityWebRequest.Post(url, string.Empty)) {
			SetTokens(www, true);
			Debug.Log("logging out ...");
			yield return www.SendWebRequest();
			if (www.isNetworkError || www.isHttpError) {
				Debug.Log(www.error + "\t" + www.downloadHandler.text);
				if (OnServerResponded != null)
					OnServerResponded(Status.none);
				yield break;
			}

			Debug.Log(www.downloadHandler.text);

			ServerResponse response = ObjectifyServerResponse(www.downloadHandler.text);


			// Listeners see the null profile and the default picture before OnServerResponded
			// reports the logout.
			if (response.GetStatus() == Status.success) {
				account = null;
				SecurePlayerPrefs.DeleteKey(accountKey);
				ActiveProfile = null;
				SecurePlayerPrefs.DeleteKey(profileKey);
				if (OnProfileLoaded != null)
					OnProfileLoaded();
				ProfilePicTexture = defaultProfilePic;
				if (OnProfilePicLoaded != null)
					OnProfilePicLoaded();
				sessionID = string.Empty;
			}

			if (OnServerResponded != null)
				OnServerResponded(response.GetStatus());
		}
	}

	/// <summary>
	/// The body is parsed directly as a Profile and cached to prefs; the status passed on comes
	/// from whether parsing produced an object, not from a status field.
	/// </summary>
	IEnumerator DoGetProfile() {
		string url = Domain + "/accounts/profile/";
		using (UnityWebRequest www = UnityWebRequest.Get(url)) {
			SetTokens(www, true);
			yield return www.SendWebRequest();
			if (www.isNetworkError || www.isHttpError) {
				Debug.Log(www.error + "\t" + www.downloadHandler.text);
				if (OnRequestProfileServerResponded != null)
					OnRequestProfileServerResponded(Status.none);
				yield break;
			}

			try {
				ActiveProfile = JsonUtility.FromJson<Profile>(www.downloadHandler.text);
				SecurePlayerPrefs.SetString(profileKey, JsonUtility.ToJson(ActiveProfile));
			} catch {
				ActiveProfile = null;
			}
			if (OnRequestProfileServerResponded != null)
				OnRequestProfileServerResponded(ActiveProfile != null ? Status.success : Status.none);
		}
	}
	/// <summary>
	/// Needs a login and a profile with a non-empty profile_pic value; otherwise reports
	/// Status.none without a request, which the picture handler treats as "keep the current
	/// picture".
	/// </summary>
	IEnumerator DoGetProfilePic() {
		if (!IsLoggedIn() || ActiveProfile == null) {
			if (OnRequestProfilePicServerResponded != null)
				OnRequestProfilePicServerResponded(Status.none);
			yield break;
		}

		if (string.IsNullOrEmpty(ActiveProfile.profile_pic)) {
			if (OnRequestProfilePicServerResponded != null)
				OnRequestProfilePicServerResponded(Status.none);
			yield break;
		}

		string url = Domain + "/accounts/profile_pic/";
		using (UnityWebRequest www = UnityWebRequest.Get(url)) {
			SetTokens(www, true);


			// Keeps the server file's extension when it is .png, .jpg or .jpeg and otherwise saves
			// as .png; e.g. a profile_pic of "me.jpeg" is stored as profile_pic.jpeg.
			string extension = ".png";
			if (ActiveProfile != null && !string.IsNullOrEmpty(ActiveProfile.profile_pic) && GetMimeTypeByExtension(Path.GetExtension(ActiveProfile.profile_pic)) != null)
				extension = Path.GetExtension(ActiveProfile.profile_pic);

			account.profilePicPath = Path.Combine(DownloadManager.GetDataDirectoryPath(), "profile_pic" + extension);
			// The body is streamed straight to that file, so there is no response text to parse;
			// success is judged only by the absence of network and HTTP errors.
			www.downloadHandler = new DownloadHandlerFile(account.profilePicPath);
			yield return www.SendWebRequest();
			if (www.isNetworkError || www.isHttpError) {
				Debug.Log(www.error);
				account.profilePicPath = string.Empty;
				if (OnRequestProfilePicServerResponded != null)
					OnRequestProfilePicServerResponded(Status.none);
				yield break;
			} else {
				// Persists the account again so the picture path survives a restart and Awake can
				// load the file.
				SecurePlayerPrefs.SetString(accountKey, JsonUtility.ToJson(account));

				if (OnRequestProfilePicServerResponded != null)
					OnRequestProfilePicServerResponded(Status.success);
			}
		}
	}

	IEnumerator DoResetPassword(string email) {
		string url = Domain + "/accounts/reset_passwd/";

		WWWForm form = new WWWForm();
		form.AddField("email", email);


		using (UnityWebRequest www = UnityWebRequest.Post(url, form)) {
			SetTokens(www, true);
			yield return www.SendWebRequest();
			if (www.isNetworkError || www.isHttpError) {
				Debug.Log(www.error + "\t" + www.downloadHandler.text);
				if (OnServerResponded != null)
					OnServerResponded(Status.none);
				yield break;
			}

			ServerResponse response = ObjectifyServerResponse(www.downloadHandler.text);
			if (OnServerResponded != null)
				OnServerResponded(response.GetStatus());
		}
	}
	/// <summary>
	/// The username goes in the query string, so it is URL-escaped to keep reserved characters
	/// intact.
	/// </summary>
	IEnumerator DoCheckVerification(string username) {
		string url = Domain + "/accounts/confirmed/?username=" + WWW.EscapeURL(username);

		using (UnityWebRequest www = UnityWebRequest.Get(url)) {
			SetTokens(www, true);
			yield return www.SendWebRequest();
			if (www.isNetworkError || www.isHttpError) {
				Debug.Log(www.error + "\t" + www.downloadHandler.text);
				if (OnServerResponded != null)
					OnServerResponded(Status.none);
				yield break;
			}

			ServerResponse response = ObjectifyServerResponse(www.downloadHandler.text);
			if (OnServerResponded != null)
				OnServerResponded(response.GetStatus());
		}
	}

	IEnumerator DoResendVerification(string username) {
		string url = Domain + "/accounts/resend_email/";

		WWWForm form = new WWWForm();
		form.AddField("username", username);

		using (UnityWebRequest www = UnityWebRequest.Post(url, form)) {
			SetTokens(www, true);
			yield return www.SendWebRequest();
			if (www.isNetworkError || www.isHttpError) {
				Debug.Log(www.error + "\t" + www.downloadHandler.text);
				if (OnServerResponded != null)
					OnServerResponded(Status.none);
				yield break;
			}

			ServerResponse response = ObjectifyServerResponse(www.downloadHandler.text);
			if (OnServerResponded != null)
				OnServerResponded(response.GetStatus());
		}
	}

	/// <summary>
	/// Only non-empty arguments become form fields; the picture is attached only when the local
	/// file exists, renamed after the username with its original extension.
	/// </summary>
	IEnumerator DoUpdateProfile(string displayName, string email, string picPath, string bio) {
		string url = Domain + "/accounts/profile/";
		WWWForm form = new WWWForm();
		if (!string.IsNullOrEmpty(displayName))
			form.AddField("display_name", displayName);
		if (!string.IsNullOrEmpty(email))
			form.AddField("email", email);
		if (!string.IsNullOrEmpty(picPath) && File.Exists(picPath)) {
			// Holds the extension, which GetMimeTypeByExtension maps to a MIME type; e.g.
			// "pics/a.jpg" for user "ann" uploads as "ann_profile_pic.jpg" with "image/jpeg".
			string mimeType = Path.GetExtension(picPath);
			string picName = string.Empty + GetUsername() + "_profile_pic" + Path.GetExtension(picPath);
			form.AddBinaryData("profile_pic", File.ReadAllBytes(picPath), picName, GetMimeTypeByExtension(mimeType));
		}
		if (!string.IsNullOrEmpty(bio))
			form.AddField("bio", bio);

		using (UnityWebRequest www = UnityWebRequest.Post(url, form)) {
			SetTokens(www, true);
			yield return www.SendWebRequest();
			if (www.isNetworkError || www.isHttpError) {
				Debug.Log(www.error + "\t" + www.downloadHandler.text);
				if (OnServerResponded != null)
					OnServerResponded(Status.none);
				yield break;
			}

			// Subscribed only after a successful HTTP exchange and fired within the raise below,
			// so a success status refreshes the profile and picture.
			OnServerResponded += OnLoginServerResponded;
			ServerResponse response = ObjectifyServerResponse(www.downloadHandler.text);
			if (OnServerResponded != null)
				OnServerResponded(response.GetStatus());
		}
	}
	/// <summary>
	/// An empty old or new password is rejected locally with Status.none before any request is
	/// made.
	/// </summary>
	IEnumerator DoChangePassword(string oldPassword, string newPassword) {
		if (string.IsNullOrEmpty(oldPassword) || string.IsNullOrEmpty(newPassword)) {
			if (OnServerResponded != null)
				OnServerResponded(Status.none);
			yield break;
		}

		string url = Domain + "/accounts/change_passwd/";

		WWWForm form = new WWWForm();
		form.AddField("old_password", oldPassword);
		form.AddField("new_password", newPassword);

		using (UnityWebRequest www = UnityWebRequest.Post(url, form)) {
			SetTokens(www, true);
			yield return www.SendWebRequest();
			if (www.isNetworkError || www.isHttpError) {
				Debug.Log(www.error + "\t" + www.downloadHandler.text);
				if (OnServerResponded != null)
					OnServerResponded(Status.none);
				yield break;
			}

			ServerResponse response = ObjectifyServerResponse(www.downloadHandler.text);
			if (OnServerResponded != null)
				OnServerResponded(response.GetStatus());
		}
	}
	IEnumerator DoDeleteUser() {
		string url = Domain + "/accounts/delete/";

		// UnityWebRequest.Delete creates no download handler, so a buffer is attached here to read
		// the JSON status.
		using (UnityWebRequest www = UnityWebRequest.Delete(url)) {
			www.downloadHandler = new DownloadHandlerBuffer();
			SetTokens(www, true);
			yield return www.SendWebRequest();
			if (www.isNetworkError || www.isHttpError) {
				Debug.Log(www.error + "\t" + www.downloadHandler.text);
				if (OnServerResponded != null)
					OnServerResponded(Status.none);
				yield break;
			}

			ServerResponse response = ObjectifyServerResponse(www.downloadHandler.text);

			// Same local cleanup as a successful logout, with the same listener order.
			if (response.GetStatus() == Status.success) {
				account = null;
				SecurePlayerPrefs.DeleteKey(accountKey);
				ActiveProfile = null;
				SecurePlayerPrefs.DeleteKey(profileKey);
				if (OnProfileLoaded != null)
					OnProfileLoaded();
				ProfilePicTexture = defaultProfilePic;
				if (OnProfilePicLoaded != null)
					OnProfilePicLoaded();
				sessionID = string.Empty;
			}

			if (OnServerResponded != null)
				OnServerResponded(response.GetStatus());
		}
	}

	/// <summary>
	/// Runs after login and hands the received ids to CollectionManager. A body without a
	/// collections array makes Length throw, and the catch turns that into Status.none.
	/// </summary>
	IEnumerator DoGetCollection() {
		string url = Domain + "/accounts/collections/";
		using (UnityWebRequest www = UnityWebRequest.Get(url)) {
			SetTokens(www, true);
			Debug.Log("trying to get collection ...");
			yield return www.SendWebRequest();
			if (www.isNetworkError || www.isHttpError) {
				Debug.Log(www.error + "\t" + www.downloadHandler.text);
				if (OnServerResponded != null)
					OnServerResponded(Status.none);
				yield break;
			}


			Debug.Log(www.downloadHandler.text);


			Collection collection = null;
			try {
				collection = JsonUtility.FromJson<Collection>(www.downloadHandler.text);
				Debug.Log("Get collections from server:" + collection.collections.Length);
				CollectionManager.AddBrowserItems(collection.collections, true);
			} catch {
				collection = null;
			}

			if (OnServerResponded != null)
				OnServerResponded(collection != null ? Status.success : Status.none);
		}
	}
	IEnumerator DoUpdateCollection(string[] browserItemIDs) {
		string url = Domain + "/accounts/collections/";

		// Joins ids with ", ", e.g. {"a","b","c"} gives "a, b, c"; an empty array gives an empty
		// string, which is still sent because project_ids is never null.
		string project_ids = string.Empty;
		for (int i = 0; i < browserItemIDs.Length; i++) {
			project_ids += browserItemIDs[i];
			if (i != browserItemIDs.Length - 1)
				project_ids += ", ";
		}

		WWWForm form = new WWWForm();
		if (project_ids != null)
			form.AddField("project_ids", project_ids);

		using (UnityWebRequest www = UnityWebRequest.Post(url, form)) {
			SetTokens(www, true);
			yield return www.SendWebRequest();
			if (www.isNetworkError || www.isHttpError) {
				Debug.Log(www.error + "\t" + www.downloadHandler.text);
				if (OnServerResponded != null)
					OnServerResponded(Status.none);
				yield break;
			}

			// The response is only checked for being parseable as a Collection; its contents are
			// not applied locally.
			Collection collection = null;
			try {
				collection = JsonUtility.FromJson<Collection>(www.downloadHandler.text);
			} catch {
				collection = null;
			}

			if (OnServerResponded != null)
				OnServerResponded(collection != null ? Status.success : Status.none);
		}
	}

	#endregion
	#region Helper Methods -- Network

	/// <summary>
	/// Parses a Set-Cookie header loosely: spaces are removed and the text is split on both ',' and
	/// ';', so cookie attributes become entries too. E.g. "csrftoken=abc; Path=/" gives
	/// csrftoken→abc and Path→/. Only the text between the first and second '=' is kept as a value,
	/// and a later duplicate key overwrites an earlier one.
	/// </summary>
	string GetCookie(string cookie_string, string key) {
		if (string.IsNullOrEmpty(cookie_string))
			return string.Empty;

		Dictionary<string, string> cookies = new Dictionary<string, string>();

		char[] charDelim = { ',', ';' };
		string[] elements = cookie_string.Replace(" ", string.Empty).Split(charDelim);
		foreach (string ele in elements) {
			string[] keyValuePair = ele.Split('=');
			if (keyValuePair.Length > 1)
				cookies[keyValuePair[0]] = keyValuePair[1];
		}

		if (cookies.ContainsKey(key))
			return cookies[key];
		return string.Empty;
	}

	/// <summary>
	/// Without a CSRF token nothing is attached, not even the session id, so requests sent before
	/// DoGetToken succeeds carry no cookies. The session id is added only for calls that need an
	/// authenticated user.
	/// </summary>
	void SetTokens(UnityWebRequest unityWebRequest, bool includeSessionID = false) {
		if (string.IsNullOrEmpty(csrftoken))
			return;
		unityWebRequest.SetRequestHeader("X-CSRFToken", csrftoken);

		if (includeSessionID)
			unityWebRequest.SetRequestHeader("Cookie", string.Format("csrftoken={0};sessionid={1}", csrftoken, sessionID));
		else
			unityWebRequest.SetRequestHeader("Cookie", string.Format("csrftoken={0}", csrftoken));
	}

	/// <summary>
	/// A parse exception yields a default ServerResponse whose status is "none", which GetStatus
	/// maps to Status.none.
	/// </summary>
	ServerResponse ObjectifyServerResponse(string json) {
		ServerResponse response;
		try {
			response = JsonUtility.FromJson<ServerResponse>(json);
		} catch {
			response = new ServerResponse();
		}

		return response;
	}

	/// <summary>
	/// Returns null for any other extension; the match is case-sensitive, so ".PNG" counts as
	/// unsupported.
	/// </summary>
	string GetMimeTypeByExtension(string extension) {
		switch (extension) {
			case ".png":
				return "image/png";
			case ".jpg":
			case ".jpeg":
				return "image/jpeg";
			default:
				return null;
		}
	}
	#endregion
	#region Coroutines -- Load/Save Profile Pic

	public static void LoadProfilePic() {
		if (Singleton<AccountsManager>.instance)
			Singleton<AccountsManager>.instance.InternalLoadProfilePic ();
	}
	void InternalLoadProfilePic() {
		StartCoroutine (TryLoadProfilePic ());
	}

	/// <summary>
	/// Waits before reading (one second by default) and treats an 8x8 result as a failed decode,
	/// retrying after another second. With the default three tries: 3→2 retry, 2→1 retry, 1→0 stop,
	/// so at most three reads. OnProfilePicLoaded fires only after a good decode; a missing file
	/// does nothing.
	/// </summary>
	IEnumerator TryLoadProfilePic(float waitTime = 1, int profilePicLoadTriesLeft = 3) {
		if (waitTime > 0)
			yield return new WaitForSeconds(waitTime);

		string profilePicPath = GetProfilePicPath();
		if (File.Exists(profilePicPath)) {
			// A fresh texture is created instead of loading into defaultProfilePic, so the
			// inspector asset is never overwritten; later loads reuse the texture made here.
			if (ProfilePicTexture == defaultProfilePic)
				ProfilePicTexture = new Texture2D(2, 2);
			try {
				ProfilePicTexture.LoadImage (File.ReadAllBytes(profilePicPath));
				if (ProfilePicTexture.width == 8 && ProfilePicTexture.height == 8) {
					profilePicLoadTriesLeft--;
					if (profilePicLoadTriesLeft > 0)
						StartCoroutine(TryLoadProfilePic(1, profilePicLoadTriesLeft));
					yield break;
				}
				if (OnProfilePicLoaded != null)
					OnProfilePicLoaded();
			} catch {
				yield break;
			}
		}
	}
	#endregion
}
