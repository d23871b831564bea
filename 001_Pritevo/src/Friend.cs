/// <summary>
/// Describes a friend by id, name, level and box index, plus either Country and General objects or
/// their indices; each constructor fills one form and leaves the other null or -1.
/// </summary>
public class Friend
{
	public Friend(int id, string name, int lv, Country country, General general, int boxIndex)
	{
		this.id = id;
		this.name = name;
		this.level = lv;
		this.country = country;
		this.general = general;
		// -1 marks the indices as unset when the objects are supplied.
		this.countryIndex = -1;
		this.generalIndex = -1;
		this.boxIndex = boxIndex;
	}

	public Friend(int id, string name, int lv, int countryIdx, int generalIdx, int boxIndex)
	{
		this.id = id;
		this.name = name;
		this.level = lv;
		this.country = null;
		this.general = null;
		this.countryIndex = countryIdx;
		this.generalIndex = generalIdx;
		this.boxIndex = boxIndex;
	}

	public int id { get; set; }
	public string name { get; set; }
	public int level { get; set; }
	public Country country { get; set; }
	public int countryIndex { get; set; }
	public General general { get; set; }
	public int generalIndex { get; set; }
	public int boxIndex { get; set; }
}
