/*
 * Animates a single modal popup. On Start it closes any other open popup, registers itself in the
 * static popup field, shrinks to near-zero scale and adds a shadow panel from the shadow prefab.
 * Update runs a ttime-second tween that grows the popup and fades the shadow in; after closePopup,
 * it runs the tween backward and then calls closed. closed clears the static field, calls the
 * onClose hook for subclasses and destroys both objects.
 */
using TELTATRA;
using System;
using UnityEngine;
using UnityEngine.UI;

public class Popup : MonoBehaviour {

    public UnityEngine.Object shadow;

    /// <summary>
    /// time counts down from ttime during each tween; 0 means idle.
    /// </summary>
    private float time, ttime = 0.3f;
    private bool isClose;
    private Transform shadowPanel;
    private Image shadowImage;
    private float fullAlpha = 1f;
    private RectTransform rt;

    public static Popup popup;

    protected bool closeOnClickAway = true;
    
    public static bool hasPopupOpen()
    {
        return popup != null;
    }
    protected void Start() {
        if (popup != this)
        {
            if (popup != null)
            {
                popup.closePopup();
            }
            popup = this;
        }
        time = ttime;
        isClose = false;
        rt = GetComponent<RectTransform>();
        rt.localScale = new Vector3(0.01f, 0.01f, 1f);

        // add shadow panel
        GameObject shadowGO = (GameObject) Instantiate(shadow, this.transform.parent);
        shadowPanel = shadowGO.transform;
        shadowPanel.SetSiblingIndex(shadowPanel.GetSiblingIndex() - 1);
        // Subclasses can set this to false so that clicking the shadow does not close the popup.
        if (closeOnClickAway)
        {
            shadowPanel.GetComponent<Button>().onClick.AddListener(delegate { closePopup(); });
        }

        shadowImage = shadowPanel.GetComponent<Image>();
        Color c = shadowImage.color;
        // The prefab's alpha is kept as the fade target, and the shadow starts fully transparent.
        fullAlpha = c.a;
        c.a = 0;
        shadowImage.color = c;
    }

    // Update is called once per frame
    protected void Update() {
        if (time > 0)
        {
            time = Mathf.Max(0, time - Time.deltaTime);

            float start = 0f;
            float end = 1f;

            if (isClose) {
                start = end;
                end = 0f;
            }
            // Progress runs from 0 to 1. With ttime 0.3 and 0.15 s left, xx is 0.5, which gives
            // scale 0.5 and half the shadow alpha whether opening or closing.
            float xx = 1f - (time / ttime);

            Color c = shadowImage.color;
            c.a = xx * fullAlpha;
            if (isClose)
            {
                c.a = (1f - xx) * fullAlpha;
            }
            shadowImage.color = c;

            xx = start + ((end - start) * xx);
            rt.localScale = new Vector3(xx, xx, 1f);
            if (time <= 0 && isClose) {
                closed();
            }
        }
	}

    public void closePopup () {
        // Once closing, repeat calls return early so the tween is not restarted.
        if (isClose) return;

        isClose = true;
        time = ttime;
    }

    public void closed()
    {
        if (Popup.popup == this)
        {
            popup = null;
        }
        onClose();

        Destroy(shadowPanel.gameObject);
        Destroy(this.gameObject);
    }

    protected virtual void onClose()
    {

    }
}
