/*
 * Checks that a LocalizedString resolves its key against the language files under the current UI
 * culture, and that string overrides apply to keys with no translation. Each test gets a fresh
 * temporary resources folder holding an English and a German file, and the engine's resources are
 * pointed at it through an environment variable. Dispose undoes all of this. Shown sets the
 * culture around the string conversion and puts it back afterwards.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using UnityEngine;
using Xunit;

public class LocalizedStringTests : EngineTest
{
    /// <summary>
    /// A new folder name per test instance, so each instance writes its language files into a
    /// folder of its own.
    /// </summary>
    private readonly string m_resources = Path.Combine(Path.GetTempPath(), "uglycastle-tests", Guid.NewGuid().ToString("N"));

    public LocalizedStringTests()
    {
        // Forget the strings the game ships, which another test may have loaded already.
        Resources.UnloadAsset(Resources.Load("Languages/EN"));
        Directory.CreateDirectory(Path.Combine(m_resources, "Languages"));
        File.WriteAllText(Path.Combine(m_resources, "Languages", "EN.txt"), "castle.title=Ugly Castle\n");
        File.WriteAllText(Path.Combine(m_resources, "Languages", "DE.txt"), "castle.title=Hässliche Burg\n");
        Environment.SetEnvironmentVariable("UNITY_RESOURCES_PATH", m_resources);
    }

    public override void Dispose()
    {
        // Both languages are unloaded so the temporary strings are not kept in the cache for
        // whatever loads them next.
        Resources.UnloadAsset(Resources.Load("Languages/EN"));
        Resources.UnloadAsset(Resources.Load("Languages/DE"));
        Environment.SetEnvironmentVariable("UNITY_RESOURCES_PATH", null);
        Directory.Delete(m_resources, true);
        base.Dispose();
    }

    /// <summary>The text as shown under the given UI culture, after applying any string overrides.</summary>
    private static string Shown(LocalizedString text, string culture, Dictionary<string, string> overrides = null)
    {
        CultureInfo before = CultureInfo.CurrentUICulture;
        CultureInfo.CurrentUICulture = new CultureInfo(culture);
        try
        {
            if (overrides != null)
            {
                Language.OverrideStrings("default", overrides);
            }
            // The conversion to string happens here, inside the try, so it runs under the culture
            // just set and after any overrides.
            return text;
        }
        finally
        {
            CultureInfo.CurrentUICulture = before;
        }
    }

    [Fact]
    public void TextFollowsTheLanguage()
    {
        LocalizedString title = new LocalizedString("castle.title");
        Assert.Equal("Hässliche Burg", Shown(title, "de-DE"));
        Assert.Equal("Ugly Castle", Shown(title, "en-US"));
    }

    [Fact]
    public void UntranslatedKeyShowsItselfUntilATranslationArrives()
    {
        LocalizedString banner = new LocalizedString("castle.banner");
        Assert.Equal("castle.banner", Shown(banner, "en-US"));
        // The same object shows the override, so the text is looked up at each conversion and not
        // fixed when the object is built.
        Assert.Equal("Siege!", Shown(banner, "en-US", new Dictionary<string, string> { { "castle.banner", "Siege!" } }));
    }
}
