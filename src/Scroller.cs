/*
 * Pages the menu's table panels in its ScrollRect, one page per child of the content, page i at
 * horizontal position i/(pages-1). When not touched it eases to the page asked by scrollToPage or
 * else to the nearest one. The nearest page is at full scale (so its buttons show), the others
 * smaller. The page is kept across menu loads for resetToLastPos.
 */
using UnityEngine;
using UnityEngine.UI;

public class Scroller : MonoBehaviour {
    private static int lastPage;
    private int target = -1;

    void Update() {
        ScrollRect sr = GetComponent<ScrollRect>();
        int n = sr.content.childCount;
        if (n < 2) {
            return;
        }
        float pos = sr.horizontalNormalizedPosition;
        if (Input.GetMouseButton(0)) {
            target = -1;
        } else {
            if (target < 0) {
                target = Mathf.Clamp(Mathf.RoundToInt(pos * (n - 1)), 0, n - 1);
            }
            float t = target / (float)(n - 1);
            float p = Mathf.MoveTowards(pos, t, Time.deltaTime * 2f);
            if (Mathf.Abs(p - pos) > 0.0001f) {
                sr.horizontalNormalizedPosition = p;
                pos = p;
            }
            if (Mathf.Abs(p - t) < 0.0001f) {
                target = -1;
            }
        }
        int page = Mathf.Clamp(Mathf.RoundToInt(pos * (n - 1)), 0, n - 1);
        lastPage = page;
        for (int i = 0; i < n; i++) {
            float s = i == page ? 1f : 0.9f;
            sr.content.GetChild(i).localScale = new Vector3(s, s, 1f);
        }
    }

    public void scrollToPage(int page) {
        target = page;
        lastPage = page;
    }

    public void resetToLastPos() {
        ScrollRect sr = GetComponent<ScrollRect>();
        int n = sr.content.childCount;
        if (n > 1) {
            sr.horizontalNormalizedPosition = lastPage / (float)(n - 1);
        }
        target = lastPage;
    }
}
