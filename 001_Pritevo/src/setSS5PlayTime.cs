/*
 * Waits frame by frame until a SpriteStudio parts root shows up among the children, then starts it
 * once with the configured label, play count and speed. It also registers an end-of-play callback
 * that destroys the GameObject it is given.
 */
using UnityEngine;

public class setSS5PlayTime : MonoBehaviour
{
  public int playTimes=1;

  public float animeSpeed=1.0f;

  public string animeLabel;

  private bool isDone=false;

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update ()
  {
    if(isDone==false)
    {
      Script_SpriteStudio_PartsRoot ssRoot = GetComponentInChildren<Script_SpriteStudio_PartsRoot>();
      if(ssRoot)
      {
        // Set before playing so later frames never start the animation again, whatever
        // AnimationPlay returns.
        isDone = true;

        int animeIndex=-1;
        // With a null animeLabel the index stays at -1 and is passed to AnimationPlay unchanged.
        if(animeLabel != null)
        {
          animeIndex = ssRoot.AnimationGetIndexNo(animeLabel);
        }
        bool anime_status = ssRoot.AnimationPlay(
                animeIndex,
                playTimes,
                -1,
                animeSpeed,
                Script_SpriteStudio_PartsRoot.PlayStyle.NO_CHANGE,
                string.Empty,
                int.MinValue,
                string.Empty,
                int.MaxValue
            );

        ssRoot.FunctionPlayEnd = callbackAnimeEnd;
      }
    }
	}

  bool callbackAnimeEnd(GameObject obj)
  {
    Destroy(obj);
    return true;
  }

}
