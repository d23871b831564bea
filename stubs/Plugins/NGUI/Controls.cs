// Stand-in for NGUI's controls (UIWidgetContainer, UIButtonColor, UIButton, UIProgressBar, UISlider, UIScrollBar, UIToggle, UIPopupList, UIInput) (headless): state plus the callbacks a click or a change runs.
using System.Collections.Generic;
using UnityEngine;

public abstract class UIWidgetContainer : MonoBehaviour { }

public class UIButtonColor : UIWidgetContainer
{
	public enum State { Normal, Hover, Pressed, Disabled }

	public GameObject tweenTarget;
	protected State mState = State.Normal;
	bool mInit;

	public State state
	{
		get { return mState; }
		set { SetState(value); }
	}

	protected virtual void Awake() { Init(); }

	// The state is shown on this object unless another target is given.
	protected void Init()
	{
		if (mInit) return;
		mInit = true;
		if (tweenTarget == null) tweenTarget = gameObject;
	}

	public virtual void SetState(State state) { mState = state; }
}

public class UIButton : UIButtonColor
{
	// The button whose onClick is running (null otherwise).
	public static UIButton current;

	public List<EventDelegate> onClick = new List<EventDelegate>();
	public string hoverSprite;
	public string pressedSprite;
	public string disabledSprite;
	[SerializeField] string mNormalSprite;
	bool mIsEnabled = true;

	// False ignores clicks and shows the disabled state.
	public bool isEnabled
	{
		get { return enabled && mIsEnabled; }
		set
		{
			mIsEnabled = value;
			SetState(value ? State.Normal : State.Disabled);
		}
	}

	// The sprite shown in the normal state (put on tweenTarget's sprite at once when the button is in that state).
	public string normalSprite
	{
		get { return mNormalSprite; }
		set
		{
			mNormalSprite = value;
			if (mState == State.Normal) ApplySprite(value);
		}
	}

	public override void SetState(State state)
	{
		base.SetState(state);
		string name = state == State.Hover ? hoverSprite : state == State.Pressed ? pressedSprite : state == State.Disabled ? disabledSprite : mNormalSprite;
		ApplySprite(string.IsNullOrEmpty(name) ? mNormalSprite : name);
	}

	void ApplySprite(string name)
	{
		Init();
		if (string.IsNullOrEmpty(name) || tweenTarget == null) return;
		UISprite sp = tweenTarget.GetComponent<UISprite>();
		if (sp != null) sp.spriteName = name;
	}

	// A click (the message the input system sends): runs onClick with current set, unless disabled or inside another click.
	public virtual void OnClick()
	{
		if (current == null && isEnabled)
		{
			current = this;
			try { EventDelegate.Execute(onClick); }
			finally { current = null; }
		}
	}
}

public class UIProgressBar : UIWidgetContainer
{
	// The bar whose onChange is running (null otherwise).
	public static UIProgressBar current;

	public List<EventDelegate> onChange = new List<EventDelegate>();
	[SerializeField] float mValue = 1f;
	float mAlpha = 1f;

	// 0..1; a change runs onChange with current set.
	public float value
	{
		get { return mValue; }
		set
		{
			float v = Mathf.Clamp01(value);
			if (v == mValue) return;
			mValue = v;
			if (current == null)
			{
				current = this;
				try { EventDelegate.Execute(onChange); }
				finally { current = null; }
			}
		}
	}

	// Visibility of the bar (the scroll view fades its bars through it).
	public float alpha
	{
		get { return mAlpha; }
		set { mAlpha = Mathf.Clamp01(value); }
	}
}

public class UISlider : UIProgressBar { }

public class UIScrollBar : UISlider { }

public class UIToggle : UIWidgetContainer
{
	// The toggle whose onChange is running (null otherwise).
	public static UIToggle current;

	public List<EventDelegate> onChange = new List<EventDelegate>();
	[SerializeField] bool mValue;

	public bool value
	{
		get { return mValue; }
		set { Set(value); }
	}

	// Sets the state; a change runs onChange with current set.
	public void Set(bool state)
	{
		if (state == mValue) return;
		mValue = state;
		UIToggle before = current;
		current = this;
		try { EventDelegate.Execute(onChange); }
		finally { current = before; }
	}
}

public class UIPopupList : UIWidgetContainer
{
	// The list whose onChange is running (null otherwise).
	public static UIPopupList current;

	public List<string> items = new List<string>();
	public List<EventDelegate> onChange = new List<EventDelegate>();
	[SerializeField] string mSelectedItem;

	// The selected item; a change runs onChange with current set.
	public string value
	{
		get { return mSelectedItem; }
		set
		{
			if (mSelectedItem == value) return;
			mSelectedItem = value;
			UIPopupList before = current;
			current = this;
			try { EventDelegate.Execute(onChange); }
			finally { current = before; }
		}
	}
}

public class UIInput : MonoBehaviour
{
	public enum Validation { None, Integer, Float, Alphanumeric, Username, Name, Filename }
	public enum KeyboardType { Default, ASCIICapable, NumbersAndPunctuation, URL, NumberPad, PhonePad, NamePhonePad, EmailAddress }
	public delegate char OnValidate(string text, int charIndex, char addedChar);

	public UILabel label;
	public Validation validation = Validation.None;
	public KeyboardType keyboardType = KeyboardType.Default;
	public int characterLimit = 0;
	public OnValidate onValidate;
	public List<EventDelegate> onSubmit = new List<EventDelegate>();
	[SerializeField] string mValue = "";
	bool mSelected;

	protected virtual void Awake()
	{
		if (label == null) label = GetComponentInChildren<UILabel>();
	}

	// The typed text (null reads back as ""); cut to characterLimit and shown on the label.
	public string value
	{
		get { return mValue; }
		set
		{
			string v = value ?? "";
			if (characterLimit > 0 && v.Length > characterLimit) v = v.Substring(0, characterLimit);
			mValue = v;
			if (label == null) label = GetComponentInChildren<UILabel>();
			if (label != null) label.text = v;
		}
	}

	// Has the keyboard focus (the host shows no keyboard).
	public bool isSelected
	{
		get { return mSelected; }
		set { mSelected = value; }
	}

	// The Return key: runs onSubmit.
	public void Submit()
	{
		EventDelegate.Execute(onSubmit);
	}
}
