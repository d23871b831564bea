/*
 * Replaces the attached TweenAlpha curve. Over one tween cycle, alpha rises to full by 20 percent,
 * falls back to zero by 70 percent and stays hidden to the end.
 */
using UnityEngine;

public class LoveEffect : MonoBehaviour {

    private TweenAlpha tween_alpha;

    // Use this for initialization
	void Start () {

        tween_alpha = GetComponent<TweenAlpha>();
        Debug.LogWarning("TweenAlpha: " + tween_alpha);
        Keyframe start = new Keyframe(0f, 0f, 0f, 0f);
        Keyframe hyouzi = new Keyframe(0.2f, 1f, 0f, 0f);
        Keyframe syroaka = new Keyframe(0.7f, 0f, 0f, 0f);
        Keyframe end = new Keyframe(1f, 0f, 0f, 0f);
        tween_alpha.animationCurve = new AnimationCurve(start, hyouzi, syroaka, end);
    }
}
