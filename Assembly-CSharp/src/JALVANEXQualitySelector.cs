using UnityEngine;

/// <summary>
/// Samples real frame times after a warm-up and steps quality down until the average meets the
/// target or level 0 is reached; starts disabled.
/// </summary>
public class JALVANEXQualitySelector : AutoCreatedSingleton<JALVANEXQualitySelector>, IUnitySerializable
{
	/// <summary>
	/// Frames longer than 1/12 s, about 83 ms, count as hitches and are left out of the average.
	/// </summary>
	const float kThrowOutThreshold 			= (1.0f/12.0f);
	const float kBigDiffThreshold 			= 1.5f;
	const int	kMaxTossedFrames			= 10;
	
	int m_frameCount 		= 0;
	float m_totDT 			= 0.0f;
	int m_tossedFrames		= 0;
	
	
	float m_targetMaxDT;
	int m_targetFrameCount;
	
	protected override void Awake()
	{
		base.Awake();
		enabled = false;
	}
	
	public void StartManageQuality(int frameSkip, int howManyFrames, float targetDT)
	{
		// bail out if user has forced a quality level (but still instantiate for levelup on /pc)
		int userForced = PlayerPrefs.GetInt("CustomQual", 0);
		if(userForced == 1 || Application.isEditor)
			return;
		
		// A negative count marks warm-up frames to skip; e.g. frameSkip 3 ignores the first three
		// measured frames.
		m_frameCount 		= (-frameSkip);
		m_totDT 			= 0.0f;
		m_targetFrameCount 	= howManyFrames;
		m_tossedFrames		= 0;
		
		m_targetMaxDT 		= targetDT;
		
		lastRealTime = Time.realtimeSinceStartup;
		
		enabled = true;
	}
	
	float lastRealTime;
	void Update()
	{
		// Time is always sampled before the pause check, so a paused stretch does not show up as
		// one huge dt afterwards.
		float thisRealTime = Time.realtimeSinceStartup;
		float dt = thisRealTime-lastRealTime;
		lastRealTime = thisRealTime;

		if(Time.timeScale == 0 || JALVANEXMetroBridge.NeedsCursor)
		{
			return;
		}
		
		// skip 
		if(m_frameCount < 0)
		{
			m_frameCount ++;
			return;
		}		
		
		float avgDT = m_frameCount > 0 ? (m_totDT / m_frameCount) : dt;
		
		// big jump, or a freeze of more than 1/12 of a second
		if((dt > kThrowOutThreshold) || (dt > (avgDT * kBigDiffThreshold)))
		{
			++m_tossedFrames;
			// More than ten hitches in one run force a downgrade even if the average would pass.
			if(m_tossedFrames > kMaxTossedFrames)
			{
				Downgrade();
			}
			return;
		}

		m_totDT += dt;
		m_frameCount ++;
		
		if(m_frameCount >= m_targetFrameCount)
		{
			if((m_totDT / m_frameCount) > m_targetMaxDT)
			{
				Downgrade();
			}
			else
			{
				// something about setting the quality level triggers shader caching
				// pipeline to change again (shader quality is differnt on some platforms I guess...
				// so this will generate caching until scene changes...
				QualitySettings.SetQualityLevel(QualitySettings.GetQualityLevel(), false);
				enabled = false;
			}
		}
	}
	
	void Downgrade()
	{
		OnscreenLog.Log("QualitySelector: Downgrade " + QualitySettings.GetQualityLevel());
		
		// stop downgrading if it's at the hardware default 
		if(QualitySettings.GetQualityLevel() == 0)
		{
			
			// something about setting the quality level triggers shader caching
			// pipeline to change again (shader quality is differnt on some platforms I guess...
			// so this will generate caching until scene changes...
			QualitySettings.SetQualityLevel(QualitySettings.GetQualityLevel(), false);
			
			// don't need the cursor anymore if we're on something that /qualitylevel is being done on
			JALVANEXMetroBridge._bMetroNeedsCursor++;
			
			return;
		}
		
		// Drops one level and restarts measurement with a 3-frame warm-up and the same targets.
		QualitySettings.DecreaseLevel(true);

		// recpose
		StartManageQuality( 3, m_targetFrameCount, m_targetMaxDT);
	}	
}
