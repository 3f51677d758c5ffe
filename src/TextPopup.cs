using UnityEngine;

/*! \brief Handle a simple popup with text and bleed-compensated text/box collider/back-ground for entities
 * The back-ground is provided by PanelSkin and the transform place depends on the panel position
 */
public class TextPopup : MonoBehaviour
{
    const float CHAR_DISPLAY_DELAY = 0.05f; /**< Time between each letter display when DisplayTextCharByChar is called */

    public Camera m_camera; /**< The GUI camera to bind to tp bleed compensated contents (text and panel's sprites) */
    public SpriteText m_titleText; /**< SpriteText that represent the popup's title (can be null) */
    public SpriteText m_infoText; /**< SpriteText that represent the popup's text (can be null) */
    public BoxCollider m_boxCollider; /**< The box collider that serves as panel's */
    public PanelSkin m_panelSkin; /**< A PanelSkin */
    public UIActionBtn[] m_nextButtons; /**< Array of UIActionBtn that allows to skip each panel's state */
    private PackedSprite m_currentSprite; /**< The current PackedSprite displayed */
    private PackedSprite[] m_sprites; /**< Array of PackedSprite */
    private string[] m_sTextsId; /**< Each panel's text ID to display */
    private int m_nCurrentPanel = -1; /**< The current panel's index */
    public float m_heightFactor = 1.0f; /**< Factor that adjusts the panel's height */
    private int m_nCurrentNextButton; /**< The current displaying button skip */
    private float m_fDisplayStartTime = -1.0f; /**< Time when CharByCharDisplay was called */
    private string m_sOriginalText; /**< Original string */
    private bool m_bCharByChar; /**< Does the text displays char by char ? (CharByChar active) */
    public Vector2 m_nextButtonOffset = Vector2.zero; /**<  Hud (right-bottom corner) offset for the next buttons */

    // Use this for initialization
    void Awake()
    {
        if (m_camera != null)
        {
            if (m_panelSkin != null)
            {
                m_panelSkin.Init(0, 0.0f);
                m_panelSkin.RenderCamera = m_camera;
            }
            if (m_titleText != null)
            {
                m_titleText.renderCamera = m_camera;
            }
            if (m_infoText != null)
            {
                m_infoText.renderCamera = m_camera;
            }
            if (m_nextButtons != null)
            {
                foreach (UIActionBtn btn in m_nextButtons)
                {
                    if (btn != null)
                    {
                        btn.renderCamera = m_camera;
                    }
                }
            }
        }

        if (m_nextButtons != null)
        {
            bool bFirstEnabled = false;
            foreach (UIActionBtn btn in m_nextButtons)
            {
                if (btn != null)
                {
                    btn.SetValueChangedDelegate(OnNextPress);
                    if (bFirstEnabled == true)
                    {
                        btn.gameObject.SetActiveRecursively(false);
                    }
                    else
                    {
                        bFirstEnabled = true;
                    }
                }
            }
        }

        this.ShowHide(false);
    }

    void Update()
    {
        if (m_bCharByChar == true && m_fDisplayStartTime < 0.0f)
        {
            m_sOriginalText = m_infoText.Text;
            m_fDisplayStartTime = Time.time;
        }
        if (m_bCharByChar == true && Time.time > CHAR_DISPLAY_DELAY)
        {
            int nCurrentChar = Mathf.FloorToInt((Time.time - m_fDisplayStartTime) / CHAR_DISPLAY_DELAY);
            if (nCurrentChar == m_infoText.Text.Length)
            {
                return;
            }
            if (nCurrentChar <= m_sOriginalText.Length)
            {
                m_infoText.Text = m_sOriginalText.Substring(0, nCurrentChar);
            }
            else
            {
                this.ResetCharByCharDisplay();
            }
        }
    }

    // Use this for destruction
    void OnDestroy()
    {
        m_titleText = null;
        m_infoText = null;
        m_boxCollider = null;
        m_panelSkin = null;
    }

    /*! Initialize the panel's skin and next's buttons */
    public void InitSkin(int nAnim, float fArrowOffset = 0.0f)
    {
        m_panelSkin.Init(nAnim, fArrowOffset, nAnim);
        if (m_nextButtons != null && nAnim < m_nextButtons.Length)
        {
            for (int i = 0; i < m_nextButtons.Length; ++i)
            {
                if (i == nAnim)
                {
                    m_nextButtons[i].gameObject.SetActiveRecursively(true);
                }
                else
                {
                    m_nextButtons[i].gameObject.SetActiveRecursively(false);
                }
            }
            m_nCurrentNextButton = nAnim;
        }
    }

    /*! Set the panel's title's text alignement */
    public void SetTitleAlignement(SpriteText.Alignment_Type Alignment)
    {
        m_titleText.SetAlignment(Alignment);
    }

    /*! Set the panel's text's alignement */
    public void SetTextAlignement(SpriteText.Alignment_Type Alignment)
    {
        m_infoText.SetAlignment(Alignment);
    }

    /*! Set the displaying sprites */
    public void SetSprites(PackedSprite[] sprites)
    {
        m_sprites = sprites;
    }

    /*! Display a text from a language manager's key */
    public void SetTextId(string sId, bool bMaxSize)
    {
        LangManager lang = LangManager.Instance;
        SetText(lang.GetString(sId), bMaxSize);
    }

    /*! Display from text from an language manager's array of key */
    public void SetTextId(string[] sId, bool bMaxSize)
    {
        m_sTextsId = sId;
        m_nCurrentPanel = 0;
        SetTextId(m_sTextsId[m_nCurrentPanel], bMaxSize);
    }

    /*! Set the title's text */
    public void SetTitle(string sText)
    {
        SetTitle(sText, true);
    }

    /*! Set the text */
    public void SetText(string sText, bool bMaxSize)
    {
        SetText(sText, true, bMaxSize);
    }

    /*! Set the title's text from a language manager's key */
    public void SetTitleId(string sId)
    {
        LangManager lang = LangManager.Instance;
        SetTitle(lang.GetString(sId), true);
    }

    /*! Set the title's text */
    public void SetTitle(string sText, bool bForceBlack)
    {
        if (m_titleText != null)
        {
            m_titleText.pixelPerfect = true;
            if (bForceBlack == true)
            {
                m_titleText.SetColor(Color.black);
            }
            else
            {
                m_titleText.SetColor(Color.white);
            }
            m_titleText.Text = sText;
        }
    }

    /*! Set the text */
    public void SetText(string sText, bool bForceBlack, bool bMaxSize)
    {
        if (m_infoText != null)
        {
            m_infoText.pixelPerfect = true;
            if (bForceBlack == true)
            {
                m_infoText.SetColor(Color.black);
            }
            else
            {
                m_infoText.SetColor(Color.white);
            }
            // Set the text
            m_infoText.Text = sText;

            // Resize
            if (m_boxCollider != null)
            {
                int rowCount = m_infoText.GetDisplayLineCount();

                if (m_titleText != null && string.IsNullOrEmpty(m_titleText.Text) == false)
                {
                    rowCount += m_titleText.GetDisplayLineCount() + 1;
                }

                this.UpdateSkin(bMaxSize, rowCount);
            }

            this.ResetCharByCharDisplay();
        }
    }

    /*! Change the displaying panel */
    public bool UpdatePanel()
    {
        ++m_nCurrentPanel;
        if (m_nCurrentPanel < m_sTextsId.Length)
        {
            this.SetTextId(m_sTextsId[m_nCurrentPanel], false);
            return true;
        }
        else
        {
            m_nCurrentPanel = -1;
            return false;
        }
    }

    /*! Destroy the current sprite */
    public void Exit()
    {
        if (m_currentSprite != null)
        {
            Destroy(m_currentSprite.gameObject);
            m_currentSprite = null;
        }
    }

    /*! Update the popup's skin considering the text length */
    public void UpdateSkin(bool bMaxSize, int nRow = -1)
    {
        float width = 0.0f;

        if (nRow < 0)
        {
            if (m_infoText != null)
            {
                nRow = m_infoText.GetDisplayLineCount();
            }
            if (m_titleText != null && string.IsNullOrEmpty(m_titleText.Text) == false)
            {
                nRow += m_titleText.GetDisplayLineCount() + 1;
            }
        }

        if ((m_currentSprite != null))
        {
            Destroy(m_currentSprite.gameObject);
            m_currentSprite = null;
        }
        if (m_infoText.maxWidth != 0.0f)
        {
            if (bMaxSize == true)
            {
                width = m_infoText.maxWidth;
            }
            else
            {
                // Express the width in function of the larger line
                width = Mathf.Min(m_infoText.maxWidth, m_infoText.TotalWidth * 1.5f);
            }
        }
        else
        {
            width = m_infoText.TotalWidth * 1.5f;
        }
        int height = Mathf.RoundToInt(nRow * m_infoText.characterSize * m_infoText.transform.localScale.y * m_infoText.lineSpacing * m_heightFactor);
        m_infoText.transform.localPosition = Vector3.zero;

        if (m_nCurrentPanel >= 0 && m_sprites != null && m_sprites[m_nCurrentPanel] != null)
        {
            m_currentSprite = GameSingleton.Instance.InstantiateObject(m_sprites[m_nCurrentPanel], true) as PackedSprite;
            float fSpriteWidth = m_currentSprite.GetComponent<PackedSprite>().width;
            float fSpriteHeight = m_currentSprite.GetComponent<PackedSprite>().height;

            int titleHeight = Mathf.RoundToInt((m_titleText == null ? 0.0f : (m_titleText.GetDisplayLineCount() + 1) * m_titleText.characterSize * m_titleText.transform.localScale.y * m_titleText.lineSpacing * m_heightFactor) + fSpriteHeight);
            if (titleHeight > height)
            {
                height = titleHeight;
            }

            // Display the sprite on the left, so we move the text on the right
            m_infoText.transform.localPosition -= new Vector3(fSpriteWidth * 0.5f, 0.0f, 0.0f);
            // Replace the sprite
            m_currentSprite.transform.localPosition += new Vector3((width - fSpriteWidth) * 0.5f, (height - fSpriteHeight) * 0.5f, -101.0f);

            // Change the maxWidth so the text appear centered with the sprite
            m_infoText.maxWidth -= fSpriteWidth;
            m_infoText.Text = m_infoText.Text;
            m_infoText.maxWidth += fSpriteWidth;
        }

        m_boxCollider.size = new Vector3(width, height, m_boxCollider.size.z);

        if (m_panelSkin != null)
        {
            Vector3 vSize = m_panelSkin.GetSize();
            vSize.y = height;
            vSize.x = width;
            m_panelSkin.SetSize(vSize);
        }

        if (m_titleText != null && string.IsNullOrEmpty(m_titleText.Text) == false)
        {
            m_infoText.transform.localPosition += new Vector3(0.0f, -m_titleText.GetDisplayLineCount() * m_titleText.characterSize * m_titleText.transform.localScale.y * m_titleText.lineSpacing * m_heightFactor, -1.0f);
            m_titleText.transform.localPosition = new Vector3(0.0f, height * 0.5f - m_titleText.characterSize * m_titleText.transform.localScale.y * m_titleText.lineSpacing, -1.0f);
        }

        if (m_nextButtons != null && m_nCurrentNextButton < m_nextButtons.Length)
        {
            m_nextButtons[m_nCurrentNextButton].transform.localPosition = new Vector3(width * 0.5f + m_nextButtonOffset.x, -height * 0.5f + m_nextButtonOffset.y, -10.0f);
        }
    }

    /*! Display letters one by one */
    public void DisplayTextCharByChar()
    {
        m_bCharByChar = true;
    }

    /*! Reset CharByChar */
    private void ResetCharByCharDisplay()
    {
        m_sOriginalText = string.Empty;
        m_fDisplayStartTime = -1.0f;
        m_bCharByChar = false;
    }

    /*! Show and hide popup */
    public void ShowHide(bool bShow)
    {
        if (bShow == true)
        {
            gameObject.SetActiveRecursively(true);
        }
        else
        {
            gameObject.SetActiveRecursively(false);
        }

        if (m_nextButtons != null)
        {
            for (int i = 0; i < m_nextButtons.Length; ++i)
            {
                if (bShow == true && i == m_nCurrentNextButton)
                {
                    m_nextButtons[i].gameObject.SetActiveRecursively(true);
                }
                else
                {
                    m_nextButtons[i].gameObject.SetActiveRecursively(false);
                }
            }
        }
    }

    public void OnNextPress(IUIObject obj)
    {
        GameSingleton.Instance.UpdateDialog();
    }
}
