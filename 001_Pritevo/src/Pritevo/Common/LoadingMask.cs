/*
 * Keeps a fade overlay alive across scene loads and plays its fade-in or fade-out tween on
 * request, optionally showing a tips window on fade-in. Each start call clears its completion flag
 * and rewinds its tween. The flag turns true only when the matching complete handler is called, so
 * callers poll isFadeInCompleted or isFadeOutCompleted. Starting a fade-out also flags the tips
 * window made by the last fade-in.
 */
using UnityEngine;

namespace Pritevo.Common {
	public class LoadingMask : MonoBehaviour {
        private const float SCALE_TIPS = 2.5f;
        [SerializeField]
        private UIPanel basePanel;
		[SerializeField]
        private TweenAlpha fadeIn;
        [SerializeField]
        private TweenAlpha fadeOut;
        [SerializeField]
        private GameObject tipsPrefab;
        private TipsWindow tips;

	    private bool _isFadeInCompleted;
	    public bool isFadeInCompleted { get { return _isFadeInCompleted; } }
        private bool _isFadeOutCompleted;
        public bool isFadeOutCompleted { get { return _isFadeOutCompleted; } }

        private void Awake() {
			DontDestroyOnLoad(gameObject);
		}

        private void Start() {
            basePanel.alpha = 0;
        }

        private void Update() {
        }

        public void setAlpha(float v) {
            basePanel.alpha = v;
        }


        public void startFadeIn(bool withTips=false) {
            _isFadeInCompleted = false;
            // Rewinding before enabling lets the same tween play again after an earlier fade has
            // already finished.
            fadeIn.ResetToBeginning();
            fadeIn.enabled = true;
            if (withTips) {
                DisplayTips();
            }
        }
            
        public void startFadeOut() {
            _isFadeOutCompleted = false;
            fadeOut.ResetToBeginning();
            fadeOut.enabled = true;
            DeleteTips();
        }

        public void fadeInCompleteHandler() {
            _isFadeInCompleted = true;
        }

        public void fadeOutCompleteHandler() {
            _isFadeOutCompleted = true;
        }

        private void DisplayTips() {
            tips = Instantiate(tipsPrefab).GetComponent<TipsWindow>();
            tips.transform.SetParent(transform);
            tips.transform.localPosition = Vector2.zero;
            tips.transform.localScale = new Vector3(SCALE_TIPS, SCALE_TIPS, 1);
        }

        private void DeleteTips() {
            if (tips != null) {
                // This only sets del_flag on the window; no object is destroyed here, and the
                // reference is kept.
                tips.del_flag = true;
            }
        }
    }
}
