/*
 * Holds the title, body label and sprite name of a tip as bindable string properties. Each value
 * lives in a Property<string> exposed for binding, and the plain accessor beside it reads and
 * writes through that property, so both routes see the same value.
 */
using EZData;
using UnityEngine;

class TipContext : Context
{   
    private Property<string> _privateTitleProperty = new Property<string>();
    public Property<string> TitleProperty
    {
        get {return _privateTitleProperty;}
    }
    public string Title {
        get { return TitleProperty.GetValue(); }
        set { TitleProperty.SetValue(value); } 
    }
    
    private Property<string> _privateLabelProperty = new Property<string>();
    public Property<string> LabelProperty
    {
        get {return _privateLabelProperty;}
    }
    public string Label {
        get { return LabelProperty.GetValue(); }
        set { LabelProperty.SetValue(value); } 
    }

	private Property<string> _privateSpriteNameProperty = new Property<string>();
	public Property<string> SpriteNameProperty
	{
		get { return _privateSpriteNameProperty; }
	}
	public string SpriteName {
		get { return SpriteNameProperty.GetValue(); }
		set { SpriteNameProperty.SetValue(value); } 
	}
}
