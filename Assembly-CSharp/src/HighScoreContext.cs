/*
 * Holds one leaderboard or friend entry as EZData properties: the score, the rank, a name, whether
 * it is the local player, and a picture URL. Each value has a Property getter that bindings can
 * attach to. It also has a plain accessor that reads or writes that same Property, so setting
 * Score and binding to ScoreProperty reach one stored value.
 */
using EZData;

public class HighScoreContext : Context {
    private readonly Property<int> _privateScoreProperty = new Property<int>();
    private readonly Property<int> _privateRankProperty = new Property<int>();
    private readonly Property<string> _privateNameProperty = new Property<string>();
    private readonly Property<bool> _privateIsMeProperty = new Property<bool>();
    private readonly Property<string> _privateImageURLProperty = new Property<string>();
    public HighScoreContext() {
    }

    public Property<int> ScoreProperty {
        get { return _privateScoreProperty; }
    }

    public int Score {
        get { return ScoreProperty.GetValue(); }
        set { ScoreProperty.SetValue(value); }
    }

    public Property<int> RankProperty {
        get { return _privateRankProperty; }
    }

    /// <summary>
    /// Rank is 1-based when filled by ProcessNewHighScores, which sets it to the record's index
    /// plus one; friend entries built in ReceiveUCFriends leave it unset.
    /// </summary>
    public int Rank {
        get { return RankProperty.GetValue(); }
        set { RankProperty.SetValue(value); }
    }

    public Property<string> NameProperty {
        get { return _privateNameProperty; }
    }

    public string Name {
        get { return NameProperty.GetValue(); }
        set { NameProperty.SetValue(value); }
    }

    public Property<bool> IsMeProperty {
        get { return _privateIsMeProperty; }
    }

    public bool IsMe {
        get { return IsMeProperty.GetValue(); }
        set { IsMeProperty.SetValue(value); }
    }

    public Property<string> ImageURLProperty {
        get { return _privateImageURLProperty; }
    }

    public string ImageURL {
        get { return ImageURLProperty.GetValue(); }
        set { ImageURLProperty.SetValue(value); }
    }
}
