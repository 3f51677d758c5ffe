/*
 * Fits the game into a fixed 1280x800 virtual screen. CheckResolution chooses a fullscreen or
 * windowed resolution and decides whether to render to a texture; if so, it either rescans cameras
 * or additively loads a scene named CameraScene. Start builds the shared RenderTexture, shows it
 * on a "RenderPlane" sprite scaled to fit the screen, points the other cameras at it through
 * ScanCameras and places border sprites. The static camera, texture and mode flag are shared by
 * all these steps. GetMousePosition, registered with UIManager, maps screen input back to virtual
 * coordinates, and RemapScreenPos maps the other way.
 */
using UnityEngine;

/// <summary>
/// Classe responsavel por adequar a aplicacao na resolucao ideal.
/// </summary>
public class SuperCamera : MonoBehaviour
{
    /// <summary>
    /// Tamanho do sprite de fundo.
    /// </summary>
    private const float F_DEFAULT_SCREEN_WIDTH = 1280f,
                        F_DEFAULT_SCREEN_HEIGHT = 800f;
    /// <summary>
    /// Integer copies of the virtual size, used for the RenderTexture and for Screen.SetResolution.
    /// </summary>
    private const int N_DEFAULT_SCREEN_WIDTH = 1280,
                        N_DEFAULT_SCREEN_HEIGHT = 800;
    /// <summary>
    /// Being negative, this enlarges the plane: on a 1920x1080 screen fResHeight = max(200, 1080 +
    /// 2) = 1082, and the width becomes 1082 * 1.6 = 1731.2.
    /// </summary>
    private const float Y_BORDER_SIZE = -1f;

    /// <summary>
    /// Indica se a classe SuperCamera foi completamente iniciada
    /// </summary>
    static public bool m_bLoaded = false;

    /// <summary>
    /// Indica se a máquina não reúne as condições mínimas para processar o jogo
    /// </summary>
    static public bool m_bResolutionError = false;

    /// <summary>
    /// Sprite on the RenderPlane object that displays the texture; its size drives the mouse
    /// remapping, and it stays null if RenderPlane is absent.
    /// </summary>
    private Sprite m_sprRender;
    /// <summary>
    /// Created only in Start, so a ScanCameras call before Start assigns null as the target
    /// texture.
    /// </summary>
    static private RenderTexture m_txGameScreen = null;
    static private Camera m_Camera = null;
    /// <summary>
    /// Set for the duration of CheckResolution so CheckFullScreen does not start a nested
    /// resolution change.
    /// </summary>
    static private bool m_bChangingFullScreen = false;
    static private bool m_bRenderToTextureMode = false;
    /// <summary>
    /// Static initializers run in order, so the render-to-texture flag is still false here and the
    /// first value comes from the real screen.
    /// </summary>
    static public Resolution ScreenSize = GetScreenSize();

    // Set the fixed virtual screen size
    void Awake()
    {
        // Keeps the camera alive across level loads, as later scenes are redirected into its
        // texture.
        DontDestroyOnLoad(this);

        m_Camera = GetComponent<Camera>();

        m_Camera.rect = new Rect(0, 0, Screen.width, Screen.height);
        // Integer division: a height of 801 gives an orthographic size of 400.
        m_Camera.orthographicSize = Screen.height / 2;
    }

    void Start()
    {
        float fResWidth = F_DEFAULT_SCREEN_WIDTH,
              fResHeight = F_DEFAULT_SCREEN_HEIGHT;
        // bSquared true means the borders are placed left and right; false means top and bottom.
        bool bProportional = false, bSquared = true;

        // Exact 8:5 test in integers; 1280x800 gives 6400 == 6400, so the plane fills the screen
        // and no borders are added.
        if(Screen.width * 5 == Screen.height * 8)
        {
            bProportional = true;
            fResWidth = Screen.width;
            fResHeight = Screen.height;
        }
        else if(Screen.width / (float)Screen.height >= 1.6f)
        {
            // Screen wider than 8:5: the plane fits the height and leaves side gaps for the left
            // and right borders.
            fResHeight = Mathf.Max(200f, Screen.height - Y_BORDER_SIZE*2);
            fResWidth = fResHeight * F_DEFAULT_SCREEN_WIDTH / F_DEFAULT_SCREEN_HEIGHT;
            bSquared = true;
        }
        else
        {
            // Screen narrower than 8:5: the plane fits the width, e.g. 1024x768 gives 1026 x
            // 641.25, leaving gaps above and below.
            fResWidth = Mathf.Max(320f, Screen.width - Y_BORDER_SIZE*2);
            fResHeight = fResWidth * F_DEFAULT_SCREEN_HEIGHT / F_DEFAULT_SCREEN_WIDTH;
            bSquared = false;
        }

        // setup sprite size and render target
        m_txGameScreen = new RenderTexture(N_DEFAULT_SCREEN_WIDTH, N_DEFAULT_SCREEN_HEIGHT, 24);
        m_txGameScreen.name = "SuperCamera_Texture";
        m_txGameScreen.filterMode = FilterMode.Bilinear;

        // Without RenderPlane nothing shows the texture and m_sprRender stays null.
        GameObject goRenderPlane = GameObject.Find("RenderPlane");
        if (goRenderPlane != null)
        {
            m_sprRender = goRenderPlane.GetComponent<Sprite>();
            m_sprRender.renderer.material.mainTexture = m_txGameScreen;
            // Plane takes the fitted size computed above and shows the whole texture through full
            // 0..1 UVs.
            m_sprRender.SetSize(fResWidth, fResHeight);
            m_sprRender.SetUVs(new Rect(0, 0, 1.0f, 1.0f));
            DontDestroyOnLoad(goRenderPlane);
        }

        // Must run after the texture is created so redirected cameras receive it.
        ScanCameras();

        // Adiciona as bordas laterais.
        // A altura de cada borda pode ser ajustada pelo campo Y_BORDER_SIZE
        if (!bProportional)
        {
            // The +1 call places the right or top border; the -1 call below places the left or
            // bottom one.
            CheckBorders("BorderRight", "BorderUp", bSquared, 1, fResWidth, fResHeight);
            CheckBorders("BorderLeft", "BorderDown", bSquared, -1, fResWidth, fResHeight);
        }

        m_bLoaded = true;
    }

    /// <summary>
    /// Of each pair it keeps the border matching the layout and deactivates the other. It moves the
    /// kept border to the plane's edge at half the plane size and stretches it to cover the plane's
    /// side. A missing object is only logged, and execution continues.
    /// </summary>
    void CheckBorders(string sVertical, string sHorizontal, bool bVerticalBorders, int nModifier, float fWidth, float fHeight)
    {
        GameObject goBorder = GameObject.Find(sVertical);
        if (goBorder == null)
        {
            Debug.LogError("ERROR : CameraScene MUST contain a '" + sVertical + "' GameObject with a Sprite Component attached.");
        }

        GameObject goAltBorder = GameObject.Find(sHorizontal);
        if (goAltBorder == null)
        {
            Debug.LogError("ERROR : CameraScene MUST contain a '" + sHorizontal + "' GameObject with a Sprite Component attached.");
        }

        if (!bVerticalBorders)
        {
            goBorder.SetActiveRecursively(false);
            goBorder = goAltBorder;
        }
        else
        {
            goAltBorder.SetActiveRecursively(false);
        }

        Sprite sprBorder = goBorder.GetComponent<Sprite>();
        DontDestroyOnLoad(goBorder);

        if (bVerticalBorders)
        {
            // With the 1731.2-wide plane, the right border sits at x = 865.6 and the left at
            // -865.6.
            goBorder.transform.localPosition = new Vector3(nModifier * fWidth / 2, 0, goBorder.transform.localPosition.z);
            if(fHeight > sprBorder.height)
                sprBorder.SetSize(sprBorder.width, fHeight);
        }
        else
        {
            goBorder.transform.localPosition = new Vector3(0, nModifier * fHeight / 2, goBorder.transform.localPosition.z);
            if (fWidth > sprBorder.width)
                sprBorder.SetSize(fWidth, sprBorder.height);
        }

        if (sprBorder != null)
            sprBorder.Hide(false);
    }

    /// <summary>
    /// Converts virtual 1280x800 coordinates to the plane's world space by scaling by plane size
    /// over virtual size, then offsetting by the plane's position; e.g. a 1731.2-wide plane maps x
    /// = 640 to 865.6 plus the plane x. Outside render-to-texture mode the input is returned
    /// unchanged.
    /// </summary>
    static public Vector2 RemapScreenPos(Vector2 v2Pos)
    {
        Vector2 v2NewPos = v2Pos;
        if (m_bRenderToTextureMode)
        {
            SuperCamera scCamera = m_Camera.gameObject.GetComponent<SuperCamera>();
            v2NewPos.x *= scCamera.m_sprRender.width / F_DEFAULT_SCREEN_WIDTH;
            v2NewPos.y *= scCamera.m_sprRender.height / F_DEFAULT_SCREEN_HEIGHT;

            v2NewPos.x += scCamera.m_sprRender.transform.position.x;
            v2NewPos.y += scCamera.m_sprRender.transform.position.y;
        }
        return v2NewPos;
    }

    /// <summary>
    /// Inverse of RemapScreenPos for mouse input: it removes the centering gap, scales to virtual
    /// units and clamps into 0..1279 and 0..799. Windowed players outside the editor get the
    /// position unchanged.
    /// </summary>
    Vector3 GetMousePosition(Vector3 vPos)
    {
        if (m_bRenderToTextureMode)
        {
            if (Screen.fullScreen || Application.platform == RuntimePlatform.WindowsEditor || Application.platform == RuntimePlatform.OSXEditor)
            {
                // On a 1920-wide screen with a 1731.2 plane the gap is 94.4, so mouse x = 94.4
                // maps to 0.
                vPos.x -= (Screen.width - m_sprRender.width) * 0.5f;
                vPos.y -= (Screen.height - m_sprRender.height) * 0.5f;

                // Mouse x = 1825.6 becomes 1731.2 * (1280 / 1731.2) = 1280 and is clamped to 1279
                // below.
                vPos.x *= F_DEFAULT_SCREEN_WIDTH / m_sprRender.width;
                if (vPos.x < 0f)
                {
                    vPos.x = 0;
                }
                else if (vPos.x >= F_DEFAULT_SCREEN_WIDTH)
                {
                    vPos.x = F_DEFAULT_SCREEN_WIDTH - 1;
                }

                vPos.y *= F_DEFAULT_SCREEN_HEIGHT / m_sprRender.height;
                if (vPos.y < 0f)
                {
                    vPos.y = 0;
                }
                else if (vPos.y >= F_DEFAULT_SCREEN_HEIGHT)
                {
                    vPos.y = F_DEFAULT_SCREEN_HEIGHT - 1;
                }
            }
        }

        return vPos;
    }

    /// <summary>
    /// Redirects each camera other than this one that has no target texture into the shared
    /// texture. It also re-runs Skin on PanelSkins under every camera found, and then registers the
    /// mouse remapper.
    /// </summary>
    static public void ScanCameras()
    {
        float fScreenAspect = (float)Screen.width / (float)Screen.height;
        // For 1920x1080 this is 1.778 / 1.6 = 1.111, the x scale given to redirected cameras.
        float fMinScreenAspect = fScreenAspect / 1.6f;
        Camera[] aCamera = (Camera[])FindObjectsOfType(typeof(Camera));
        foreach (Camera oCamera in aCamera)
        {
            // Cameras that already render to a texture, including ones redirected earlier, are
            // skipped, so repeated scans leave them alone.
            if ((oCamera != m_Camera) && (oCamera.targetTexture == null))
            {
                Debug.Log("Changing camera " + oCamera.name + " to render to texture.");
                oCamera.targetTexture = m_txGameScreen;
                oCamera.transform.localScale = new Vector3(fMinScreenAspect, 1f, 1f);
                SpriteRoot[] aSpriteRoots = oCamera.GetComponentsInChildren<SpriteRoot>(true);
                foreach (SpriteRoot oRoot in aSpriteRoots)
                {
                    // Child SpriteRoots are told to refresh their camera after the retargeting.
                    oRoot.SetCamera();
                }
            }

            PanelSkin[] aPanelSkins = oCamera.GetComponentsInChildren<PanelSkin>(true);
            foreach (PanelSkin oSkin in aPanelSkins)
            {
                oSkin.Skin();
            }
        }

        if (m_Camera != null)
        {
            SuperCamera scCamera = m_Camera.gameObject.GetComponent<SuperCamera>();
            if (scCamera != null)
            {
                // Binds the instance method of the SuperCamera found on m_Camera, since this
                // method is static.
                UIManager.instance.m_cbkRemapPosition = scCamera.GetMousePosition;
            }
        }
    }

    /// <summary>
    /// Chooses a target resolution, applies it, then decides whether rendering goes through the
    /// virtual texture.
    /// </summary>
    static public void CheckResolution(bool bFullScreen)
    {
        m_bChangingFullScreen = true;

        // The last listed resolution is the target; an empty list makes this index throw.
        Resolution oResolution = Screen.resolutions[Screen.resolutions.Length - 1];
        // In the editor the current game view size is treated as the target.
        if (Application.platform == RuntimePlatform.WindowsEditor || Application.platform == RuntimePlatform.OSXEditor)
        {
            oResolution.width = Screen.width;
            oResolution.height = Screen.height;
        }
        else if (!SystemInfo.supportsRenderTextures
            && (oResolution.width < N_DEFAULT_SCREEN_WIDTH || oResolution.height < N_DEFAULT_SCREEN_HEIGHT))
        {
            // Flags a machine that can neither render to texture nor show 1280x800 natively.
            m_bResolutionError = true;
            Screen.fullScreen = true;
        }
        else
        {
            if (bFullScreen)
            {
                if (!SystemInfo.supportsRenderTextures)
                {
                    if (!Screen.fullScreen)
                        Screen.fullScreen = true;
                }
                else
                {
                    // SetResolution is called only when size or mode actually differs, with the
                    // camera scale reset first.
                    if( Screen.width != oResolution.width || Screen.height != oResolution.height || !Screen.fullScreen)
                    {
                        if (m_Camera != null)
                        {
                            m_Camera.transform.localScale = Vector3.one;
                        }
                        Screen.SetResolution(oResolution.width, oResolution.height, true);
                    }
                }
            }
            else
            {
                // Windowed mode is always a 1280x800 window.
                if (Screen.fullScreen || Screen.width != N_DEFAULT_SCREEN_WIDTH || Screen.height != N_DEFAULT_SCREEN_HEIGHT)
                {
                    Screen.SetResolution(N_DEFAULT_SCREEN_WIDTH, N_DEFAULT_SCREEN_HEIGHT, false);
                    if (m_Camera != null)
                    {
                        float fResAspect = (float)oResolution.width / (float)oResolution.height;
                        if (fResAspect < N_DEFAULT_SCREEN_WIDTH / (float)N_DEFAULT_SCREEN_HEIGHT)
                        {
                            // For a 1024x768 target the aspect is 1.333, so the ratio is 1.6 /
                            // 1.333 = 1.2.
                            float fRatio = (N_DEFAULT_SCREEN_WIDTH / (float)N_DEFAULT_SCREEN_HEIGHT) / fResAspect;
                            m_Camera.transform.localScale = new Vector3(fRatio, fRatio, 1f);
                        }
                    }
                }
            }

            if (m_txGameScreen != null)
            {
                // Bilinear filtering when fullscreen, point filtering in the 1280x800 window.
                m_txGameScreen.filterMode = bFullScreen ? FilterMode.Bilinear : FilterMode.Point;
            }
        }

        ScreenSize = GetScreenSize();
        // Renders to texture unless the target is exactly 1280x800; 1920x1200 is 8:5 but its
        // height is not 800, so it still qualifies.
        if (SystemInfo.supportsRenderTextures
            && (bFullScreen || m_bLoaded || Application.platform == RuntimePlatform.WindowsEditor || Application.platform == RuntimePlatform.OSXEditor)
            && (oResolution.width * 5 != oResolution.height * 8 || oResolution.height != N_DEFAULT_SCREEN_HEIGHT))
        {
            m_bRenderToTextureMode = true;
            // Recomputed after the flag is set so ScreenSize reports the virtual 1280x800.
            ScreenSize = GetScreenSize();
            if (m_bLoaded)
            {
                ScanCameras();
            }
            else
            {
                // First use loads the camera scene, whose Start creates the texture and performs
                // the scan.
                Application.LoadLevelAdditive("CameraScene");
            }
        }
        else
        {
            m_bRenderToTextureMode = false;
        }

        m_bChangingFullScreen = false;
    }

    /// <summary>
    /// Acts only when the real fullscreen state differs from the caller's value, and passes the
    /// real state on. It waits while render-to-texture is on but Start has not yet set m_bLoaded.
    /// </summary>
    static public void CheckFullScreen(bool bFullScreen)
    {
        if (!m_bRenderToTextureMode || m_bLoaded)
        {
            if (!m_bChangingFullScreen && Screen.fullScreen != bFullScreen)
            {
                CheckResolution(Screen.fullScreen);
            }
        }
    }

    /// <summary>
    /// Outside render-to-texture mode it reports the screen landscape-ordered, so 800x1280 gives
    /// 1280x800.
    /// </summary>
    static public Resolution GetScreenSize()
    {
        Resolution oResult = new Resolution();
        if (m_bRenderToTextureMode)
        {
            oResult.width = N_DEFAULT_SCREEN_WIDTH;
            oResult.height = N_DEFAULT_SCREEN_HEIGHT;
        }
        else
        {
            oResult.width = Mathf.Max(Screen.width, Screen.height);
            oResult.height = Mathf.Min(Screen.width, Screen.height);
        }

        return oResult;
    }
}
