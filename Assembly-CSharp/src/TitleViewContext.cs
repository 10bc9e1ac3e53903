/*
 * Exposes the title screen's social context through a bindable variable context that starts empty.
 */
using EZData;
using UnityEngine;

public class TitleViewContext : Context
{
	public readonly VariableContext<JALVANEX_SocialContext> SocialEzVariableContext =
		new VariableContext<JALVANEX_SocialContext>(null);
	public JALVANEX_SocialContext Social {
		get { return SocialEzVariableContext.Value; }
		set { SocialEzVariableContext.Value = value; }
	}
}
