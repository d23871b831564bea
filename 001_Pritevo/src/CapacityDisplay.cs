/*
 * Shows a count, usually as current / max, on its first child's label, choosing the figures each
 * frame from the current directory name.
 */
using UnityEngine;

public class CapacityDisplay : MonoBehaviour {
	UILabel label;
	int m_current = 0;
	int m_max = 0;

	void Awake () {
		label = transform.GetChild ( 0 ).GetComponent < UILabel > ( );
	}

	void Update () {
		int current = 0;
		int max = 0;

		switch ( GameManager.curDirectoryName.ToString ( ) ) {
		case "GeneralList":
		case "DeckHome":
		case "SelectGeneral":
			current = GameManager.m_player.general_box.Count;

			max = GameManager.m_player.data.unit_max;
			break;
		case "GeneralSelect":
			// Sums the cost of every general in the current deck: costs 3 and 5 give 8.
			Deck deck = GameManager.m_player.decks [ GameManager.m_player.curDeckIndex ];
			for ( int i = 0; i < deck.generals.Count; i++ ) {
				General cur = deck.generals [ i ];
				current += cur.cost;
			}

			max = GameManager.m_player.deckCost_max;
			break;
		case "ItemList":
			current = GameManager.m_player.item_box.Count;

			max = GameManager.m_player.data.item_max;
			break;
		case "RalmerexSelect":
			current = DeckMenu.tempRalmerexSet.Count;
			max = 30;
			break;
		case "UseItem":

		case "ChangeWeapon":
		case "ChangeArmor":
			// These screens show only the filtered item count and return before the comparison
			// below.
			label.text = TableView.filteredItemBox.Count.ToString();
			return;

		default:
			break;
		}

		// In the default case both values stay 0, so the label keeps its earlier text.
		if ( m_current != current || m_max != max ) {
			label.text = current + " / " + max;
		}
	}
}
