using System;

/// <summary>
/// The reinforce boost's HUD hook: s_onRecalcWeight is raised after every weight pass, so what the
/// HUD shows of the castle's load can follow it.
/// </summary>
public static class ReinforceBoostUI
{
	public static Action s_onRecalcWeight;
}
