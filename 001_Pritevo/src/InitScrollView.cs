/*
 * Base of the home page lists that build nothing until they are told to (InfoView, PresentView).
 * Awake holds the base's Update back (m_awake true); Init lets it build the nodes on the next
 * frame, and a Reload rebuilds them only once Init has been called.
 */
public class InitScrollView : ScrollView
{
	private bool initialized;

	protected override void Awake()
	{
		base.Awake();
		m_awake = true;
	}

	public void Init()
	{
		initialized = true;
		m_awake = false;
	}

	protected override bool CheckDisplayFlag()
	{
		return initialized;
	}
}
