/*
 * Wraps Facebook login and Graph API calls. Platform-specific sign-in, sign-out, token, dialog and
 * friend-selector code plugs in through the static _metro delegates, and results arrive through
 * FacebookManager events or the sign-in delegates. Init must run first, because IsLoggedIn,
 * Logout, LoginWithRequestedPermissions, GraphRequest and the user-info handler return early
 * without it. On a successful sign-in, fbAuthSucceeded stores the token, fires the pending login
 * callback, and fetches /me, whose handler sets CurrentUser. Every Graph call goes through
 * GraphRequest, which runs StartRequest as a coroutine and passes the parsed JSON to an internal
 * handler along with the caller's untyped callback.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using P31RestKit; //for wp8 json parse

using UnityEngine;

public class JALVANEXFacebook:AutoCreatedSingleton<JALVANEXFacebook>
{
	string m_authToken = String.Empty;
	public string DebugAuthToken
	{
		get
		{ return m_authToken; }
		// Pushes the value into the Prime31 Facebook instance as both the user and the app token,
		// as well as keeping it locally.
		set
		{
			Prime31.Facebook.instance.accessToken = value;
			Prime31.Facebook.instance.appAccessToken = value;
			m_authToken = value;
		}
	}


	public bool DebugIsLoggedIn
	{
		get
		{ return ( CurrentUser != null); }
		// Fakes a user with a name but no id, so PictureURL then builds its URL from a null id.
		// The getter checks only CurrentUser, unlike IsLoggedIn.
		set
		{ 
			
			if (value)
			{
				CurrentUser = new UserInfo();
				CurrentUser.m_name = "TEST GUY";
			}
			else
			{
				CurrentUser = null;
			}
		}
	}
	
	public struct AppRequest
	{
		public string id;
		public string fromFBID;
		public string fromName;
		public string data;

		/// <summary>
		/// AppRequest is a struct, so the blanking affects only the copy Delete is called on, and
		/// entries in CurrentUser.m_requests keep their values.
		/// </summary>
		public void Delete()
		{
			JALVANEXFacebook fb = AutoCreatedSingleton<JALVANEXFacebook>.Instance;
			fb.DeleteObject(this.id);
			this.id = String.Empty;
			this.fromFBID = String.Empty;
			this.fromName = String.Empty;
			this.data = string.Empty;
		}
	};

	public class UserInfo
	{
		public String m_name;
		public String m_id;
		public List<AppRequest> m_requests;
	}
	
	/// <summary>
	/// Set by the /me handler and by DebugIsLoggedIn, and cleared by Logout.
	/// </summary>
	public UserInfo CurrentUser
	{
		get; private set;
	}

	public string GetPictureURL(string fbid)
	{
		return "http://graph.facebook.com/" + fbid + "/picture";
	}

	public string PictureURL
	{
		get
		{
			if (CurrentUser!=null)
				return GetPictureURL(CurrentUser.m_id);
			return String.Empty;
		}
	}
	
	public enum HttpMethodType
	{
		GET,
		POST,
		DELETE
	};
	
	/// <summary>
	/// Hooks filled in by platform code. Where a hook is null its step is skipped silently; for
	/// example, Init still marks itself initialized.
	/// </summary>
	static public JALVANEXMetroBridge.MetroFuncStringArg _metroInit = null;
	static public JALVANEXMetroBridge.MetroFunc2StringArg _metroSignIn;
	static public JALVANEXMetroBridge.MetroFuncNoArg _metroSignOut;
	static public JALVANEXMetroBridge.MetroFuncReturnObject _metroGetToken;
	static public JALVANEXMetroBridge.MetroFuncNoArg _metroOnSignInSuccessDelegate;
	static public JALVANEXMetroBridge.MetroFuncStringArg  _metroOnSignInFailDelegate;
	static public JALVANEXMetroBridge.MetroFuncNoArg  _metroSignOutCompleteDelegate;
	static public JALVANEXMetroBridge.MetroFunc2ObjArgReturnObj _metroDialogDelegate;
	static public JALVANEXMetroBridge.MetroFuncNoArg _metroFriendsSelector;
	
	public Action<bool> m_reauthFinishedEvent;
	public static Action m_onChangedLoginEvent;
	public static Action<bool, string> m_onDialogResult;
	
	static public void _metroOnDialogResult(bool success, string s)
	{
		if (m_onDialogResult != null)
			m_onDialogResult(success, s);
	}

	/// <summary>
	/// The first pair gets "?" and later pairs get "&amp;", with keys and values appended as given
	/// in dictionary order. For example, path "me/apprequests" with fields=from,id,data and
	/// access_token=T gives "me/apprequests?fields=from,id,data&amp;access_token=T", resolved
	/// against the base URI.
	/// </summary>
	private static string BuildRequestUrl(Uri baseUrl, string relativeGraphPath, Dictionary<string, string> args)
	{
		string path = relativeGraphPath;
		bool bFirst = true;
		foreach (KeyValuePair<string, string> kvp in args)
		{
			if (bFirst)
			{
				path += "?";
				bFirst = false;
			}
			else
			{
				path += "&";
			}
			path = path + kvp.Key + "=" + kvp.Value;
		}
		return new Uri(baseUrl, path).ToString();
	}

	void fbAuthSucceeded()
	{
		// On device the token comes from the hook, and "as string" yields null for any other type;
		// in the editor the existing token, such as one set through DebugAuthToken, is kept.
		if (!Application.isEditor && _metroGetToken!=null)
		{
			object obj = _metroGetToken();

			AutoCreatedSingleton<JALVANEXFacebook>.Instance.m_authToken = obj as string;
		}
		
		Debug.Log("FB Auth Token: " +  HideToken(AutoCreatedSingleton<JALVANEXFacebook>.Instance.m_authToken), "FB");

		Debug.LogWarning("*** testing IsLoggedIn: " + AutoCreatedSingleton<JALVANEXFacebook>.Instance.IsLoggedIn());
		
		JALVANEXAnalytics.LogEvent("Social.FB_LoggedIn", false, false);
		
		if (m_loginAction != null)
			m_loginAction(true, AutoCreatedSingleton<JALVANEXFacebook>.Instance.m_authToken);
		
		// One-shot: it is cleared so a later session event cannot call it a second time.
		m_loginAction = null;

		// The login-changed event fires whether or not the user fetch succeeds.
		GetLoggedInUserInfo( delegate(bool bSuccess, UserInfo ui){ 
			if (m_onChangedLoginEvent!=null) 
				m_onChangedLoginEvent(); 
		});
	}
	
	void fbAuthFailed(string error)
	{
		UnityEngine.Debug.Log("fbAuthFailed error:" + error);
		
		if (m_loginAction != null)
			m_loginAction(false, error);
		
		m_loginAction = null;
	}
	
	protected override void Awake ()
	{
		base.Awake ();

		// Goes through the setter, so the Prime31 instance gets the same placeholder token.
		DebugAuthToken = "INVALID";

		FacebookManager.sessionOpenedEvent += fbAuthSucceeded;
		FacebookManager.loginFailedEvent += fbAuthFailed;
		
		FacebookManager.reauthorizationFailedEvent += FacebookManager_reauthorizationFailedEvent;
		FacebookManager.reauthorizationSucceededEvent += FacebookManager_reauthorizationSucceededEvent;
		FacebookManager.dialogCompletedWithUrlEvent += delegate(string url)
		{
			if (m_onDialogResult != null)
				m_onDialogResult(true, url);
		};
		FacebookManager.dialogFailedEvent += delegate(string err)
		{
			if (m_onDialogResult != null)
				m_onDialogResult(false, err);
		};

		// The same two handlers serve both the FacebookManager events and the platform sign-in
		// delegates.
		_metroOnSignInSuccessDelegate += fbAuthSucceeded;
		_metroOnSignInFailDelegate += fbAuthFailed;
	}

	void FacebookManager_reauthorizationSucceededEvent ()
	{
		if (m_reauthFinishedEvent != null)
			m_reauthFinishedEvent(true);
	}

	void FacebookManager_reauthorizationFailedEvent (string obj)
	{
		if (m_reauthFinishedEvent != null)
			m_reauthFinishedEvent(false);
	}

	void Start()
	{
		if (IsLoggedIn())
		{
			if (CurrentUser == null || m_authToken == String.Empty)
			{
				fbAuthSucceeded();
			}
		}
	}

	/// <summary>
	/// Holds the callback for the login in progress; a second login call replaces it.
	/// </summary>
	Action<bool, string> m_loginAction;
	private bool		m_initialized;
	public void Init (string appId)
	{ 
		Debug.Log("JALVANEXFacebook:Init( " + appId + " )", "FB");
		
		if (m_initialized)
		{
			//already did init. 
			Debug.LogWarning("Init already called!", "FB");
			return;
		}
		
		// Used by getScores to build "<appId>/scores". A repeated Init returns above and leaves it
		// unchanged.
		m_appID = appId;

		if (_metroInit!=null)
		{
			_metroInit(appId);
		}
		
		m_initialized = true;
		return;
	}

	IEnumerator _EditorLogin(Action<bool, String> action, string[] permissions)
	{			
		yield return new WaitForEndOfFrame();
	}

	public void SendAppToUserRequest(string fbid, string message, string data)
	{
		Dictionary<string,string> opts = new Dictionary<string, string>();
		opts["data"] = data;
		opts["message"] = message;
		// A null callback means GenericHandleGraphDone finds no Action<bool> and reports nothing.
		GraphRequest( fbid + "/apprequests", HttpMethodType.POST, opts, null, GenericHandleGraphDone);
	}

	public void DeleteObject(string fullid)
	{
		GraphRequest( fullid, HttpMethodType.DELETE, null, null, GenericHandleGraphDone);
	}

	public void SendAppRequests(string to, string title, string message, string data, Dictionary<string,string> in_params = null)
	{
		// A caller-supplied dictionary is written into directly, and its to, title, message and
		// data keys are overwritten.
		Dictionary<string,string> opts = in_params;
		if (opts == null)
			opts = new Dictionary<string, string>();
		opts["to"] = to;
		opts["title"] = title;
		opts["message"] = message;
		opts["data"] = data;
		ShowDialog("apprequests", opts);
	}

	public void CheckForAppRequests(Action<bool> OnDoneCheckingForRequests)
	{
		Dictionary<string,string> opts = new Dictionary<string, string>();
		opts["fields"] = "from,id,data";
		// HandleApprequests stores the parsed requests on CurrentUser and then calls back with the
		// success flag.
		GraphRequest( "me/apprequests", HttpMethodType.GET, opts, OnDoneCheckingForRequests, HandleApprequests);
	}
	
	/// <summary>
	/// userDelegate is the caller's callback passed through untyped, and each handler casts it to
	/// the type it expects. A mismatched type casts to null and the callback is skipped.
	/// </summary>
	private delegate void InternalDelegate( bool success, Dictionary<string, object> response, Delegate userDelegate );
	
	public void ShowDialog(string dlgName, Dictionary<string,string> parameters)
	{
		if (_metroDialogDelegate!=null)
			_metroDialogDelegate(dlgName, parameters);
	}

	/// <summary>
	/// Returns false only before Init. True means an attempt has started, and the outcome arrives
	/// later through fbAuthSucceeded or fbAuthFailed.
	/// </summary>
	public bool LoginWithRequestedPermissions ( Action<bool, string> action, string permissions ) //perm should be actual comma seperated string
	{
		if (!m_initialized)
		{
			UnityEngine.Debug.LogWarning("Calling LoginWithRequestedPermissions before Init");
			return false;
		}
		
		m_loginAction = action;

		if (_metroSignIn!=null)
		{
			_metroSignIn(permissions, null);
		}

		return true;
	}
	
	public bool IsLoggedIn ()
	{
		Debug.Log("JALVANEXFacebook:IsLoggedIn", "FB");
		
		if (!m_initialized)
		{
			Debug.LogWarning("Calling IsLoggedIn before Init","FB");
			return false;
		}
		
		bool loggedin = false;

		// Requires both a non-empty token and a user. Awake's placeholder token is non-empty, so
		// the user is what decides.
		loggedin = m_authToken!=string.Empty && CurrentUser != null;

		Debug.Log("isLoggedIn: " + loggedin, "FB");
		return loggedin;
	}
	
	public void Logout ()
	{
		Debug.Log("JALVANEXFacebook:Logout", "FB");
		
		if (!m_initialized)
		{
			Debug.LogWarning("Calling Logout before Init","FB");
			return;
		}

		// The token stays in place; the user and their friends are cleared, which IsLoggedIn
		// already treats as logged out.
		CurrentUser= null;
		m_cachedFriends = null;

		if (_metroSignOut!=null)
		{
			_metroSignOut();
		}

		// Listeners are notified even when no sign-out hook is set.
		if (m_onChangedLoginEvent!=null) m_onChangedLoginEvent();
	}

	private string HideToken(string text)
	{
		// Text is returned unchanged when either it or the token is empty; otherwise each
		// occurrence of the token is masked before logging.
		if (string.IsNullOrEmpty(text) || string.IsNullOrEmpty(m_authToken))
			return text;
		return text.Replace(m_authToken, "***");
	}
	
	IEnumerator StartRequest(WWW www, Delegate userDelegate, InternalDelegate internalDelegate)
	{
		yield return www;
		
		if (www.error == null)
		{
			Debug.Log("request finished " + www.text +" / for: " + HideToken(www.url), "FB");
			

			// Success here means only that the transport succeeded, and a Graph "error" key in the
			// body still arrives with true, so the handlers check SafeGet("error") themselves.
			Dictionary<string, object> response = P31WP8HackedExtensions.dictionaryFromJson( www.text ) ;
			
			internalDelegate( true, response, userDelegate );
		}
		else
		{
			Debug.LogWarning("request errored: " + www.error + " / for: " + HideToken(www.url), "FB");
			
			// The handlers always get a dictionary, here holding only the transport error text.
			Dictionary<string, object> response = new Dictionary<string, object>();
			response[ "error"] = www.error;
			
			// On failure the handlers report back to the caller too.
			internalDelegate( false, response, userDelegate );
		}
	}
	
	private void GraphRequest(string relativePath, HttpMethodType httpMethodType, Dictionary<string,string> args, Delegate userDelegate, InternalDelegate internalDelegate)
	{
		Debug.Log("JALVANEXFacebook:GraphRequest " + relativePath + " " + httpMethodType,"FB");
		
		if (!m_initialized)
		{
			Debug.LogWarning("Calling GraphRequest before Init");
			return;
		}
		
		Uri baseUrl = new Uri("https://graph.facebook.com");
		
		//add method (and dummy parameter) arguments if necessary
		Dictionary<string,string> argsGet = null;
		// Only GET arguments go into the query string. POST and DELETE arguments go into the form,
		// while access_token always goes into the query when set.
		if (httpMethodType == HttpMethodType.GET)
		{
			argsGet = args;
		}
		if (argsGet==null)
			argsGet = new Dictionary<string, string>();
		
		if (!string.IsNullOrEmpty( m_authToken ) )
			argsGet[ "access_token" ] = m_authToken;
		
		// Unity's WWW sends only GET or POST, so a DELETE is sent as a POST with method=delete in
		// the query, and "dummy" ensures the form has a field.
		if (httpMethodType == HttpMethodType.DELETE)
		{
			argsGet["method"] = "delete";
			if (args == null) //weird quirky but ignored since using method delete
				args = new Dictionary<string, string>();
			args["dummy"]="b";
		}
		
		//generate form if POST
		WWWForm form = null;
		if (httpMethodType == HttpMethodType.POST || httpMethodType == HttpMethodType.DELETE)
		{
			form = new WWWForm();
			if (args!=null)
			{
				foreach (KeyValuePair<string, string> kvp in args)
				{
					form.AddField(kvp.Key, kvp.Value) ;
				}
			}
		}
		
		
		//build url and request www
		string url = JALVANEXFacebook.BuildRequestUrl( baseUrl, relativePath, argsGet );
		
		WWW www;
		// A form makes WWW send a POST, and without one it sends a GET.
		if (form != null)
			www = new WWW( url, form );
		else
			www = new WWW( url );

		Debug.Log("www url:" + HideToken(url), "FB");

		
		//start coroutine
		StartCoroutine( StartRequest( www, userDelegate, internalDelegate ) );
	}
	
	public void GetLoggedInUserInfo (Action<bool, UserInfo> action)
	{
		Debug.Log("JALVANEXFacebook:GetLoggedinUserInfo", "FB");

		string relativePath = "/me";
		Dictionary<string, string> args = new Dictionary<string, string>();
		// Requesting apprequests as a nested field fills in the user and the pending requests with
		// one call.
		args["fields"] = "id,name,apprequests.fields(id,data,from)";
		GraphRequest( relativePath, HttpMethodType.GET, args, action, HandleGetLoggedInUserInfoResponse );
	}

	void HandleGetFriendsResponse(bool success, Dictionary<string, object> response, Delegate userDelegate)
	{
		Debug.Log("Friends Response: " + success + " / " + response.SafeGetString("error") , "FB");

		Action<bool, List<object>> getFriendsAction = (userDelegate as Action<bool, List<object>>);	
		// Needs both transport success and no Graph error. Any failure, including data that is not
		// a list, reports (false, null) and leaves the cache as it was.
		if (success && response.SafeGet("error") == null)
		{
			object objData = response.SafeGet("data");
			
			if (objData != null && objData is List<object>)
			{
				// Later GetFriends calls return this list without a request unless bIgnoreCache is
				// set.
				m_cachedFriends = objData as List<object>;

				if (JALVANEXMiscTools.IsQABuild())
				{
					foreach(object obj in  m_cachedFriends) {
						Dictionary<string, object> dict = obj as Dictionary<string, object>;
						Debug.Log("FB friend: " + dict.SafeGetString("id") + " / " + dict.SafeGetString("name"),"FB");
					}
				}
				if (getFriendsAction != null)
					getFriendsAction(true, m_cachedFriends);
				return;
			}
		}

		if (getFriendsAction!=null)
			getFriendsAction(false, null);
	}

	private List<object> m_cachedFriends;
	public void GetFriends(Action<bool, List<object>> action, bool bIgnoreCache = false)
	{
		// A cache hit answers synchronously within this call.
		if (bIgnoreCache==false && m_cachedFriends!=null)
		{
			if (action!=null)
				action(true,  m_cachedFriends);
			return;
		}

		string relativePath = "/me/friends";
		Dictionary<string, string> args = new Dictionary<string, string>();
		GraphRequest( relativePath, HttpMethodType.GET, args, action, HandleGetFriendsResponse );
	}

	public bool HasCachedFriends()
	{
		// An empty cached list counts as false here, yet GetFriends still serves it from the
		// cache.
		if (m_cachedFriends!=null && m_cachedFriends.Count > 0)
			return true;

		return false;
	}

	private void GenericHandleGraphDone( bool success, Dictionary<string, object> response, Delegate userDelegate )
	{
		// Only the success flag reaches the caller, and the response body is dropped.
		Action<bool> cb = userDelegate as Action<bool>;
		
		if (cb != null)
			cb( success  );
		
	}


	public void PostMessageWithLinkAndLinkToImage( Action<bool> action, string message, string link, string linkName, string linkToImage, string caption)
	{
		Dictionary<string,string> args = new Dictionary<string, string>();
		// Null or empty values are left out. With only a message and a link, the form has just
		// those two fields.
		if (message != null && message.Length > 0)
			args.Add( "message", message );
		if (link != null && link.Length > 0)
			args["link"] =  link;
		if (linkName != null && linkName.Length > 0)
			args[ "name" ] = linkName;
		if (linkToImage != null && linkToImage.Length > 0)
			args[ "picture" ]= linkToImage;
		if (caption != null && caption.Length > 0)
			args[ "caption" ]= caption;
		
		GraphRequest("me/feed", HttpMethodType.POST, args, action, GenericHandleGraphDone );
	}
	

	public void ShowPostMessageDialogWithOptions ( Action<bool> action, Dictionary<string, string> options )
	{
	}

	string m_appID;
	public void getScores( Action<string, List<object>> onComplete )
	{
		// Depends on m_appID from Init, and onComplete is called without a null check, so callers
		// must pass one.
		string path = m_appID + "/scores";

		Dictionary<string, string> args = null;        

		args= new Dictionary<string, string>();
		args["fields"] = "user,score";
		
		GraphRequest( path, JALVANEXFacebook.HttpMethodType.GET, args, null, delegate(bool success, Dictionary<string, object> response, System.Delegate userDelegate) {
			if( success && response != null ) {
			
				List<object> data = response.SafeGet("data") as List<object>;
				
				if( data != null ) {
					onComplete( null, data );
					return;
				}
			}
			
			// Receives (error, null) on failure, and success gives (null, data).
			onComplete( response.SafeGetString( "error" ), null );
		});		
	}


    public void postScore( int score, Action<string> onComplete )
    {
        string path = "me/scores";

        Dictionary<string, string> args = new Dictionary<string, string>();
		args["score"] = score.ToString();

		// The score is sent as a decimal string, and onComplete gets null on success or an error
		// string otherwise.
		GraphRequest( path, HttpMethodType.POST, args, null, delegate (bool success, Dictionary<string, object> response, Delegate userDelegate) {
			if( success)
            {
				onComplete(null);
            }
            else
            {
            	string err = "failed to post";
            	if (response!=null) 
            		err = response.SafeGetString( "error" );

				onComplete( err );
            }
        });
    }

	private void HandleApprequests(bool bSuccess,  Dictionary<string, object> response, System.Delegate userDelegate ) 
	{
		if (bSuccess == false)
		{
			// On failure the stored requests are left as they were.
			Debug.LogError("Failed to retrieve aprequests. " + response.ElementsToString());
		}
		else if (CurrentUser == null)
		{
			Debug.LogWarning("no active user?!");
		}
		else
		{
			// A missing "data" list keeps the old m_requests. Otherwise entries that are not
			// dictionaries are skipped and the list is replaced as a whole.
			System.Collections.Generic.List<object> objs = response.SafeGet("data") as List<object>;
			if (objs != null)
			{
				List<AppRequest> apps = new List<AppRequest>();
				
				foreach (object o in objs)
				{
					Dictionary<string, object> dict = o as Dictionary<string, object>;
					if (dict != null)
					{
						
						AppRequest csr = new AppRequest(); //custom struct request
						csr.id = dict.SafeGetString("id") ;
						csr.fromFBID = dict.SafeGetStringAtPath( "from/id" );
						csr.fromName = dict.SafeGetStringAtPath( "from/name" );
						csr.data = dict.SafeGetString( "data" );
						
						apps.Add(csr);
						
					}
				}

				CurrentUser.m_requests = apps;
			}
		}

		// Reports bSuccess even when no user existed to store the requests on.
		Action<bool> actionCB = userDelegate as Action<bool>;
		if (actionCB != null)
			actionCB( bSuccess );
	}
	
	private void HandleGetLoggedInUserInfoResponse(bool success, Dictionary<string, object> response, Delegate userDelegate)
	{
		
		if (!m_initialized)
		{
			Debug.LogWarning("Calling HandleGetLoggedInUserInfoResponse before Init");
			return;
		}
		
		Action<bool, UserInfo> userAction = userDelegate as Action<bool, UserInfo>;
		
		if (success && response.SafeGet( "error" ) == null)
		{
			String name = response.SafeGetString( "name");
			String fbid = response.SafeGetString( "id");
			
			// Both name and id are needed; otherwise the code falls through to the failure
			// callback and leaves CurrentUser unchanged.
			if (name.Length > 0 && fbid.Length > 0)
			{
				
				UserInfo info = new UserInfo();
				info.m_name = name;
				info.m_id = fbid;
				
				// CurrentUser is set before the nested requests are parsed, because
				// HandleApprequests needs a user.
				CurrentUser = info;
				
				Dictionary<string,object> objAppRequests = response.SafeGet("apprequests") as Dictionary<string,object>;
				
				if (objAppRequests != null)
				{
					// The nested apprequests object has the same "data" list shape as the
					// me/apprequests response, so the same parser is reused with no callback.
					HandleApprequests( true, objAppRequests, null );
				}
				
				if (userAction != null)
				{
					userAction(true, info);
				}
				
				return;
			}
		}
		if (userAction != null)
		{
			userAction(false, null);
		}
		
	}
}
