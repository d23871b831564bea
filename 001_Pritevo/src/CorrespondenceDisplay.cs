/*
 * Shows a spinning busy indicator while the game is communicating, master data is incomplete, or
 * the static flag forces it. Update hides the background and image at once when none of these
 * holds, shows them only after the condition has lasted visibleWait seconds, then advances the
 * rotation every changeInerval seconds.
 */
using UnityEngine;
using System.Collections.Generic;
using Pritevo;

public class CorrespondenceDisplay : MonoBehaviour
{
    private List<GameObject> objects = new List<GameObject>();

    private float changeInerval = 0.1f;
    private int imgIdxMax = 11;
    private float rotInterval = 30.0f;
    /// <summary>
    /// Static, so setting it forces the indicator on for every instance.
    /// </summary>
    public static bool isForceDispSpin = false;

    float timer = 0.0f;

    float visibleWait = 0.5f;

    int curImgIdx = 0;

    #region SerializeField
    [SerializeField]
    UITexture bg = null;
    [SerializeField]
    UISprite img = null;
    #endregion

    float visibleTimer;

    void Awake()
    {
        this.objects.Add(this.bg.gameObject);
        this.objects.Add(this.img.gameObject);
    }

    void Update()
    {
        bool isVisible = (GameManager.corresponding || (!MasterDataManager.MasterData.isComplete) || CorrespondenceDisplay.isForceDispSpin);
        if(!isVisible)
        {
            this.visibleTimer = 0f;
            foreach(var obj in this.objects)
            {
                obj.SetActive(isVisible);
            }
            return;
        }
        this.visibleTimer += Time.deltaTime;
        // Brief conditions under half a second never flash the indicator, because visibleTimer
        // restarts from zero whenever hidden.
        if(this.visibleTimer < this.visibleWait)
        {
            return;
        }
        foreach (var obj in this.objects)
        {
            obj.SetActive(isVisible);
        }
        timer += Time.deltaTime;
        if(timer > changeInerval)
        {
            timer = 0.0f;
            this.RotateImage();
        }
    }

    void RotateImage()
    {
        this.curImgIdx = (this.curImgIdx >= this.imgIdxMax) ? 0 : this.curImgIdx + 1;
        // Index 0 gives 30*11=330 degrees and index 11 gives 0; wrapping back to 330 keeps each
        // step a 30-degree decrease.
        float relative = rotInterval * (this.imgIdxMax - this.curImgIdx);
        this.img.transform.localRotation = Quaternion.Euler(0.0f, 0.0f, relative);
    }
}
