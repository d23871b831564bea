/*
 * Scrolls its own UIScrollView by whole grid rows, springing to the target height. One step is the
 * UIGrid's cell height, read in Start. SetClamp must be called first, because both limits default
 * to zero and every scroll would otherwise land at 0.
 */
using UnityEngine;

public class SpringScroll : MonoBehaviour {
    private float m_min, m_max;
    private UIScrollView m_scrollView;
    private UIGrid m_grid;
    private float m_blockSize;

	// Use this for initialization
	void Start () {
        m_scrollView = GetComponent<UIScrollView>();
        if (m_scrollView == null)
        {
            Debug.LogError("UIScrollView が見つかりません。");
        }
        m_grid = GetComponent<UIGrid>();
        if (m_grid != null)
        {
            m_blockSize = m_grid.cellHeight;
        }
        else
        {
            Debug.LogError("UIGrid が見つかりません。");
        }
	}

    public void SetClamp(float min, float max)
    {
        m_min = min;
        m_max = max;
    }

    public void ScrollBlock(int blockCount)
    {
        float diff = m_blockSize * blockCount;
        float orig = this.transform.localPosition.y;
        // Example: cell height 100, two blocks from y 50 with limits 0 and 300 gives 250. x always
        // springs to 0.
        float clamped = Mathf.Clamp(orig + diff, m_min, m_max);
        Debug.LogFormat("ScrollBlock: {0}, {1}, {2}, {3}, ({4}, {5})", blockCount, diff, orig, clamped, m_min, m_max);
        SpringPanel.Begin(m_scrollView.gameObject, new Vector3(0, clamped), 8f);
   }
}
