/*
 * Each frame, shrinks the attached rect uniformly so its available height covers the needed
 * height.
 */
using UnityEngine;

namespace SuperBoplBattle
{
    // Put on a rect whose contents need a given height. If the rect is shorter than that
    // height it is shrunk to fit, so everything stays on one page with nothing cut off.
    // Driven from LateUpdate so it reads the layout AFTER every text has been set.
    public class PageFit : MonoBehaviour
    {
        public float needed;

        private void LateUpdate()
        {
            RectTransform rt = (RectTransform)transform;
            float h = rt.rect.height;
            if (h <= 0f) return;
            // Capped at 1 so it never enlarges; for example, a height of 300 against 400 needed
            // gives a scale of 0.75.
            float s = Mathf.Min(1f, h / needed);
            // Writes the scale only when it changes; z stays 1.
            if (rt.localScale.x != s) rt.localScale = new Vector3(s, s, 1f);
        }
    }
}
