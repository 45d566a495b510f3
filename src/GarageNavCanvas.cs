/*
 * Builds the garage's previous, GO and next buttons in code from Awake, in edit mode as well as
 * play mode, and deletes any earlier "Btn" children first. The current choice and its lock flag
 * live in the static btn_garage_Arrow2. This component only forwards arrow presses there and, in
 * play mode, polls the lock every frame to change the GO glyph. Pressing GO on an unlocked choice
 * shows GarageUI's loading overlay, hides the row and calls MainMenu.s.loadChosenMap after
 * goLoadDelay seconds. BuildUi must run before RefreshGoState, because it creates the glyph image
 * that RefreshGoState changes.
 */
namespace Martian {
    using UnityEngine;
    using UnityEngine.UI;
    using UnityEngine.Events;

    /// <summary>
    /// Screen-space UI garage navigation row: [◀] [GO] [▶] pinned to the bottom of the Canvas this
    /// script lives on. Built with Canvas Image / Button so it renders in the overlay.
    /// Arrows cycle the selection; GO starts the map (only when unlocked) through
    /// MainMenu.s.loadChosenMap().
    /// </summary>
    [ExecuteAlways]
    [RequireComponent(typeof(RectTransform))]
    public class GarageNavCanvas : MonoBehaviour
    {
        /// <summary>
        /// These layout values are read only by BuildUi in Awake, so edits take effect the next
        /// time the component wakes.
        /// </summary>
        [Header("Layout")]
        [Tooltip("Diameter (px) of the side arrow buttons.")]
        [SerializeField] private float   arrowSize   = 96f;
        [Tooltip("Diameter (px) of the centre GO button.")]
        [SerializeField] private float   goSize      = 132f;
        [Tooltip("Horizontal gap (px) between the GO button and each arrow.")]
        [SerializeField] private float   gap         = 40f;
        /// <summary>
        /// Becomes the row's anchoredPosition.y; the pivot sits at the bottom edge, so this is the
        /// gap below the buttons.
        /// </summary>
        [Tooltip("Distance (px) of the row above the bottom edge of the canvas.")]
        [SerializeField] private float   bottomMargin = 70f;

        /// <summary>
        /// Used as the button image sprite and as the disabled sprite when circleHover is set.
        /// </summary>
        [Tooltip("Normal-state button background (e.g. statsBtnMinusNorm).")]
        [SerializeField] private Sprite circleNormal;
        /// <summary>
        /// When this is null, BuildButton leaves the Button's default transition unchanged, which
        /// tints the circle instead of swapping sprites.
        /// </summary>
        [Tooltip("Hover/pressed-state button background (e.g. statsBtnMinusOV).")]
        [SerializeField] private Sprite circleHover;

        [Header("Glyphs shown on top of each button")]
        [Tooltip("Arrow glyph (points right). The Previous button uses a horizontally-flipped copy.")]
        [SerializeField] private Sprite arrowGlyph;
        [Tooltip("GO glyph shown on the centre button when the selection is unlocked.")]
        [SerializeField] private Sprite goGlyph;
        [Tooltip("Optional locked glyph shown on the centre button when the selection is locked. " +
                 "Falls back to a dimmed GO glyph if unset.")]
        [SerializeField] private Sprite goLockedGlyph;

        [Header("Map-load timing")]
        [Tooltip("Delay (s) after pressing GO before the map actually loads (lets the loading " +
                 "overlay + SFX play). Matches the legacy mesh GO button.")]
        [SerializeField] private float  goLoadDelay = 2f;

        [Header("SFX")]
        [SerializeField] private AudioClip clickSnd;

        /// <summary>
        /// The button and glyph fields are set by BuildUi and refer to the current set of child
        /// objects.
        /// </summary>
        private Button previousBtn;
        private Button goBtn;
        private Button nextBtn;
        /// <summary>
        /// Remains null when goGlyph is unassigned, because no glyph child is built; RefreshGoState
        /// then does nothing.
        /// </summary>
        private Image  goGlyphImage;

        void Awake()
        {
            // With ExecuteAlways this also runs in the editor, so the row is rebuilt and visible
            // in the Scene view without entering play mode.
            BuildUi();
        }

        void OnEnable()
        {
            if (Application.isPlaying == false) return;
        }

        void Start()
        {
            if (Application.isPlaying == false) return;
            // Called before the first RefreshGoState so the lock flag is read only after
            // btn_garage_Arrow2 has set up its state.
            btn_garage_Arrow2.EnsureInit();
            RefreshGoState();
        }

        void Update()
        {
            if (Application.isPlaying == false) return;
            // Polling rather than events means a lock change made anywhere shows on the GO glyph
            // within one frame.
            RefreshGoState();
        }

        // -------------------- button callbacks ------------------------

        public void OnPrevious()
        {
            // Steps the choice back by one; the click clip is passed to CycleCar instead of being
            // played here.
            btn_garage_Arrow2.CycleCar(-1, clickSnd);
        }

        public void OnNext()
        {
            btn_garage_Arrow2.CycleCar(+1, clickSnd);
        }

        public void OnGo()
        {
            // Locked: ignore clicks (visual lock keeps GO from starting the map).
            if (btn_garage_Arrow2.curChoiceLocked) return;

            if (clickSnd != null && Camera.main)
                AudioSource.PlayClipAtPoint(clickSnd, Camera.main.transform.position);

            if (GarageUI.s)
            {
                // loadingObj is used without a null check, unlike upgradesPanel on the next line.
                GarageUI.s.loadingObj.SetActive(true);
                if (GarageUI.s.upgradesPanel) GarageUI.s.upgradesPanel.SetActive(false);
            }

            // Hide nav buttons while we transition out.
            if (previousBtn) previousBtn.gameObject.SetActive(false);
            if (nextBtn)     nextBtn.gameObject.SetActive(false);
            // Hiding GO also stops a second press from scheduling another load during the delay.
            if (goBtn)       goBtn.gameObject.SetActive(false);

            // Invoke finds the method by name; nameof keeps the string in step if LoadChosenMap is
            // renamed.
            Invoke(nameof(LoadChosenMap), goLoadDelay);
        }

        private void LoadChosenMap()
        {
            // MainMenu.s must be set by the time the delay ends.
            MainMenu.s.loadChosenMap();
        }

        // -------------------- visuals ---------------------------------

        private void RefreshGoState()
        {
            // Also null before BuildUi has run or when BuildUi returned early.
            if (goGlyphImage == null) return;

            if (btn_garage_Arrow2.curChoiceLocked)
            {
                // Example: locked with goLockedGlyph unset gives the GO sprite at alpha 0.4;
                // locked with it set gives that sprite at full alpha.
                goGlyphImage.sprite = goLockedGlyph != null ? goLockedGlyph : goGlyph;
                goGlyphImage.color  = goLockedGlyph != null ? Color.white
                                                            : new Color(1f, 1f, 1f, 0.4f);
            }
            else
            {
                goGlyphImage.sprite = goGlyph;
                goGlyphImage.color  = Color.white;
            }
        }

        // -------------------- programmatic layout ---------------------

        private void BuildUi()
        {
            RectTransform root = transform as RectTransform;
            // The cast yields null on a plain Transform; the method logs an error and builds
            // nothing.
            if (root == null)
            {
                Debug.LogError("[GarageNavCanvas] must live on a RectTransform (under a Canvas).");
                return;
            }

            // Clean previous programmatic buttons (child GameObjects ending in "Btn").
            for (int i = transform.childCount - 1; i >= 0; i--)
            {
                // Walking from the last index down keeps the remaining indices valid while
                // DestroyImmediate removes children at once.
                Transform child = transform.GetChild(i);
                // The match is by name only, so any child named with a "Btn" ending is removed,
                // including ones not made here.
                if (child != null && child.name.EndsWith("Btn"))
                {
                    // Destroy cannot be used in edit mode, so the editor path uses
                    // DestroyImmediate.
                    if (Application.isPlaying) Destroy(child.gameObject);
                    else DestroyImmediate(child.gameObject);
                }
            }

            // Pin this RectTransform to the bottom-centre of its parent canvas.
            root.anchorMin = new Vector2(0.5f, 0f);
            // Anchors and pivot both sit at the bottom centre, so the row stays centred
            // horizontally and bottomMargin above the bottom edge at any canvas size.
            root.anchorMax = new Vector2(0.5f, 0f);
            root.pivot     = new Vector2(0.5f, 0f);
            root.anchoredPosition = new Vector2(0f, bottomMargin);
            // With the defaults the row is 132 + 2 × (96 + 40) = 404 px wide and max(132, 96) =
            // 132 px tall.
            root.sizeDelta = new Vector2(goSize + 2f * (arrowSize + gap), Mathf.Max(goSize, arrowSize));

            // Row positions (anchor: centre of root).
            float goHalf = goSize * 0.5f;
            // All three buttons share one vertical centre, so the smaller arrows line up with the
            // middle of GO.
            float yPrevNext = 0f;
            // Child anchors are at the row's centre, so with the defaults the arrows sit at x =
            // ±(66 + 40 + 48) = ±154, leaving exactly gap px between circle edges.
            float xPrev = -(goHalf + gap + arrowSize * 0.5f);
            float xNext = (goHalf + gap + arrowSize * 0.5f);

            // Only the previous button passes true for glyphFlipX, which mirrors the shared
            // right-pointing arrow.
            previousBtn = BuildButton("PreviousBtn", new Vector2(xPrev, yPrevNext), arrowSize,
                                      arrowGlyph, true, OnPrevious);
            goBtn       = BuildButton("GoBtn",       new Vector2(0f,    0f),       goSize,
                                      goGlyph, false, OnGo, out goGlyphImage);
            nextBtn     = BuildButton("NextBtn",     new Vector2(xNext, yPrevNext), arrowSize,
                                      arrowGlyph, false, OnNext);
        }

        /// <summary>Builds a circular Image+Button under this transform with an optional glyph.</summary>
        private Button BuildButton(
            string name,
            Vector2 anchoredPos,
            float   size,
            Sprite  glyph,
            bool    glyphFlipX,
            UnityAction onClick)
        {
            // Discards the glyph image for callers that never change it.
            return BuildButton(name, anchoredPos, size, glyph, glyphFlipX, onClick, out _);
        }

        private Button BuildButton(
            string name,
            Vector2 anchoredPos,
            float   size,
            Sprite  glyph,
            bool    glyphFlipX,
            UnityAction onClick,
            out Image glyphImage)
        {
            // DontSave keeps the generated objects out of the saved scene, so edit-mode rebuilds
            // do not pile up copies; the layer is copied from this object.
            GameObject go = new GameObject(name, typeof(RectTransform), typeof(CanvasRenderer),
                                           typeof(Image), typeof(Button))
            {
                hideFlags = HideFlags.DontSave,
                layer     = gameObject.layer
            };
            RectTransform rt = go.GetComponent<RectTransform>();
            // Passing false keeps the local values below relative to the row instead of preserving
            // a world position.
            rt.SetParent(transform, false);
            rt.anchorMin = new Vector2(0.5f, 0.5f);
            rt.anchorMax = new Vector2(0.5f, 0.5f);
            rt.pivot     = new Vector2(0.5f, 0.5f);
            rt.anchoredPosition = anchoredPos;
            // The anchors coincide, so sizeDelta is the actual width and height: a square of size
            // px.
            rt.sizeDelta        = new Vector2(size, size);

            Image img = go.GetComponent<Image>();
            img.sprite        = circleNormal;
            img.type          = Image.Type.Simple;
            // Keeps a non-square sprite from being stretched to fill the square.
            img.preserveAspect = true;
            img.raycastTarget = true;

            Button btn = go.GetComponent<Button>();
            btn.targetGraphic = img;
            if (circleHover != null)
            {
                // One hover sprite serves the highlighted, pressed and selected states, and
                // disabled falls back to the normal circle.
                btn.transition = Selectable.Transition.SpriteSwap;
                SpriteState ss = new SpriteState
                {
                    highlightedSprite = circleHover,
                    pressedSprite     = circleHover,
                    selectedSprite    = circleHover,
                    disabledSprite    = circleNormal
                };
                btn.spriteState = ss;
            }
            // The listener is added to a freshly created Button, so rebuilds do not stack
            // duplicate handlers.
            btn.onClick.AddListener(onClick);

            // Glyph child (no Button, decorative).
            glyphImage = null;
            if (glyph != null)
            {
                GameObject gl = new GameObject("Glyph", typeof(RectTransform),
                                               typeof(CanvasRenderer), typeof(Image))
                {
                    hideFlags = HideFlags.DontSave,
                    layer     = gameObject.layer
                };
                RectTransform grt = gl.GetComponent<RectTransform>();
                grt.SetParent(rt, false);
                grt.anchorMin = new Vector2(0.5f, 0.5f);
                grt.anchorMax = new Vector2(0.5f, 0.5f);
                grt.pivot     = new Vector2(0.5f, 0.5f);
                grt.anchoredPosition = Vector2.zero;
                // The glyph is 55% of its button, for example 0.55 × 132 = 72.6 px for GO with the
                // default size.
                grt.sizeDelta        = new Vector2(size * 0.55f, size * 0.55f);
                if (glyphFlipX) grt.localScale = new Vector3(-1f, 1f, 1f);

                glyphImage = gl.GetComponent<Image>();
                glyphImage.sprite        = glyph;
                glyphImage.preserveAspect = true;
                // The glyph does not receive raycasts, so clicks on it reach the button image
                // beneath.
                glyphImage.raycastTarget  = false;
            }

            return btn;
        }
    }
}
