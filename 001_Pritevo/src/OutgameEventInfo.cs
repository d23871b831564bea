/*
 * Event bonus badge of a country node: UpdateStatus shows one card per bonus (tokuten) item of
 * the country, in the order of its card children, hides the cards left over and hides itself
 * when there is no bonus.
 */
using System.Collections.Generic;
using UnityEngine;

public class OutgameEventInfo : MonoBehaviour
{
	private CardImage[] cards;

	void Awake()
	{
		cards = GetComponentsInChildren<CardImage>(true);
	}

	public void UpdateStatus(List<int> tokuten)
	{
		int count = tokuten != null ? tokuten.Count : 0;
		for (int i = 0; i < cards.Length; i++)
		{
			bool used = i < count;
			cards[i].gameObject.SetActive(used);
			if (used)
				cards[i].cardName = new Item(tokuten[i]).imageName;
		}
		gameObject.SetActive(count > 0);
	}
}
