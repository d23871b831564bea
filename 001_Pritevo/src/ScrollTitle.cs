/*
 * Animates a title label whose printed width is 600 or more: it slides in from 500 to the right,
 * holds, then scrolls left by its printed width, and each OnFinish moves it to the next step.
 * Shorter text stays still at its original position, and any change to the text reruns the setup.
 */
using UnityEngine;

[RequireComponent(typeof(TweenPosition))]
public class ScrollTitle : MonoBehaviour
{
    int stage = 0;
    TweenPosition tween;
    Vector3 origin;
    UILabel label;
    string lastText;
    Vector2 printedSize;

    void OnEnable()
    {
        // The components and origin are cached only once, so later re-enables and text changes
        // reuse the first recorded position.
        if (tween == null) {
            tween = GetComponent<TweenPosition> ();
            origin = transform.localPosition;
            label = GetComponent<UILabel> ();
        }
        lastText = label.text;
        printedSize = label.printedSize;
        Debug.Log ("ScrollTitle: " + printedSize);
        if (printedSize.x < 600f) {
            tween.enabled = false;
            transform.localPosition = origin;
        } else {
            stage = 0;
            PlayTween ();
        }
    }

    void Update()
    {
        if (label.text != lastText) {
            OnEnable ();
        }
    }

    /// <summary>
    /// Each call advances one step: a 0.2-second slide-in, then a 1-second hold, then a 5-second
    /// scroll.
    /// </summary>
    public void OnFinish()
    {
        stage++;
        PlayTween();
    }

    void PlayTween()
    {
        switch (stage)
        {
            case 0:
                tween.ResetToBeginning();
                tween.from = origin + new Vector3(500, 0, 0);
                tween.to = origin;
                tween.duration = 0.2f;
                tween.enabled = true;
                transform.localPosition = tween.from; // 1stから999thになる瞬間にガクってなるのを防止
                break;
            case 1:
                tween.ResetToBeginning();
                tween.from = origin;
                tween.to = origin;
                tween.duration = 1.0f;
                tween.enabled = true;
                break;
            case 2:
                tween.ResetToBeginning();
                tween.from = origin;
                tween.to = origin + new Vector3(-printedSize.x, 0f, 0f);
                tween.duration = 5f;
                tween.enabled = true;
                break;
            // After the scroll-out step, the cycle restarts with the slide-in.
            default:
                stage = 0;
                PlayTween();
                break;
        }
    }
}
