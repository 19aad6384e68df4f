/*
 * Adds a "Beacon" button next to the add-server button on the start screen's server list and links
 * it into pad navigation. Tick recreates the button when the FejdStartup instance changes or the
 * button has been destroyed, and Place sizes and positions it. The add button's original
 * navigation is saved in previous; the new button is spliced in as its right neighbour, and the
 * new button's own right neighbour becomes the old one. Reset undoes the splice and destroys the
 * button.
 */
using System;
using ZalraRia.Cyribex.Crucible.UI;
using UnityEngine;
using UnityEngine.UI;

namespace ZalraRia.Beacon.Runtime;

internal static class BeaconPanelMenu
{
    private const float Gap = 8;
    private static Button? button;
    private static Button? template;
    private static FejdStartup? owner;
    /// <summary>
    /// Navigation of the add-server button before the splice; Reset restores its right neighbour
    /// from here.
    /// </summary>
    private static Navigation previous;

    public static void Tick()
    {
        FejdStartup? startup = FejdStartup.instance;
        if (startup == null || startup.m_serverListPanel == null) { Reset(); return; }
        // Rebuilds when a new start screen instance appears or the old button object is gone.
        if (!ReferenceEquals(owner, startup) || button == null)
        {
            Reset();
            ServerListGui? service = startup.m_serverListPanel.GetComponentInChildren<ServerListGui>(true);
            template = service?.m_addServerButton;
            if (service == null || template == null) return;
            RectTransform parent = (RectTransform)template.transform.parent;
            button = GameButtons.Make(template, parent, "Meadworks_Beacon", "Beacon", BeaconPanel.Open);
            if (button == null) return;
            BeaconPanel.Tip(button.gameObject, "servers");
            owner = startup;
            Place(parent, (RectTransform)button.transform, (RectTransform)template.transform, service.m_joinGameButton);
            previous = template.navigation;
            Navigation right = previous;
            right.mode = Navigation.Mode.Explicit;
            right.selectOnRight = button;
            template.navigation = right;
            // Left and up go back to the add button, and right continues to the add button's old
            // right neighbour, so the navigation chain stays unbroken.
            button.navigation = new Navigation { mode = Navigation.Mode.Explicit, selectOnLeft = template,
                selectOnUp = template, selectOnRight = previous.selectOnRight };
        }
    }

    /// <summary>
    /// Puts the button in the gap between the join button and the right-most active button to its
    /// left that overlaps it vertically. If that gap, less Gap on each side, is at least 60 wide,
    /// the button is centred there; with target xMax 100 and join xMin 300, width = 300-100-16 =
    /// 184 and the centre x is 200. Otherwise the button sits just above the add button, clamped to
    /// the parent's top.
    /// </summary>
    private static void Place(RectTransform parent, RectTransform rect, RectTransform add, Button? join)
    {
        rect.anchorMin = rect.anchorMax = rect.pivot = new(.5F, .5F);
        rect.localScale = Vector3.one;
        RectTransform? right = join != null ? (RectTransform)join.transform : null;
        Rect? target = null;
        if (right != null && right.parent == parent)
        {
            Rect joinBox = Box(parent, right);
            foreach (Transform sibling in parent)
            {
                if (sibling == rect || sibling == right || !sibling.gameObject.activeSelf ||
                    sibling.GetComponent<Button>() == null) continue;
                Rect box = Box(parent, (RectTransform)sibling);
                // Skips siblings that reach past the join button's left edge or share no vertical
                // range with it.
                if (box.xMax > joinBox.xMin || box.yMax < joinBox.yMin || box.yMin > joinBox.yMax) continue;
                if (!target.HasValue || box.xMax > target.Value.xMax) target = box;
            }
        }
        if (target.HasValue)
        {
            Rect joinBox = Box(parent, right!);
            float width = joinBox.xMin - target.Value.xMax - Gap * 2;
            float height = Mathf.Min(add.rect.height, target.Value.height);
            if (width >= 60)
            {
                rect.sizeDelta = new(Mathf.Min(add.rect.width, width), height);
                rect.anchoredPosition = new Vector2((target.Value.xMax + joinBox.xMin) * .5F, target.Value.center.y) - parent.rect.center;
                return;
            }
        }
        Rect origin = Box(parent, add);
        rect.sizeDelta = add.rect.size;
        rect.anchoredPosition = new Vector2(origin.center.x,
            Mathf.Min(origin.yMax + Gap + add.rect.height * .5F, parent.rect.yMax - add.rect.height * .5F)) - parent.rect.center;
    }

    /// <summary>
    /// Builds the child's box in the parent's local space from localPosition plus the rect minimum;
    /// scale and rotation are not applied.
    /// </summary>
    private static Rect Box(RectTransform parent, RectTransform child)
    {
        Rect rect = child.rect;
        return new(child.localPosition + (Vector3)rect.min, rect.size);
    }


    public static void Reset()
    {
        // The neighbour is restored only if the add button still points at this button.
        if (template != null && button != null && template.navigation.selectOnRight == button)
        {
            Navigation right = template.navigation;
            right.selectOnRight = previous.selectOnRight;
            template.navigation = right;
        }
        // Deactivating first hides the button at once, since Unity's Destroy takes effect at the
        // end of the frame.
        if (button != null) { button.gameObject.SetActive(false); UnityEngine.Object.Destroy(button.gameObject); }
        template = null; button = null; owner = null;
    }
}
