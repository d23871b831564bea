/*
 * Holds a deck's general slots and keeps each general's butai_no and butai_slot strings in step
 * with its place in the deck. Decks built from an index, or reset by Clear, get MAX_GENERAL
 * placeholder generals made with (null, -1). SetGeneral and Clear each rewrite the one character
 * at position deckIndex in those strings: "0" when a general leaves, and for a new general "1" in
 * butai_no and its slot index in butai_slot. Slot 0 is read as the leader.
 */
using System.Collections.Generic;
using System.Linq;

public class Deck
{
    private const int MAX_GENERAL = 5;

    public Deck()
    {
    }

    /// <summary>
    /// The parameterless constructor sets nothing, so generals is still null here and gets filled
    /// with MAX_GENERAL placeholder generals.
    /// </summary>
    public Deck(int deckIndex) : this()
    {
        this.deckIndex = deckIndex;
        if (this.generals == null)
        {
            this.generals = new List<General>(MAX_GENERAL);
            for (int i = 0; i < MAX_GENERAL; i++)
            {
                General general = new General(null, -1);
                this.generals.Add(general);
            }
        }
    }

    /// <summary>
    /// Keeps the caller's list as given, with no padding to MAX_GENERAL, so slot indexes and
    /// hasLeader depend on its length.
    /// </summary>
    public Deck(List<General> generals, int deckIndex)
    {
        this.generals = generals;
        this.deckIndex = deckIndex;
    }

    public int deckIndex { get; set; }

    public List<General> generals { get; set; }

    public int generalCount
    {
        get
        {
            int num = 0;
            if (this.generals == null)
            {
                return num;
            }
            foreach (General current in this.generals)
            {
                if (!current.isEmpty)
                {
                    num++;
                }
            }
            return num;
        }
    }

    public bool hasLeader
    {
        // An empty list or an empty first slot gives false.
        get { return this.generals.Count > 0 && !this.generals[0].isEmpty; }
    }

    public bool Contains(General general)
    {
        // Matches on unit_data.id alone, and placeholder generals in the list are compared like
        // any other.
        int id = general.unit_data.id;

        foreach (var g in this.generals)
        {
            if (g.unit_data.id == id) return true;
        }
        return false;
    }

    /// <summary>
    /// Example with deckIndex 2 and index 3: the old occupant gets "0" at position 2 in both
    /// strings, and a new general with blank strings ends with butai_no "00100" and butai_slot
    /// "00300". A null newGeneral puts a placeholder in the slot, and that placeholder is marked
    /// the same way.
    /// </summary>
    public void SetGeneral(int index, General newGeneral = null)
    {
        string text = string.Empty;
        if (!this.generals[index].isEmpty)
        {
            General general = this.generals[index];
            text = general.unit_data.butai_no;
            if (text == null || text == string.Empty)
            {
                text = "00000";
            }
            // Remove then Insert swaps one character; a deckIndex at or past the string's length
            // throws ArgumentOutOfRangeException.
            text = text.Remove(this.deckIndex, 1);
            text = text.Insert(this.deckIndex, "0");
            general.unit_data.butai_no = text;
            text = general.unit_data.butai_slot;
            if (text == null || text == string.Empty)
            {
                text = "00000";
            }
            text = text.Remove(this.deckIndex, 1);
            text = text.Insert(this.deckIndex, "0");
            general.unit_data.butai_slot = text;
        }
        if (newGeneral == null)
        {
            newGeneral = new General(null, -1);
        }
        this.generals[index] = newGeneral;
        text = newGeneral.unit_data.butai_no;
        if (text == null || text == string.Empty)
        {
            text = "00000";
        }
        text = text.Remove(this.deckIndex, 1);
        text = text.Insert(this.deckIndex, "1");
        newGeneral.unit_data.butai_no = text;
        text = newGeneral.unit_data.butai_slot;
        if (text == null || text == string.Empty)
        {
            text = "00000";
        }
        text = text.Remove(this.deckIndex, 1);
        text = text.Insert(this.deckIndex, index.ToString());
        newGeneral.unit_data.butai_slot = text;
    }

    public General GetGeneral(int index)
    {
        return this.generals[index];
    }

    public bool isEmpty
    {
        get
        {
            for (int i = 0; i < this.generals.Count; i++)
            {
                if (!this.generals[i].isEmpty)
                {
                    return false;
                }
            }
            return true;
        }
    }

    public void Clear()
    {
        string empty = string.Empty;
        // Occupied generals in the list the loop started on are unmarked at deckIndex, and
        // generals is replaced with fresh placeholders inside the loop body; on an empty list
        // nothing runs and generals stays empty.
        foreach (var now in this.generals)
        {
            string text;
            if (!now.isEmpty)
            {
                text = now.unit_data.butai_no;
                if (text == null || text == string.Empty)
                {
                    text = "00000";
                }
                text = text.Remove(this.deckIndex, 1);
                text = text.Insert(this.deckIndex, "0");
                now.unit_data.butai_no = text;
                text = now.unit_data.butai_slot;
                if (text == null || text == string.Empty)
                {
                    text = "00000";
                }
                text = text.Remove(this.deckIndex, 1);
                text = text.Insert(this.deckIndex, "0");
                now.unit_data.butai_slot = text;
            }
            this.generals = null;
            this.generals = new List<General>(MAX_GENERAL);
            for (int i = 0; i < MAX_GENERAL; i++)
            {
                General item = new General(null, -1);
                this.generals.Add(item);
            }
        }
    }

    public override string ToString()
    {
        // Two generals with unit_id 7 and 9 give "Deck[2:7,9]".
        return string.Format("Deck[{0}:{1}]", this.generals.Count, (string.Join(",", this.generals.ConvertAll(new System.Converter<General, string>(g => g.unit_data.unit_id.ToString())).ToArray())));
    }
}
