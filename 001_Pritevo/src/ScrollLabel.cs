/*
 * Scrolls a label leftward through a panel when the text is wider than the view. After a 3-second
 * pause the label slides until it is fully out, then snaps back and waits again.
 */
using UnityEngine;

public class ScrollLabel : MonoBehaviour {
	private const float wait = 3f;

	UIScrollView scrollView;
	Vector2 scrollSize;

	UILabel infoLabel;
	Vector2 labelStartPosition;

	int textLength;
	bool isFit;

	float margin = 2f;
	float speed = 0.25f;

	float timer = wait;

	void Awake() {
		scrollView = GetComponent<UIScrollView> ();
		scrollSize = scrollView.GetComponent<UIPanel>().GetViewSize ();
		infoLabel = transform.GetChild (1).GetComponent<UILabel> ();
		labelStartPosition = infoLabel.transform.localPosition;
	}

	public string Text {
		set{
			infoLabel.text = value;
			textLength = infoLabel.width;
			infoLabel.transform.localPosition = labelStartPosition;
			timer = wait;
		}
	}

	void Update() {

		isFit = (textLength + margin) <= scrollSize.x;

		if (isFit) {
			return;
		}


		if (timer > 0) {
			timer -= Time.deltaTime;
			return;
		}

		infoLabel.transform.Translate (
			-speed * Time.deltaTime,
			0f,
			0f
		);

		// Reset example: a 300-wide label in a 200-wide view snaps back once its x drops below
		// -400.
		if (infoLabel.transform.localPosition.x < -(textLength + scrollSize.x / 2)) {
			infoLabel.transform.localPosition = labelStartPosition;
			timer = wait;
		}
	}
}
