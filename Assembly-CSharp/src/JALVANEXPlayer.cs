using System;
using UnityEngine;
using System.Collections.Generic;
using System.IO;
using JALVANEX_MiniJSON;

/// <summary>
/// Singleton holding the current player profile as a EvvolorNode tree; persisted as "&lt;pid&gt;.data"
/// in persistentDataPath with a ".backup" copy of the previous save.
/// </summary>
public class JALVANEXPlayer : AutoCreatedSingleton<JALVANEXPlayer> , IUnitySerializable
{
	/// <summary>
	/// Prefix of the checksum input; changing it makes every existing save fail the validity check
	/// on load.
	/// </summary>
	const string sgkey = "SAVE_CHECKSUM_KEY_PLACEHOLDER";
	bool m_bDontNotifyChange = false;
	

	public delegate object MergeFunc(object oldData, object newData);
	public event MergeFunc m_mergeOnLoadFunc;
	
	public static Action OnPlayerChanged;
	public static Action OnPlayerTakenOver;
	
	private EvvolorNode m_playerData;
	public EvvolorNode PlayerData
	{
		get 
		{ 
			return m_playerData;  
		}
		private set
		{ 
			// Assigning through the setter drops the cached PlayerExtra so it is re-fetched from
			// the new data, and fires OnPlayerChanged unless m_bDontNotifyChange is set.
			m_playerData = value;
			m_playerExtra = null;
			if(OnPlayerChanged != null && !m_bDontNotifyChange)
				OnPlayerChanged();
		}
	}
	
	private EvvolorNode m_playerExtra;
	public EvvolorNode PlayerExtra
	{
		get
		{
			// Lazily caches the "extra" node, creating it as an empty dictionary if absent; the
			// cache is reset whenever PlayerData is reassigned.
			if(m_playerExtra == null && PlayerData != null)
			{
				// assure that the extra dictionary exists
				if(PlayerData["extra"] == null)
					PlayerData["extra"].SetValue(new Dictionary<string, EvvolorNode>());	
				
				m_playerExtra = PlayerData["extra"];
			}
			
			return m_playerExtra;
		}
	}
	
	public EvvolorNode PlayerAuthData;
	
	public string PID
	{
		get
		{	
			// until the data is loaded, it safe to assume that we have an empty player
			if(PlayerData != null && PlayerData.ContainsKey("id")) 
				return PlayerData["id"].AsString();
			return string.Empty;
		}
	}
	
	public string Token {get;private set;}
	public bool AuthInProgress {get; private set;}
	public LocalizedString m_serverOverwriteTitle = new LocalizedString("Online player profile appears newer.");
	public LocalizedString m_serverOverwriteText = new LocalizedString("Do you want to replace your local profile with the online one?\nLocal: {0}.\nOnline: {1}");
	public LocalizedString m_serverOverwriteYes = new LocalizedString("YES");
	public LocalizedString m_serverOverwriteNo = new LocalizedString("NO");
	
	private Dictionary<string, string> m_UpdateValues 		= new Dictionary<string, string>();
	private Dictionary<string, string> m_UpdateExtraValues 	= new Dictionary<string, string>();
	private bool dataDirty = false;

	const int dataFramesTillUpdate = 150; 
	int dataFramesCountdown = 0;
	public bool m_bDontDoUpdates = false;
	public bool bAttemptedAuth = false;
	
	private bool m_bUpdateInProgress = false;
	
	static float m_longitude;
	
	static float m_latitude;

	public static void SetLocation(float lat, float lng)
	{
		m_latitude = lat;
		m_longitude = lng;
		
		// Coordinates are only written into the profile when a player id exists; otherwise they
		// live only in the static fields.
		if(AutoCreatedSingleton<JALVANEXPlayer>.Instance.PID != string.Empty)
		{
			AutoCreatedSingleton<JALVANEXPlayer>.Instance.PlayerData["latitude"].SetValue(lat);
			AutoCreatedSingleton<JALVANEXPlayer>.Instance.PlayerData["longitude"].SetValue(lng);
		}
	}
	
	public static void GetLocation(out float lat, out float lng)
	{
		lat = m_latitude;
		lng = m_longitude;
	}
	
	private void OnXBLoadedPlayerFail(string err)
	{
		SetLocalPlayer();
	}
	
	
	public void OnXBLogOut()
	{
		SetLocalPlayer();
	}
	
	/// <summary>
	/// A null XUID is ignored without touching the UI block counter; every other path must
	/// decrement _bMetroBlockUI exactly once.
	/// </summary>
	public void OnXBLogIn(string gamerTag, string hashedXUID)
	{	
		if(hashedXUID == null)
		{
			return;
		}
		
		// Suppresses OnPlayerChanged while profiles are swapped, so listeners get one notification
		// after the outcome is known.
		m_bDontNotifyChange = true;
		// Captured before LoadPlayer replaces PlayerData, so the pre-sign-in profile can be taken
		// over if the gamer's save is not usable.
		EvvolorNode oldData = PlayerData;
		JALVANEXMetroBridge._bMetroBlockUI++;
		
		// if hashedXuid already matches us, then we can just continue
		if(PID == hashedXUID)
		{
			Debug.Log("XBL successfully logged in and matched","system");
			m_bDontNotifyChange = false;
			JALVANEXMetroBridge._bMetroBlockUI--;
			return;
		}
		
		// load the save for the signed in gamer
		LoadPlayer(hashedXUID, delegate { 
			
			// they were already logged in, but the data's not right? switch over :|
			if(PID != hashedXUID)
			{
				// check to see if the PID is already local playerr back up state
				if(!PlayerData["XBL"].AsBool())
				{
					// we can use the old data because it is the data saved off BEFORE the signin happend
					PlayerData = oldData; 
					
					// take over 
					TakeOverPlayer(hashedXUID, true);
				}
				else
				{
					// create new profile for the new guy i guess ?!?!
					CreateNewPlayer(hashedXUID, true);
					
					// notify the change since the old guy never got it
					
					if(OnPlayerChanged != null)
						OnPlayerChanged();
				}
			}
			else // create new will notify the change, so do it here if we match up, and are not creating a new guy...
			{
				if(OnPlayerChanged != null)
					OnPlayerChanged();
			}
			
			m_bDontNotifyChange = false;
			
			// if what is now the current player is not marked as sticky with us, then we need to become sticky with them
			if(!PlayerData["XBL"].AsBool())
			{
				PlayerData["XBL"].SetValue(1);
				SetDirty();
			}
			
			JALVANEXMetroBridge._bMetroBlockUI--;
			
			// refresh the achievments because we just settled on a new player, or the player is re-loaded and we need the xbl achievements again
			JALVANEXAchievements.RefreshAchievements();
			
		}, delegate {
			// the failed load reset the achievements; the old data stays, so read them back before it saves
			JALVANEXAchievements.RefreshAchievements();
			// going to become the user we think it is, this will stick them to us locally, (suggestive of continuing from a shelved session)
			TakeOverPlayer(hashedXUID, true);
			// but mark it stiky with us :)
			PlayerData["XBL"].SetValue(1);
			SetDirty();
			
			m_bDontNotifyChange = false;
			JALVANEXMetroBridge._bMetroBlockUI--;
		});
		
		// Runs right after LoadPlayer returns, so it deletes the local "0" profile file after the
		// signed-in gamer's data has been loaded.
		DeleteData("0", true);
	}
	
	protected override void Awake()
	{
		base.Awake();
		
		Token = string.Empty;
		m_playerData = EmptyData();
	}
	
	public void LoadPlayer(string id, Action OnLoadComplete, Action OnLoadFail = null)
	{
		LoadData(id, false, OnLoadComplete, OnLoadFail);
	}
	
	public void LoadLastPlayer(Action onFail = null)
	{
		// "lastPlayer" holds the pid of the last saved or loaded profile; "-1" marks none and an
		// empty value means no save was ever made.
		string pid = PlayerPrefs.GetString("lastPlayer", string.Empty);
		
		if(pid != string.Empty)
		{
			Debug.Log("Loading last player " + pid,"JALVANEXPlayer");
			
			// we can always load the current palyer
			LoadData(pid, false, delegate {
				
				
				//	data could have failed to load, and this will step on a back up, so just set it to empty
				if(PlayerData == null)
				{
					Debug.Log("Empty progress set","JALVANEXPlayer");

					if(PlayerPrefs.GetString("lastPlayer", string.Empty) != "-1")
					{
						PlayerPrefs.SetString("lastPlayer", "-1");
						PlayerPrefs.Save();
					}
					
					PlayerData = EmptyData();
					PlayerData["id"].SetValue(string.Empty);	
				}
				else
				{
					// authtoken, needed for saving will be established later		
					if(PlayerData["XBL"].AsBool())
					{
						// An XBL-bound profile needs its gamer signed in; on sign-in failure the
						// local "0" profile is used instead.
						if(!AutoCreatedSingleton<RRGXBoxLiveBridge>.Instance.IsSignedIn)
						{
							RRGXBoxLiveBridge.OnSigninFail -= OnXBLoadedPlayerFail;
							RRGXBoxLiveBridge.OnSigninFail += OnXBLoadedPlayerFail;
							AutoCreatedSingleton<RRGXBoxLiveBridge>.Instance.SignIn();
							// the profile stays while the gamer signs in, so its achievements are read now
							JALVANEXAchievements.RefreshAchievements();
							return;
						}
						else if(AutoCreatedSingleton<RRGXBoxLiveBridge>.Instance.HashedXUID != pid)
						{
							Debug.LogError("Something effed happened.  mismatched save vs signed in guy... try again!!");
							// The "invalid" id keeps PID non-empty so SaveData still runs, but
							// only logs an error; the reload then uses the signed-in gamer's XUID
							// as lastPlayer.
							CreateNewPlayer("invalid", false); // notice no saves till we get the right guy !!!!
							PlayerPrefs.SetString("lastPlayer", AutoCreatedSingleton<RRGXBoxLiveBridge>.Instance.HashedXUID);
							LoadLastPlayer(onFail);
							return;
						}
					}
					
					Debug.Log("Loaded progress set","JALVANEXPlayer");

					// refresh the achievments because we just settled on a new player, or the player is re-loaded and we need the xbl achievements again
					JALVANEXAchievements.RefreshAchievements();
				}	
			}, onFail);
		}
		else
		{
			// there was no save game present, so just continue on with an empty game.
			if(onFail != null)
				onFail();
		}
	}
	
	public void SetLocalPlayer()
	{
		SetLocalPlayer(null);
	}
	
	/// <summary>
	/// Loads the local "0" profile; if it has no id, a fresh profile with id 0 is created and
	/// marked dirty so LateUpdate saves it.
	/// </summary>
	public void SetLocalPlayer(Action onComplete)
	{
		LoadData("0", false, delegate {
			if(PID == string.Empty)
			{
				EvvolorNode tmp = EmptyData();
				tmp["id"].SetValue(0);
				PlayerData = tmp;
				SetDirty();
			}
			JALVANEXAchievements.RefreshAchievements();

			if(PlayerPrefs.GetString("lastPlayer", string.Empty) != "0")
			{
				PlayerPrefs.SetString("lastPlayer", "0");
				PlayerPrefs.Save();
			}
			
			if(onComplete != null)
				onComplete();
		}, null);
	}
	
	public void CreateNewPlayer(string pid, bool bSaveImmediately = true)
	{
		// An empty pid would make SaveData a no-op, so it is mapped to the local id "0".
		if(pid == string.Empty)
			pid = "0";
		
		PlayerData = EmptyData();
		PlayerData["id"].SetValue(pid);
		
		if(bSaveImmediately)
			SaveData();
	}
	
	/// <summary>
	/// Keeps the current data but re-keys it to pid, so the next save writes it under the new id's
	/// file.
	/// </summary>
	public void TakeOverPlayer(string pid, bool bSaveImmediately = true)
	{
		if(pid == string.Empty)
			pid = "0";
		
		PlayerData["id"].SetValue(pid);
		
		if(bSaveImmediately)
			SaveData();
		
		if(OnPlayerTakenOver != null)
			OnPlayerTakenOver();
	}
	
	/// <summary>
	/// Actual saving happens in LateUpdate, so several changes in one frame produce a single save.
	/// </summary>
	public void SetDirty()
	{
		// no dirty when no playa
		if(PID == string.Empty)
			return;
		
		dataDirty = true;
	}
	
	
	//----------------------
	void LateUpdate()
	{
		if(dataDirty)
		{
			SaveData();
			dataDirty=false;
		}	
	}
	
	//----------------------
	public void Clear()
	{
		// Saves the outgoing player first, since after the reset PID is empty and SaveData would
		// do nothing.
		SaveData();
		
		
		PlayerData = EmptyData();
		Token = string.Empty;
		PlayerData["id"].SetValue(string.Empty);
		
		if(PlayerPrefs.GetString("lastPlayer", string.Empty) != "-1")
		{
			PlayerPrefs.SetString("lastPlayer", "-1");
			PlayerPrefs.Save();
		}
	}
	//----------------------
	public void AuthTransaction(string type, long id, string name)
	{
		AuthTransaction(type,id.ToString(),name);
	}
	//----------------------
	public void AuthTransaction(string type, string id, string name)
	{
		// already authenticated or request was sent
		if(AuthInProgress)
			return;
		
		AuthInProgress = true;
	}
	
	// -----------------
	public void UpdateTransaction()
	{
		// don't stack update calls
		if(m_bUpdateInProgress)
				return;
		
		// Collects dirty top-level and extra values; extras are also flattened into "key=value;"
		// pairs under "extra" in m_UpdateValues.
		foreach(KeyValuePair<string, EvvolorNode> kvp in PlayerData.AsDictionary())
		{
			if(kvp.Value.Dirty)
			{
				m_UpdateValues[kvp.Key] = kvp.Value.AsString();
			}
		}
		
		string str = string.Empty;
		foreach(KeyValuePair<string, EvvolorNode> kvp in PlayerData["extra"].AsDictionary())
		{
			if(kvp.Value.Dirty)
			{
				m_UpdateExtraValues[kvp.Key] = kvp.Value.AsString();
				str += kvp.Key + "=" + kvp.Value.AsString() + ";";
			}
		}
		m_UpdateValues["extra"] = str;
		
		m_bUpdateInProgress = true;
	}
	
	
	//----------------------
	
	bool CompareIncomingDataForOverwrite(EvvolorNode data)
	{
		foreach(KeyValuePair<string, EvvolorNode> kvp in PlayerData["extra"].AsDictionary())
		{
			if(kvp.Value.AsString() != data["extra"][kvp.Key].AsString())
			{
				Debug.LogWarning("Mismatch in compare, key: " + kvp.Key + " 1: " + kvp.Value.AsString() + " 2: " + data["extra"][kvp.Key].AsString());
				return true;
			}
		}
		
		foreach(KeyValuePair<string, EvvolorNode> kvp in data["extra"].AsDictionary())
		{
			if(kvp.Value.AsString() != PlayerData["extra"][kvp.Key].AsString())
			{
				Debug.LogWarning("Mismatch in compare, key: " + kvp.Key + " 2: " + kvp.Value.AsString() + " 1: " + PlayerData["extra"][kvp.Key].AsString());
				return true;
			}
		}
		
		Debug.Log("*** extra matched up. no need to offer overwrite");
		long newStamp = data["updated"].AsLong();
		Debug.Log("*** updating to new timestamp: " + newStamp);
		// hmm, need to make sure the timestamp sets doesn't flag us for overwrite
		PlayerData["updated"].SetValue(newStamp);
		PlayerData["updated"].Dirty = false;
		
		return false;
	}
	
	// handles if the incomign data should overwrite our local data 	
	public bool MergeData(EvvolorNode data)
	{
		bool bOverwrite = false;
		bool updatedInData = false;
		if(data != null)
		{
			// Only a strictly newer server "updated" stamp leads to an overwrite; an older one
			// just keeps local data. Example: local 100, server 120 gives overwrite; local 120,
			// server 100 does not.
			if(PlayerData["updated"].AsLong() != data["updated"].AsLong())
			{
				bOverwrite = PlayerData["updated"].AsLong() < data["updated"].AsLong();
				updatedInData = true;
			}
            
			if(bOverwrite)
			{
				if(!updatedInData || CompareIncomingDataForOverwrite(data))
				{				
					// stash it, so the menu action can use it
					m_pendingServerData = data;
					
					if(Application.isEditor)
					{
						// no promptin' in editor
						Debug.LogWarning("Editor: overwrite data");
						OverwriteDataWithPending();
					}
				}
			}
			
			// The server name is always copied, whether or not the progress is overwritten.
			PlayerData["name"].SetValue(data["name"].AsString());
		}
		
		return bOverwrite;
	}
	
	void OverwriteDataWithPending()
	{
		Debug.Log("** OVERWRITING PROGRESS");
		
		if(m_pendingServerData == null)
		{
			Debug.LogError("*** ERROR: tried to overwrite with pending, but pending server data is null?!?!");
			return;
		}
		
		PlayerData = m_pendingServerData;
		JALVANEXAchievements.RefreshAchievements();
		
		m_pendingServerData = null;
	}
	
	EvvolorNode m_pendingServerData = null;


	//----------------------
	// occasional data save check
	//----------------------
	public void CheckData()
	{
		// Returns at once for an empty player, which has nothing to save.
		if(PID == string.Empty)
			return;
		
		if(!dataDirty && EvvolorNode.bIsEvvolorDirty)
		{
			foreach(KeyValuePair<string,EvvolorNode> kvp in PlayerData.AsDictionary())
			{
				if("extra" != kvp.Key && kvp.Value.Dirty)
				{
					dataDirty = true;
				}
			}
			foreach(KeyValuePair<string,EvvolorNode> kvp in PlayerData["extra"].AsDictionary())
			{
				if(kvp.Value.Dirty)
				{
					dataDirty = true;
				}
			}
		}
		
		if(EvvolorNode.bIsEvvolorDirty)
		{
			SaveData();
			EvvolorNode.bIsEvvolorDirty = false;
		}
		
		if(dataDirty && !m_bUpdateInProgress)
		{
			// Throttles uploads to one per 151 calls while data stays dirty: the countdown runs
			// 150 down to 0 before the next attempt.
			if(0 >= dataFramesCountdown)
			{
				if(Token != string.Empty && !m_bDontDoUpdates)
					UpdateTransaction();
				
				dataFramesCountdown = dataFramesTillUpdate;
				
				dataDirty = false;
				
				
			}
			else
				--dataFramesCountdown;
		}	
	}
	
	public void SaveData()
	{
		// can't save when no id is present
		if(PID == string.Empty)
			return;
		
		if(PID == "invalid")
		{
			Debug.LogError("err: SAVING invalid PLAYER!");
		}
		
		
		if(PlayerPrefs.GetString("lastPlayer", string.Empty) != PID)
		{
			PlayerPrefs.SetString("lastPlayer", PID);
			PlayerPrefs.Save();
		}
		
		Debug.Log("Saving Data... " + Application.persistentDataPath,"JALVANEXPlayer");
		

		string basePath = Application.persistentDataPath; // sony VITA raises error if data directory doesn't exist
		
		string file = basePath + "/" + PID + ".data";
		string bkup = file + ".backup";
		try
		{
			// save achievements too. they're separated 
			JALVANEXAchievements.SaveOutAchievementData();
		
			// Rotates the current file to ".backup" before writing, so a failed write still leaves
			// the previous save on disk.
			if(File.Exists(file))
			{
				if(File.Exists(bkup))
					File.Delete(bkup);
				
				File.Move(file, bkup);
			}
			
			Directory.CreateDirectory(basePath);
			
			// save the kapinode
			using (BinaryWriter sw = new BinaryWriter(File.OpenWrite(file)))
			{
				WritePlayerDataJSONSerialize(sw);
			}
		}
		catch
		{
			Debug.LogError("Failed to save player update to local save " + file);
		}
	}
	
	/// <summary>
	/// Layout: count, then key/value/dirty-int per top-level entry except "extra", then extras in
	/// the same form, then the checksum string. The read side expects Int32 dirty flags for every
	/// entry.
	/// </summary>
	void WritePlayerDataSelfSerialize(BinaryWriter sw)
	{
		string cksmString = sgkey + SystemInfo.deviceUniqueIdentifier;
		// Minus one because "extra" is written separately in the second block.
		uint count = (uint)(PlayerData.AsDictionary().Count - 1);
		sw.Write(count);
		foreach(KeyValuePair<string, EvvolorNode> kvp in PlayerData.AsDictionary())
		{
			if("extra" != kvp.Key)
			{
				if(kvp.Value == null)
				{
					Debug.LogWarning("WARN: key " + kvp.Key + " is null");
					sw.Write(kvp.Key);	// key
					sw.Write(string.Empty);// val
					sw.Write(0);
					cksmString += kvp.Key + "0";
				}
				else
				{
					string key = kvp.Key;
					string val = kvp.Value.AsString();
					sw.Write(key);
					sw.Write(val);
					sw.Write(kvp.Value.Dirty ? 1 : 0);
					cksmString += key + val + (kvp.Value.Dirty ? "1" : "0");
				}
			}
		}
		
		count = (uint)PlayerData["extra"].AsDictionary().Count;
		sw.Write(count);
		foreach(KeyValuePair<string, EvvolorNode> kvp in PlayerData["extra"].AsDictionary()) 
		{
			if(kvp.Value == null)
			{
				Debug.LogWarning("WARN: extras key " + kvp.Key + " is null");
				sw.Write(kvp.Key);	// key
				sw.Write(string.Empty);// val
				sw.Write(0);
				cksmString += kvp.Key + "0";
			}
			else
			{
				string ekey = kvp.Key;
				string eval = kvp.Value.AsString();
				sw.Write(ekey);
				sw.Write(eval);
				sw.Write(kvp.Value.Dirty ? 1 : 0);
				cksmString += ekey + eval + (kvp.Value.Dirty ? "1" : "0");
			}
		}
		
		string cksm = JALVANEXCrypt.SHASum(cksmString);
		
		sw.Write(cksm);
	}
	
	/// <summary>
	/// File layout: length-prefixed JSON string followed by the SHA checksum of key + device id +
	/// JSON; a save copied to another device fails the check.
	/// </summary>
	void WritePlayerDataJSONSerialize(BinaryWriter sw)
	{
		string cksmString = sgkey + SystemInfo.deviceUniqueIdentifier;
		
		string json = Json.Serialize(PlayerData.AsGenericDictionary());
		
		sw.Write(json);
		cksmString += json;
		string cksm = JALVANEXCrypt.SHASum(cksmString);
		sw.Write(cksm);
	}

	void SaveComplete(int result)
	{
		AutoCreatedSingleton<JALVANEXMetroBridge>.Instance.ShowStatusRing(false);
	}

	public bool IsLoading {get;private set;}
	
	void LoadData(string pid, bool bUseBackup, Action OnLoadComplete, Action OnLoadFail)
	{
		IsLoading = true;
		
		// Records pid as lastPlayer even before the load succeeds.
		if(PlayerPrefs.GetString("lastPlayer", string.Empty) != pid)
		{
			PlayerPrefs.SetString("lastPlayer", pid);
			PlayerPrefs.Save();	
		}
		
		EvvolorNode data = EmptyData();
		
		string basePath = Application.persistentDataPath; // sony VITA raises error if data directory doesn't exist
		
		string file = basePath + "/" + pid + ".data";
		string bkup = file + ".backup";
		
		// Overwrites the main file with the backup before reading, so the backup becomes the main
		// save.
		if(bUseBackup)
		{
			Debug.Log("Trying backup file");
			if(File.Exists(bkup))
				File.Copy(bkup, file, true);
		}
		
		Debug.Log("Loading data for id " + pid);
		try
		{	
			JALVANEXAchievements.ResetAchievements();
			
			using (BinaryReader sr = new BinaryReader(File.OpenRead(file)))
			{
				// On checksum or parse failure the fail callback replaces completion; without one,
				// an empty profile is loaded instead.
				if(!ReadPlayerDataJSONDeserialize(sr, ref data))
				{
					Debug.LogError("validity check failed on saved game");
					
					if(OnLoadFail != null)
					{
						IsLoading = false;
						OnLoadFail();
						return;
					}

					data = EmptyData();
				}				
			}
			
			IsLoading = false;
		}
		catch(Exception e)
		{
			Debug.LogError("Failed to load " + file + " , exception: " + e.Message);
			data = EmptyData();
			IsLoading = false;
			if(OnLoadFail != null)
			{
				OnLoadFail();
				return;
			}
		}
		
		PlayerData = data;
		if(OnLoadComplete != null)
			OnLoadComplete();
		IsLoading = false;
	}
	
	bool ReadPlayerDataSelfDeserialize(BinaryReader sr, ref EvvolorNode data)
	{	// checksum on boot to be safe
		string readStr = sgkey + SystemInfo.deviceUniqueIdentifier;
		uint count = sr.ReadUInt32();
		for(uint i=0 ; i<count ; ++i)
		{
			string key = sr.ReadString();
			string val = sr.ReadString();
			int dirty = sr.ReadInt32();
			
			data[key].SetValue(val);
			data[key].Dirty = (dirty == 1);
			
			readStr += key + val + dirty.ToString();
		}
		
		count = sr.ReadUInt32();
		for(uint i=0 ; i<count ; ++i)
		{
			string key = sr.ReadString();
			string val = sr.ReadString();
			int dirty = sr.ReadInt32();
			
			data["extra"][key].SetValue(val);
			data["extra"][key].Dirty = (dirty == 1);
			
			readStr += key + val + dirty.ToString();
		}
		
		string cksm = JALVANEXCrypt.SHASum(readStr);
		
		string readStrCksm = sr.ReadString();
		
		return (readStrCksm == cksm);
	}
	
	bool ReadPlayerDataJSONDeserialize(BinaryReader sr, ref EvvolorNode node)
	{
		// Must build the checksum input exactly as WritePlayerDataJSONSerialize does, or every
		// save is rejected.
		string readStr = sgkey + SystemInfo.deviceUniqueIdentifier;
		
		string json = sr.ReadString();
		
		readStr += json;
		string readCksm = sr.ReadString();

		
		
		string cksm = JALVANEXCrypt.SHASum(readStr);
		if(readCksm != cksm)
		{
			return false;
		}

		object o = Json.Deserialize(json);
		
		if(!(o is Dictionary<string,object>))
		{
			return false;
		}
		
		
		node = EvvolorNode.CreateFromGenericDictionary(o as Dictionary<string,object>);
		
		return true;
	}
	
	//Needed by JALVANEXNotification. does not belong here
	public static void DeleteData(string pid, bool bBackupToo)
	{
		AutoCreatedSingleton<JALVANEXMetroBridge>.Instance.DeleteFile(pid + ".data");
		if(bBackupToo)
			AutoCreatedSingleton<JALVANEXMetroBridge>.Instance.DeleteFile(pid + ".data.backup");
	}
	
	/// <summary>
	/// Every profile starts with a clean, non-dirty "extra" dictionary so extras can be indexed
	/// without checks.
	/// </summary>
	EvvolorNode EmptyData()
	{
		EvvolorNode emptyData = new EvvolorNode();
		emptyData.SetValue(new Dictionary<string, EvvolorNode>());
		
		// String indexer will assert that the extra key exists
		// so it pushes users to think about persisting data with new keys
		
		emptyData["extra"].SetValue(new Dictionary<string, EvvolorNode>());
		emptyData["extra"].Dirty = false;

		return emptyData;
	}

	
	/// <summary>
	/// Splits on any char of delim1 into elements, then on delim2; elements not yielding exactly
	/// two parts are skipped, and later duplicate keys win.
	/// </summary>
	Dictionary<string, string> ParseDataLine(string line, string delim1, string delim2)
	{
		Dictionary<string, string> retDict = new Dictionary<string, string>();
		
		string[] lineElements = line.Split(delim1.ToCharArray());
		foreach(string el in lineElements)
		{
			string[] keyval = el.Split(delim2.ToCharArray());
			
			if(keyval.Length == 2)
			{
				retDict[keyval[0]] = keyval[1];
			}
		}
		
		return retDict;
	}
}
