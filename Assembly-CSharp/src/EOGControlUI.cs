/*
 * Runs the end-of-level popup. When the level-ended delegate fires, the popup opens with every
 * star and button hidden, the screen dimmed and the back button blocked. Once the opening
 * transition finishes, a coroutine sequence animates the earned stars. It then either announces
 * one newly unlocked block or boost through the unlock delegate, or shows the level buttons
 * straight away. After an unlock is announced, the buttons wait for OnUnlockPanelOKPressed, and
 * showing them is what re-enables the back button.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Serialization;

public class EOGControlUI : PopupPanelTemplateUI, IUnitySerializable
{
	/// <summary>
	/// Star objects in display order; index 1 is the only star shown during a quest.
	/// </summary>
	public GameObject[] m_stars;

	/// <summary>
	/// Level buttons; index 2 is treated as the replay button and is shown only conditionally,
	/// while every other index is always shown.
	/// </summary>
	public GameObject[] m_buttons;

	/// <summary>
	/// Prefab instantiated as a child of each awarded star to play its gain effect.
	/// </summary>
	public GameObject m_starGainedFX;

	public EOGControlUI()
		: base()
	{
	}

	/// <summary>
	/// Subscribed here and removed in OnDestroy, so the panel opens on each level end while it
	/// exists; both steps are skipped when no ViewModel exists.
	/// </summary>
	public override void Start()
	{
		if (MonoSingleton<ViewModel>.Exists())
		{
			MonoSingleton<ViewModel>.Instance.Context.m_LevelEndedDelegate += this.TransitionIn;
		}
		base.Start();
	}

	public void OnDestroy()
	{
		if (MonoSingleton<ViewModel>.Exists())
		{
			MonoSingleton<ViewModel>.Instance.Context.m_LevelEndedDelegate -= this.TransitionIn;
		}
	}

	public override void TransitionIn()
	{
		base.TransitionIn();
		// Hides everything so the star and button reveals start from nothing; OnReset does the
		// same.
		for (int i = 0; i < this.m_stars.Length; i++)
		{
			this.m_stars[i].SetActive(false);
		}
		for (int j = 0; j < this.m_buttons.Length; j++)
		{
			this.m_buttons[j].SetActive(false);
		}
		this.ScreenDimHUDOn();
		if (MonoSingleton<PopupManager>.Exists())
		{
			MonoSingleton<PopupManager>.Instance.BackButtonEnablerDisable(false, "EOGControlUI");
		}
	}

	public override void TransitionOut()
	{
		base.TransitionOut();
		this.ScreenDimHUDOff();
	}

	public override void OnReset()
	{
		base.OnReset();
		for (int i = 0; i < this.m_stars.Length; i++)
		{
			this.m_stars[i].SetActive(false);
		}
		for (int j = 0; j < this.m_buttons.Length; j++)
		{
			this.m_buttons[j].SetActive(false);
		}
	}

	public override void OnTransitionInFinished()
	{
		base.OnTransitionInFinished();
		// Starting the sequence only here means the stars animate once the panel is fully open.
		base.StartCoroutine(this.EOGPanelSequence());
	}

	private IEnumerator OnLevelButtonsShow()
	{
		yield return new WaitForSeconds(0.5f);
		// Replay shows only when the selected level is at least two below the highest unlocked
		// one: with P_MaxUnlockedLevel 5, level 3 gives 3 < 4 and shows it, while level 4 gives 4
		// < 4 and hides it.
		bool bShowReplaybutton = SingletonResource<LevelsManager>.Instance.GetContext().LevelCollection.SelectedItem.LevelNum < SingletonResource<LevelsManager>.Instance.GetContext().P_MaxUnlockedLevel - 1;
		for (int i = 0; i < this.m_buttons.Length; i++)
		{
			bool showButton = false;
			if (i == 2)
			{
				if (bShowReplaybutton)
				{
					showButton = true;
				}
			}
			else
			{
				showButton = true;
			}
			if (showButton)
			{
				this.m_buttons[i].gameObject.SetActive(true);
			}
		}
		if (MonoSingleton<PopupManager>.Exists())
		{
			// Re-enables the back button that TransitionIn blocked, under the same key.
			MonoSingleton<PopupManager>.Instance.BackButtonEnablerDisable(true, "EOGControlUI");
		}
		yield break;
	}

	private IEnumerator OnShowStars()
	{
		yield return null;
		// The star count comes from the selected level's CalcStars on the current score; it also
		// indexes m_gainStarSFX, which needs an entry for each awarded star.
		int numStars = SingletonResource<LevelsManager>.Instance.GetContext().LevelCollection.SelectedItem.CalcStars(MonoSingleton<InGameViewModel>.Instance.Context.ScoreInfo.Score);
		GameObject[] starSFX = SingletonResource<ScoreManager>.Instance.m_gainStarSFX;
		// During a quest the score is ignored: only the second star pops, using the third sound
		// entry, and the other stars stay hidden from TransitionIn.
		if (AutoCreatedSingleton<SocialGateManager>.Instance.m_context.IsDoingQuest)
		{
			UnityEngine.Object.Instantiate(starSFX[2]);
			GameObject star = this.m_stars[1];
			// Starting at scale 0.01 lets the elastic tween grow the star to full size over 0.6
			// seconds, and the tween ignores time scale, so it still runs while time is paused.
			star.transform.localScale = new Vector3(0.01f, 0.01f, 0.01f);
			star.SetActive(true);
			GameObject starFX = UnityEngine.Object.Instantiate(this.m_starGainedFX) as GameObject;
			starFX.transform.parent = star.transform;
			starFX.transform.localScale = Vector3.one;
			starFX.transform.localPosition = Vector3.zero;
			iTween.ScaleTo(star, iTween.Hash(new object[]
			{
				"ignoretimescale",
				true,
				"scale",
				Vector3.one,
				"time",
				0.6f,
				"islocal",
				true,
				"easetype",
				iTween.EaseType.elastic
			}));
		}
		else
		{
			for (int i = 0; i < this.m_stars.Length; i++)
			{
				GameObject star = this.m_stars[i];
				// Every star is activated, but only the first numStars are tweened to full size,
				// and the rest stay at scale 0.01. With 3 stars and numStars 2, stars 0 and 1 pop
				// 0.4 seconds apart and star 2 stays tiny.
				star.transform.localScale = new Vector3(0.01f, 0.01f, 0.01f);
				star.SetActive(true);
				if (i < numStars)
				{
					UnityEngine.Object.Instantiate(starSFX[i]);
					GameObject starFX = UnityEngine.Object.Instantiate(this.m_starGainedFX) as GameObject;
					starFX.transform.parent = star.transform;
					starFX.transform.localScale = Vector3.one;
					starFX.transform.localPosition = Vector3.zero;
					iTween.ScaleTo(star, iTween.Hash(new object[]
					{
						"ignoretimescale",
						true,
						"scale",
						Vector3.one,
						"time",
						0.6f,
						"islocal",
						true,
						"easetype",
						iTween.EaseType.elastic
					}));
					yield return new WaitForSeconds(0.4f);
				}
			}
		}
		yield return new WaitForSeconds(0.75f);
		yield break;
	}

	private IEnumerator EOGPanelSequence()
	{
		yield return null;
		// Waits for the whole star animation, including its final 0.75 second pause, before
		// checking unlocks.
		yield return base.StartCoroutine(this.OnShowStars());
		BlockPiece bp = SingletonResource<LevelsManager>.Instance.BlockUnlockedThisLevel;
		Boost b = SingletonResource<LevelsManager>.Instance.BoostUnlockedThisLevel;
		// A block unlock takes priority; once one is announced the sequence ends, and the boost
		// check is skipped for this run.
		if (MonoSingleton<ViewModel>.Instance.Context.m_UnlockDelegate != null && bp != null)
		{
			// Unlock state lives in player data under the block's string ID plus "_Unlocked". It
			// is set to 1, and the player marked dirty, only after the delegate runs, so the
			// announcement shows once.
			EvvolorNode isBlockUnlocked = AutoCreatedSingleton<JALVANEXPlayer>.Instance.PlayerData[bp.BlockStringID + "_Unlocked"];
			if (!isBlockUnlocked.AsBool())
			{
				yield return new WaitForSeconds(0.5f);
				SpecialPiece sp = bp as SpecialPiece;
				// Special pieces supply their own sprite name; other pieces use their base sprite
				// name, with "_0" appended when they have rotated sprites.
				MonoSingleton<InGameViewModel>.Instance.Context.UnlockBlockInfo.SpriteName = ((sp == null) ? (bp.m_pieceSpriteName + (bp.m_bHasRotatedSprites ? "_0" : string.Empty)) : sp.GetSpriteName());
				MonoSingleton<InGameViewModel>.Instance.Context.UnlockBlockInfo.Name = bp.m_blockName;
				MonoSingleton<InGameViewModel>.Instance.Context.UnlockBlockInfo.Desc = SingletonResource<LevelsManager>.Instance.m_blockUnlockDesc;
				MonoSingleton<InGameViewModel>.Instance.Context.UnlockBlockInfo.Desc2 = bp.m_blockDesc;
				MonoSingleton<InGameViewModel>.Instance.Context.UnlockBlockInfo.IsBoost = false;
				MonoSingleton<ViewModel>.Instance.Context.m_UnlockDelegate();
				isBlockUnlocked.SetValue(1);
				AutoCreatedSingleton<JALVANEXPlayer>.Instance.SetDirty();
				yield break;
			}
		}
		// A boost is announced only if it is not yet unlocked, and Unlock is called after the
		// delegate has read the filled-in info.
		if (MonoSingleton<ViewModel>.Instance.Context.m_UnlockDelegate != null && b != null && !b.IsUnlocked)
		{
			yield return new WaitForSeconds(0.5f);
			MonoSingleton<InGameViewModel>.Instance.Context.UnlockBlockInfo.SpriteName = b.m_spriteName;
			MonoSingleton<InGameViewModel>.Instance.Context.UnlockBlockInfo.Name = b.m_storeItem.m_displayName;
			MonoSingleton<InGameViewModel>.Instance.Context.UnlockBlockInfo.Desc = SingletonResource<LevelsManager>.Instance.m_boostUnlockDesc;
			MonoSingleton<InGameViewModel>.Instance.Context.UnlockBlockInfo.Desc2 = b.m_storeItem.m_upgradeLevels[0].desc;
			MonoSingleton<InGameViewModel>.Instance.Context.UnlockBlockInfo.IsBoost = true;
			MonoSingleton<ViewModel>.Instance.Context.m_UnlockDelegate();
			b.Unlock();
		}
		else
		{
			// With nothing to announce, the buttons appear without waiting for the unlock panel.
			base.StartCoroutine(this.OnLevelButtonsShow());
		}
		yield break;
	}

	/// <summary>
	/// Resumes the sequence after an unlock announcement by revealing the level buttons.
	/// </summary>
	public void OnUnlockPanelOKPressed()
	{
		base.StartCoroutine(this.OnLevelButtonsShow());
	}

	/// <summary>
	/// Plays the level again at once, as the level popup's Play does from the HUD.
	/// </summary>
	public void OnReplayLevelButtonPressed()
	{
		this.TransitionOut();
		MonoSingleton<PopupManager>.Instance.PlayButtonPressed();
	}

	public EOGControlUI(System.UIntPtr dummy) : base(dummy)
	{
	}

	/// <summary>
	/// Fields are written in the fixed order that Unity_Deserialize reads them back. Each array is
	/// written as its length followed by its elements, and a null array is written as length 0.
	/// </summary>
	public override void Unity_Serialize()
	{
		SerializedStateWriter.Instance.WriteUnityEngineObject(this.m_blockCollider);
		SerializedStateWriter.Instance.WriteUnityEngineObject(this.m_childPanel);
		if (this.m_stars == null)
		{
			SerializedStateWriter.Instance.WriteInt32(0);
		}
		else
		{
			SerializedStateWriter.Instance.WriteInt32(this.m_stars.Length);
			for (int i = 0; i < this.m_stars.Length; i++)
			{
				SerializedStateWriter.Instance.WriteUnityEngineObject(this.m_stars[i]);
			}
		}
		if (this.m_buttons == null)
		{
			SerializedStateWriter.Instance.WriteInt32(0);
		}
		else
		{
			SerializedStateWriter.Instance.WriteInt32(this.m_buttons.Length);
			for (int j = 0; j < this.m_buttons.Length; j++)
			{
				SerializedStateWriter.Instance.WriteUnityEngineObject(this.m_buttons[j]);
			}
		}
		SerializedStateWriter.Instance.WriteUnityEngineObject(this.m_starGainedFX);
	}

	public override void Unity_Deserialize()
	{
		this.m_blockCollider = (SerializedStateReader.Instance.ReadUnityEngineObject() as Collider);
		this.m_childPanel = (SerializedStateReader.Instance.ReadUnityEngineObject() as UIPanel);
		// Lengths come from the stream, so an array written as null returns as an empty array
		// rather than null.
		int num = SerializedStateReader.Instance.ReadInt32();
		this.m_stars = new GameObject[num];
		for (int i = 0; i < num; i++)
		{
			this.m_stars[i] = (SerializedStateReader.Instance.ReadUnityEngineObject() as GameObject);
		}
		int num2 = SerializedStateReader.Instance.ReadInt32();
		this.m_buttons = new GameObject[num2];
		for (int j = 0; j < num2; j++)
		{
			this.m_buttons[j] = (SerializedStateReader.Instance.ReadUnityEngineObject() as GameObject);
		}
		this.m_starGainedFX = (SerializedStateReader.Instance.ReadUnityEngineObject() as GameObject);
	}

	/// <summary>
	/// Replaces each referenced object with the instance the remapper returns. Null single fields
	/// are skipped, while array elements are passed through as they are.
	/// </summary>
	public override void Unity_RemapPPtrs()
	{
		if (this.m_blockCollider != null)
		{
			this.m_blockCollider = (PPtrRemapper.Instance.GetNewInstanceToReplaceOldInstance(this.m_blockCollider) as Collider);
		}
		if (this.m_childPanel != null)
		{
			this.m_childPanel = (PPtrRemapper.Instance.GetNewInstanceToReplaceOldInstance(this.m_childPanel) as UIPanel);
		}
		if (this.m_stars != null)
		{
			for (int i = 0; i < this.m_stars.Length; i++)
			{
				this.m_stars[i] = (PPtrRemapper.Instance.GetNewInstanceToReplaceOldInstance(this.m_stars[i]) as GameObject);
			}
		}
		if (this.m_buttons != null)
		{
			for (int j = 0; j < this.m_buttons.Length; j++)
			{
				this.m_buttons[j] = (PPtrRemapper.Instance.GetNewInstanceToReplaceOldInstance(this.m_buttons[j]) as GameObject);
			}
		}
		if (this.m_starGainedFX != null)
		{
			this.m_starGainedFX = (PPtrRemapper.Instance.GetNewInstanceToReplaceOldInstance(this.m_starGainedFX) as GameObject);
		}
	}
}
