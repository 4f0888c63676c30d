/*
 * Builds a full-screen dimmed click-catcher and a bottom-anchored panel with a heading and one
 * browser-opening button per entry in links, and registers each button with the pad navigator.
 * Both start hidden. show turns them on and makes the panel the navigator's modal. close turns
 * them off, clears the modal, resets navigation and drops the UI selection.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using TMPro;

namespace SuperBoplBattle;

/// Contact popup with clickable links
public class ContactPopup
{
    const float width = 520f;
    const float height = 250f;
    const float side = 40f;
    const float rowHeight = 52f;
    static readonly string[] links = ["t.me/examplemaker", "maker-site.example"];

    readonly PadNav nav;
    readonly GameObject blocker;
    readonly RectTransform panel;

    public bool open => panel.gameObject.activeSelf;

    public ContactPopup(RectTransform parent, PadNav nav)
    {
        this.nav = nav;

        RectTransform scrim = UiKit.rect("Contact blocker", parent);
        UiKit.stretch(scrim, Vector2.zero, Vector2.one);
        scrim.gameObject.AddComponent<Image>().color = new Color(0f, 0f, 0f, 0.25f);
        // A click that lands on the scrim closes the popup.
        scrim.gameObject.AddComponent<Button>().onClick.AddListener(() => close());
        blocker = scrim.gameObject;

        panel = UiKit.frame(parent, "Contact popup", UiKit.cardFill, 6f, out Image panelImage);
        // With a bottom-centre anchor and pivot, the panel is horizontally centred and its bottom
        // edge sits 72 units above the parent's bottom.
        panel.anchorMin = panel.anchorMax = panel.pivot = new Vector2(0.5f, 0f);
        panel.anchoredPosition = new Vector2(0f, 72f);
        panel.sizeDelta = new Vector2(width, height);
        RectTransform area = panelImage.rectTransform;

        place(UiKit.label(area, "Contact me!", 32f, UiKit.yellow, TextAlignmentOptions.Center).rectTransform,
            0f, width, 12f, 44f);

        for (int i = 0; i < links.Length; i++)
        {
            // The per-iteration local gives each lambda its own address instead of the shared loop
            // index.
            string url = "https://" + links[i];
            RectTransform row = UiKit.button(area, links[i], links[i], 26f, () => Application.OpenURL(url));
            // Row tops fall at 72 and 138, so the second row ends at 190, inside the 250-high
            // panel.
            place(row, side, width - side * 2f, 72f + i * (rowHeight + 14f), rowHeight);
            UiKit.fit(row.GetComponentInChildren<TextMeshProUGUI>(), 12f, 26f);
            nav.addButton(row, () => Application.OpenURL(url), "Contact link", null, null);
        }

        blocker.SetActive(false);
        panel.gameObject.SetActive(false);
    }

    public void show()
    {
        blocker.SetActive(true);
        panel.gameObject.SetActive(true);
        nav.modal = panel;
        nav.reset();
    }

    public void close()
    {
        // Makes repeated close calls no-ops.
        if (!open)
        {
            return;
        }
        blocker.SetActive(false);
        panel.gameObject.SetActive(false);
        nav.modal = null;
        nav.reset();
        UiKit.deselect();
    }

    static void place(RectTransform item, float left, float size, float fromTop, float tall)
    {
        // The top-left anchor and pivot make left and fromTop offsets from the parent's top-left
        // corner, so y is negated.
        item.anchorMin = item.anchorMax = item.pivot = new Vector2(0f, 1f);
        item.anchoredPosition = new Vector2(left, -fromTop);
        item.sizeDelta = new Vector2(size, tall);
    }
}
