/*
 * Shows a sprite text whose string is passed through SyberioLocalizationManager. Its font follows
 * the manager's override font, or returns to the font it had at load. Awake records the source
 * string and the default font, material, size and spacing. Start applies the locale font and
 * subscribes to locale changes, which re-localise and re-lay out the text. When the renderer or
 * its material is not ready, the font change is flagged and retried each frame in Update.
 */
using UnityEngine;

public class SyberioLocalizedSpriteText : SpriteText {
    public UIListItemContainer Container;

    private TextAsset defaultFontFile;
    private Material defaultMaterial;
    private float defaultCharacterSize;
    private float defaultCharacterSpacing;
    private bool registeredForLocaleChange;

    /// <summary>
    /// Source string before localisation; OnLocaleChanged translates again from this rather than
    /// from the already translated output.
    /// </summary>
    private string unlocalizedText;
    /// <summary>
    /// Set when ApplyLocaleFont had to defer because the sprite was not awake or had no renderer or
    /// material.
    /// </summary>
    private bool fontChangePending;

    protected override void Awake() {
        removeUnsupportedCharacters = false;

        unlocalizedText = text;
        if (null != renderer) {
            defaultMaterial = renderer.sharedMaterial;
        }
        defaultFontFile = font;
        defaultCharacterSize = characterSize;
        defaultCharacterSpacing = characterSpacing;
        base.Awake();
    }

    public override void Start() {
        // A second Start call returns here, so the locale handler is subscribed once per started
        // instance.
        if (m_started) {
            return;
        }
        base.Start();
        if (SyberioLocalizationManager.InstanceExists) {
            ApplyLocaleFont();
        }

        SyberioLocalizationManager.OnLocaleChanged += OnLocaleChanged;
    }

    protected void Update() {
        if (fontChangePending) {
            if (ApplyLocaleFont()) {
                UpdateMesh();
            }
        }
    }

    public override void OnDestroy() {
        SyberioLocalizationManager.OnLocaleChanged -= OnLocaleChanged;
    }

    public override string Text {
        get {
            return base.Text;
        }
        // After a text change, a parent list container recomputes its edges and its scroll list
        // repositions items, because the item's size may have changed.
        set {
            base.Text = value;
            // check to see if we have a container we need to let know
            if (Container != null) {
                Container.FindOuterEdges();
                UIScrollList scrollList = Container.GetScrollList();
                if (scrollList != null) {
                    scrollList.PositionItems();
                }
            }
        }
    }

    protected override void ProcessString(string str) {
        // A string equal to the current text field leaves unlocalizedText as it was. Any other
        // string becomes the new source.
        if (str != text) {
            unlocalizedText = str;
        }
        if (!SyberioLocalizationManager.InstanceExists) {
            base.ProcessString(str);
        } else {
            base.ProcessString(SyberioLocalizationManager.SLocalizeString(str));
        }
    }

    private bool ApplyLocaleFont() {
        // Cleared first and set again only by the two not-ready branches, so applying a font, or
        // finding nothing to change, ends the retries in Update. Returns true only when a font was
        // actually set.
        fontChangePending = false;
        var overrideFont = SyberioLocalizationManager.Instance.OverrideFont;
        if (null != overrideFont) {
            if (font != overrideFont.FontFile) {
                if (!m_awake || null == renderer || null == renderer.sharedMaterial) {
                    fontChangePending = true;
                } else {
                    // The storage size of the font's characters is beyond our control, but we can adjust the display size to keep things uniform
                    if (overrideFont.ClampFonts) {
                        // Clamping starts from the default size, not the current one, so switching
                        // locales does not compound. Example: default 1.2 with a range of 0.8 to
                        // 1.0 gives 1.0.
                        var newCharacterSize = Mathf.Clamp(defaultCharacterSize, overrideFont.MinCharacterSize, overrideFont.MaxCharacterSize);
                        var newCharacterSpacing = Mathf.Clamp(defaultCharacterSpacing, overrideFont.MinCharacterSpacing, overrideFont.MaxCharacterSpacing);
                        SetFontCharacterSizeAndSpacing(overrideFont.FontFile, overrideFont.FontMaterial, newCharacterSize, newCharacterSpacing);
                    } else {
                        SetFontCharacterSizeAndSpacing(overrideFont.FontFile, overrideFont.FontMaterial, defaultCharacterSize, defaultCharacterSpacing);
                    }
                    return true;
                }
            }
        } else {
            // With no override font, the recorded default font, material, size and spacing are put
            // back unchanged.
            if (font != defaultFontFile) {
                if (!m_awake || null == renderer || null == renderer.sharedMaterial) {
                    fontChangePending = true;
                } else {
                    SetFontCharacterSizeAndSpacing(defaultFontFile, defaultMaterial, defaultCharacterSize, defaultCharacterSpacing);
                    return true;
                }
            }
        }
        return false;
    }

    public void SetFontCharacterSizeAndSpacing(TextAsset newFont, Material newFontMaterial, float newCharacterSize, float newCharacterSpacing) {
        pixelPerfect = false;

        characterSize = newCharacterSize;
        characterSpacing = newCharacterSpacing;

        font = newFont;
        spriteFont = FontStore.GetFont(newFont);

        RestoreMaterial();

        m_savedMaterial = renderer.sharedMaterial = newFontMaterial;
        SetColor(color);

        texture = renderer.sharedMaterial.GetTexture("_MainTex");

        SetPixelToUV(texture);
        // Line spacing is scaled by the new font's line height before size and layout are
        // recalculated.
        lineSpaceSize = lineSpacing * spriteFont.LineHeight * worldUnitsPerTexel;
        CalcSize();
        LayoutText();
    }

    protected virtual void OnLocaleChanged() {
        ApplyLocaleFont();

        stringContentChanged = true;

        // Calls the base method directly, so this class's override does not replace
        // unlocalizedText with a translated string.
        base.ProcessString(SyberioLocalizationManager.SLocalizeString(unlocalizedText));
        UpdateMesh();

        if (Container != null) {
            Container.FindOuterEdges();
            UIScrollList scrollList = Container.GetScrollList();
            if (scrollList != null) {
                scrollList.PositionItems();
            }
        }
    }
}
