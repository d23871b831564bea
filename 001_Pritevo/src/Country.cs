/*
 * Holds one country's ranking row: a one-based id stored as a zero-based index, crop ranking and
 * points, player count, and a list of positive tokuten ids. A row can be built from explicit
 * values or from a CorrespondenceManager.StRank record. The one-based id is what gets compared
 * against the master kuni table and against the current player's shozoku_koku.
 */
using System.Collections.Generic;
using Pritevo.MasterDataManager;
using Pritevo.Utility;

public class Country
{
    private string[] countryNames = new[]
    {
        "Undefined",        // 0
        "近江",              // 1
        "甲斐",              // 2
        "越後",              // 3
        "三河",              // 4
        "駿河",              // 5
        "尾張",              // 6
        "陸前"               // 7
    };

    /// <summary>
    /// A null tokuten gets a fresh empty list, so AddItem and readers do not meet null. A list
    /// passed in is stored by reference, so later AddItem calls add to the caller's list.
    /// </summary>
    public Country(int countryId, int cropRanking = 0, int cropPoint = 0, int population = 0,
        List<int> tokuten = null)
    {
        id = countryId;
        this.cropRanking = cropRanking;
        this.cropPoint = cropPoint;
        this.population = population;
        if (tokuten == null)
        {
            this.tokuten = new List<int>();
        }
        else
        {
            this.tokuten = tokuten;
        }
    }

    /// <summary>
    /// The three tokuten slots go through AddItem, which drops zero or negative ids; for example,
    /// slots 5, 0, 12 give the list [5, 12].
    /// </summary>
    public Country(CorrespondenceManager.StRank ranking)
    {
        id = ranking.id;
        cropRanking = ranking.rank;
        cropPoint = ranking.point;
        tokuten = new List<int>();
        AddItem(ranking.tokuten1);
        AddItem(ranking.tokuten2);
        AddItem(ranking.tokuten3);
        population = ranking.player_num;
    }

    public List<int> tokuten { get; set; }

    public void AddItem(int item_id)
    {
        if (item_id > 0)
        {
            tokuten.Add(item_id);
        }
    }

    public bool belonging
    {
        get
        {
            // A shozoku_koku below 1 is treated as 1, so in that case the row with id 1 reports
            // true.
            var shozoku_koku = GameManager.m_player.data.shozoku_koku;
            if (shozoku_koku < 1)
            {
                shozoku_koku = 1;
            }
            return shozoku_koku == id;
        }
    }

    public int index { get; set; }

    public int id
    {
        get { return index + 1; }
        set
        {
            // Values below 1 only log a warning and are still stored; for example, id 0 sets index
            // to -1, and the getter then returns 0.
            if (value < 1)
            {
                Pritevo.Utility.NotEditor.Debug.LogWarning("Country ID should be more than 1");
            }
            index = value - 1;
        }
    }

    public string countryName
    {
        get { return mdKuni.name; }
    }

    public MdKuni mdKuni
    {
        get
        {
            // Linear scan by one-based id. When nothing matches, the first table entry is returned
            // instead of null, so countryName and the icon fall back to that entry.
            for (int i = 0; i < MasterData.kuni.count; ++i)
            {
                var kuni = MasterData.kuni[i];
                if (kuni.id == id)
                {
                    return kuni;
                }
            }
            return MasterData.kuni[0];
        }
    }

    public void SetCropRanking(int cropRanking)
    {
    }

    public int cropRanking { get; set; }

    public int cropPoint { get; set; }

    public int population { get; set; }
}
