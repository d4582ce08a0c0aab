/*
 * Places a small credit label on the game's title menu, in a spot that does not cover existing UI.
 * MenuCredit polls twice a second. Each pass measures the on-screen rectangles of visible texts
 * and selectables on the menu's root canvas. It then asks CreditLayout.TryFind for the first free
 * slot among nine candidates and maps that slot back into canvas-local units for a lazily created
 * TextMeshPro label. The label is hidden whenever the title screen is not shown, an option turns
 * it off, or no slot fits. Any exception hides it and also disables the component.
 */
using System;
using System.Collections.Generic;
using RoR2.UI.MainMenu;
using UnityEngine;
using TMPro;

namespace BelbeNex.Traduction
{
    /// <summary>
    /// Rectangle in screen pixels as returned by WorldToScreenPoint: X and Y are the lower-left
    /// corner, with Y counted up from the bottom of the screen.
    /// </summary>
    public struct CreditRect
    {
        public float X, Y, W, H;
        public CreditRect(float x, float y, float w, float h) { X = x; Y = y; W = w; H = h; }

        /// <summary>
        /// Treats rectangles closer than gap on both axes as overlapping, so a positive gap also
        /// rejects touching edges. Example: A at X=0, W=10 and B at X=15 with gap 8 gives 0+10+8=18
        /// &gt; 15, so they collide horizontally.
        /// </summary>
        public bool Overlaps(CreditRect r, float gap)
        {
            return X < r.X + r.W + gap && X + W + gap > r.X && Y < r.Y + r.H + gap && Y + H + gap > r.Y;
        }
    }

    public static class CreditLayout
    {
        /// <summary>
        /// Picks a slot near the bottom of the screen. At 1920x1080 the scale is 1, so the slot is
        /// 460x26 with a margin of 20. The rows sit at y=20, 56 and 92, and each row tries x=730,
        /// 1440 and 20 in that order.
        /// </summary>
        public static bool TryFind(float width, float height, IList<CreditRect> occupied, out CreditRect result)
        {
            result = default(CreditRect);
            // Screens smaller than 640x360 never get a slot, so the caller hides the label.
            if (width < 640f || height < 360f) return false;
            float scale = Math.Min(width / 1920f, height / 1080f);
            // Scale never drops below 0.7. At 1280x720 the raw value is 0.667, which is raised to
            // 0.7, giving a 322-pixel-wide slot.
            scale = Math.Max(0.7f, scale);
            float w = Math.Min(460f * scale, width - 48f), h = 26f * scale, m = 20f*scale;
            // Rows go upward from the bottom margin, each one slot height plus 10 scaled pixels
            // above the previous.
            float[] rows = { m, m + h + 10f * scale, m + 2f * (h + 10f * scale) };
            foreach (float y in rows)
            {
                // Within a row the order is centred, then right edge, then left edge; the first
                // row is searched fully before moving up.
                float[] xs = { (width-w)/2f, width-m-w, m };
                foreach (float x in xs)
                {
                    var candidate = new CreditRect(x, y, w, h);
                    // Only the top edge is checked because every row starts at least one margin
                    // above the bottom.
                    bool safe = candidate.Y + candidate.H < height;
                    foreach (var existing in occupied)
                        if (candidate.Overlaps(existing, 8f * scale)) { safe = false; break; }
                    // The first candidate that clears every occupied rectangle wins, so the loop
                    // order sets placement priority.
                    if (safe) { result = candidate; return true; }
                }
            }
            return false;
        }
    }

    public sealed class MenuCredit : MonoBehaviour
    {
        /// <summary>
        /// label is the created credit; owner is the menu controller it was built for, and a change
        /// of controller causes a rebuild.
        /// </summary>
        TextMeshProUGUI label; MainMenuController owner;
        float nextCheck;
        void Update()
        {
            // Unscaled time keeps polling running even when the game's time scale is zero.
            if (Time.unscaledTime < nextCheck)
                return;
            nextCheck = Time.unscaledTime + 0.5f;
            try { RefreshCredit(); }
            catch (Exception error)
            {
                if (label != null) label.gameObject.SetActive(false);
                // Disabling the component stops Unity from calling Update, so no further refresh
                // is attempted after an error.
                enabled = false;
                UnityEngine.Debug.LogWarning("BelbeNex : crédit masqué, accueil non reconnu : " + error.Message);
            }
        }

        void RefreshCredit()
        {
            var controller = MainMenuController.instance;
            bool show = controller != null && controller.isActiveAndEnabled
                && controller.currentMenuScreen == controller.titleMenuScreen
                && Plugin.ShowCredit.Value
                && !Plugin.DisableTranslation.Value;
            if (!show)
            {
                if (label != null) label.gameObject.SetActive(false);
                return;
            }
            // The old label belongs to the previous controller's canvas, so it is destroyed rather
            // than reused.
            if (owner != controller)
            {
                if (label != null) UnityEngine.Object.Destroy(label.gameObject);
                label = null;
                owner = controller;
            }

            TMP_Text anchorText = null;
            Canvas rootCanvas = null;
            // Inactive children are enumerated but skipped. The first active text that sits under
            // a Canvas supplies both the font and the canvas.
            foreach (var text in controller.GetComponentsInChildren<TMP_Text>(true))
            {
                if (text == label || !text.gameObject.activeInHierarchy) continue;
                rootCanvas = text.GetComponentInParent<Canvas>();
                if (rootCanvas != null) { anchorText = text; break; }
            }
            if (anchorText == null)
            {
                if (label != null) label.gameObject.SetActive(false);
                return;
            }
            // Working from the root canvas keeps the label at top level and makes the screen/local
            // conversions cover the whole canvas.
            rootCanvas = rootCanvas.rootCanvas;
            var parent = rootCanvas.transform as RectTransform;
            if (parent == null) return;
            // RectTransformUtility expects a null camera for overlay canvases and the canvas
            // camera otherwise.
            var camera = rootCanvas.renderMode == RenderMode.ScreenSpaceOverlay
                ? null : rootCanvas.worldCamera;
            var occupied = new List<CreditRect>();
            // Both active texts and interactive selectables count as occupied space; the credit
            // itself is excluded so it never blocks its own slot.
            foreach (var text in rootCanvas.GetComponentsInChildren<TMP_Text>(false))
                if (text != label && text.isActiveAndEnabled)
                    Add(occupied, text.rectTransform, camera);
            foreach (var selectable in rootCanvas.GetComponentsInChildren<UnityEngine.UI.Selectable>(false))
                if (selectable.isActiveAndEnabled)
                    Add(occupied, selectable.transform as RectTransform, camera);
            // Screen pixel dimensions match the pixel rectangles gathered by Add.
            if (!CreditLayout.TryFind(Screen.width, Screen.height, occupied, out var safe))
            {
                if (label != null) label.gameObject.SetActive(false);
                return;
            }
            if (label == null)
            {
                // Created once per owner and then only repositioned on later passes.
                var gameObject = new GameObject("BelbeNexTranslationCredit", typeof(RectTransform), typeof(CanvasRenderer), typeof(TextMeshProUGUI));
                gameObject.transform.SetParent(parent, false);
                label = gameObject.GetComponent<TextMeshProUGUI>();
                label.font = anchorText.font;
                label.text = "Trad' by Camille and GreenTide";
                label.color = new Color(0.76f, 0.57f, 1f, 1f);
                // Not a raycast target, so clicks pass through to the menu underneath.
                label.raycastTarget = false;
                label.alignment = TextAlignmentOptions.Center;
                label.enableWordWrapping = false;
                label.overflowMode = TextOverflowModes.Ellipsis;
            }
            // The canvas scale factor converts pixels to canvas units; the 0.01 floor avoids a
            // division by zero.
            float scale = Math.Max(0.01f, rootCanvas.scaleFactor);
            var rect = label.rectTransform;
            var center = new Vector2(safe.X + safe.W / 2f, safe.Y + safe.H / 2f);
            RectTransformUtility.ScreenPointToLocalPointInRectangle(parent, center, camera, out var anchored);
            // Anchoring at the parent's pivot matches the origin of the local point from
            // ScreenPointToLocalPointInRectangle, so the anchored position lands on the slot
            // centre.
            rect.anchorMin = rect.anchorMax = parent.pivot;
            rect.pivot = new Vector2(0.5f, 0.5f);
            rect.anchoredPosition = anchored;
            // Pixel size divided by scale. With a scale factor of 1.5, a 460-pixel slot becomes
            // about 306.7 canvas units wide.
            rect.sizeDelta = new Vector2(safe.W / scale, safe.H / scale);
            // 18 pixels at 1080p, scaled and clamped like the slot, then converted to canvas
            // units. At 1920x1080 with a scale factor of 1 this gives 18.
            label.fontSize = 18f * Math.Max(0.7f, Math.Min(Screen.width / 1920f, Screen.height / 1080f)) / scale;
            label.gameObject.SetActive(true);
        }


        /// <summary>
        /// Projects the four world corners to screen space and stores their bounding box; a null
        /// rect or one with zero width or height adds nothing.
        /// </summary>
        static void Add(List<CreditRect> result, RectTransform rect, Camera camera)
        {
            if (rect == null) return;
            var corners = new Vector3[4];
            rect.GetWorldCorners(corners);
            float minX = float.MaxValue, minY = float.MaxValue, maxX = float.MinValue, maxY = float.MinValue;
            foreach (var corner in corners)
            {
                var p = RectTransformUtility.WorldToScreenPoint(camera, corner);
                minX = Math.Min(minX, p.x); minY = Math.Min(minY, p.y);
                maxX = Math.Max(maxX, p.x); maxY = Math.Max(maxY, p.y);
            }
            if (maxX - minX > 0f && maxY - minY > 0f)
                result.Add(new CreditRect(minX, minY, maxX - minX, maxY - minY));
        }

        void OnDestroy()
        {
            // The label lives under the menu canvas, not under this object, so it must be
            // destroyed explicitly.
            if (label != null) UnityEngine.Object.Destroy(label.gameObject);
        }
    }
}
