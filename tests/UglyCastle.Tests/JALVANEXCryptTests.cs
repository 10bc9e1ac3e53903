/*
 * Checks JALVANEXCrypt's file hash tags. AddFileHash prefixes text with a tag computed using the
 * static application hash, and ValidateFileHash accepts that text and hands it back untagged
 * through its ref argument, in both sha and non-sha modes. It refuses edited text, untagged text,
 * and text tagged under another application hash.
 */
using Xunit;

public class JALVANEXCryptTests : EngineTest
{
    public JALVANEXCryptTests()
    {
        JALVANEXCrypt.ms_applicationHash = "app-secret";
    }

    public override void Dispose()
    {
        JALVANEXCrypt.ms_applicationHash = string.Empty;
        base.Dispose();
    }

    [Fact]
    public void TaggedTextValidatesAndComesBackUntagged()
    {
        const string save = "coins=5\nstars=3";
        foreach (bool sha in new[] { true, false })
        {
            string text = JALVANEXCrypt.AddFileHash(save, sha);
            // Every tagged text starts with the same prefix, whichever mode made it.
            Assert.StartsWith("rrghash_", text);
            Assert.True(JALVANEXCrypt.ValidateFileHash(ref text, sha));
            // After a successful check, the ref argument holds the original text without its tag.
            Assert.Equal(save, text);
        }
    }

    [Fact]
    public void TamperedUntaggedOrForeignTextIsRefused()
    {
        string tampered = JALVANEXCrypt.AddFileHash("coins=5", true).Replace("coins=5", "coins=9");
        Assert.False(JALVANEXCrypt.ValidateFileHash(ref tampered, true));

        string untagged = "coins=5";
        Assert.False(JALVANEXCrypt.ValidateFileHash(ref untagged, true));

        string foreign = JALVANEXCrypt.AddFileHash("coins=5", true);
        JALVANEXCrypt.ms_applicationHash = "other-app";
        // Changing the application hash makes a tag made earlier fail.
        Assert.False(JALVANEXCrypt.ValidateFileHash(ref foreign, true));
    }
}
