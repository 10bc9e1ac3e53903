using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;

namespace UglyCastle.Scenes
{
    /// <summary>
    /// What the `screen` command prints of the game beside the list of active objects: what a
    /// player would read on each object (a label's text, a sprite's name, a checkbox's state), and
    /// sections that the scenes add (the board of a level, the bound contexts' values).
    /// </summary>
    public static class ScreenText
    {
        /// <summary>Sections printed after the objects, in order; each prints nothing when it has nothing to show.</summary>
        public static readonly List<Action> Sections = new List<Action>();

        /// <summary>What the player sees of an object, or an empty string.</summary>
        public static string Describe(GameObject go)
        {
            List<string> parts = new List<string>();
            UILabel label = go.GetComponent<UILabel>();
            if (label != null && label.enabled)
            {
                parts.Add("\"" + label.text + "\"");
            }
            UISprite sprite = go.GetComponent<UISprite>();
            if (sprite != null && sprite.enabled && !string.IsNullOrEmpty(sprite.spriteName))
            {
                parts.Add("sprite " + sprite.spriteName);
            }
            UITexture picture = go.GetComponent<UITexture>();
            if (picture != null && picture.enabled && picture.mainTexture != null)
            {
                parts.Add("picture " + picture.mainTexture.width + "x" + picture.mainTexture.height);
            }
            UICheckbox checkbox = go.GetComponent<UICheckbox>();
            if (checkbox != null)
            {
                parts.Add(checkbox.isChecked ? "checked" : "unchecked");
            }
            NguiCommandBinding command = go.GetComponent<NguiCommandBinding>();
            if (command != null)
            {
                parts.Add("calls " + command.Path);
            }
            UIButtonMessage button = go.GetComponent<UIButtonMessage>();
            if (button != null)
            {
                parts.Add("calls " + button.functionName);
            }
            return parts.Count == 0 ? string.Empty : " " + string.Join(", ", parts);
        }

        public static void PrintSections()
        {
            foreach (Action section in Sections)
            {
                section();
            }
        }

        public static string Format(object value)
        {
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }
    }
}
