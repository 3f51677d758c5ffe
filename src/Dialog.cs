/*
 * Runs a level's scripted dialog from an XML file. The constructor hides the HUD, adds a skip
 * button for levels below NumLevels, and calls LoadDialog. LoadDialog sends bgm, bg, npc and state
 * elements to loaders that start music, place backgrounds, register NPC entities and fill parallel
 * per-state lists. Each UpdateDialog call moves one state forward: it shows a popup or a talker's
 * sentence, plays that state's clip with the music faded, and steps every entity, and once the
 * states run out it shows the begin button. Update restores the music volume when the clip stops.
 */
using UnityEngine;
using System.Collections.Generic;
using System.IO;
using System.Xml;

public class Dialog : GameScene
{
    private List<GameObject> m_objects; /**< GameObjects related to the dialog */
    private List<AudioClip> m_sounds; /**< Dialog sounds */
    /// <summary>
    /// Indexed by state number, in step with the other per-state lists; its Count is what
    /// UpdateDialog compares against to decide whether a state remains.
    /// </summary>
    private List<string> m_sTexts; /**< Each state's text (key in lang) */
    private List<string> m_sTitles; /**> Each state's title (key in lang) */
    private List<float> m_fArrowOffset; /**> Each state's arrow offset (for bubble sprites) */
    /// <summary>
    /// A negative talker (the default -1) makes UpdateDialog show a popup; zero or more sends the
    /// value to ShowSentence.
    /// </summary>
    private List<int> m_nTalker; /**> Each state's talker */
    private List<bool> m_bCharByChar; /**> Each state's flag on letter displat */
    private UIActionBtn m_skipButton; /**> btnSkip instance */
    private int m_nCurrentState; /**> Dialog's current state */
    /// <summary>
    /// Stays -1 until UpdateDialog plays a clip; only values of zero or more are stopped.
    /// </summary>
    private int m_nSound; /**> Id of last played sound */
    private int m_nBGM; /**> Id of the BGM sound played */

	/*! Constructor : create btnSkip, hide hud and load dialog */
	public Dialog(int nLevel)
    {
        Hud hud = GameSingleton.Instance.Hud;
        m_objects = new List<GameObject>();
        m_sounds = new List<AudioClip>();
        m_sTexts = new List<string>();
        m_sTitles = new List<string>();
        m_fArrowOffset = new List<float>();
        m_nTalker = new List<int>();
        m_bCharByChar = new List<bool>();
        // Starting at -1 means the first UpdateDialog call, made at the end of this constructor,
        // shows state 0.
        m_nCurrentState = m_nSound = -1;

        // Levels at or past NumLevels get no skip button, so m_skipButton stays null and Destroy
        // checks for that.
        if (nLevel < GameSingleton.Instance.NumLevels)
        {
            // Create skip button
            GameObject go = GameSingleton.Instance.InstantiateObject(Resources.Load("Prefabs/btnSkip"), true) as GameObject;
            m_skipButton = go.GetComponent<UIActionBtn>();
            m_skipButton.AddValueChangedDelegate(OnSkipPress);
        }

        hud.ShowHideAccueilHud(false, false);
        hud.ShowHideLevelHud(false, false);
        hud.ShowHideQuizzHud(false);
        hud.ToggleHelpButton(false);
        hud.ToggleNextLevelButton(false);
        hud.SetLevelText(1, nLevel);
        hud.InitPopupSkin();

        // Loading must come first: UpdateDialog reads the per-state lists that LoadDialog fills.
        LoadDialog(nLevel);
        this.UpdateDialog();
	}

    public override void Update()
    {
        // Runs every frame, so the music goes back to full BGM volume as soon as the current voice
        // clip is no longer playing.
        if (GameSingleton.Instance.IsSoundPlayed(m_nSound) == false)
        {
            GameSingleton.Instance.SetVolume(m_nBGM, GameSingleton.BGM_VOLUME);
        }
    }

    /*! Load a game and destroy btnSkip */
    private void OnSkipPress(IUIObject obj)
    {
        // Start a game
        GameSingleton.Instance.Hud.ShowBeginButton();
        // Triggers the begin handler right after showing its button, then destroys the pressed
        // skip button's object.
        GameSingleton.Instance.Hud.OnBeginPress(obj);
        GameSingleton.Instance.DestroyObj(obj.gameObject);
    }

    /*! Destroy GameObject's instances */
	public override void Destroy()
    {
        foreach (GameObject go in m_objects)
        {
            GameSingleton.Instance.DestroyObj(go);
        }
        if (m_skipButton != null)
        {
            GameSingleton.Instance.DestroyObj(m_skipButton.gameObject);
        }
        // NPCs are not in m_objects; they live in EntityManager and are removed here.
        EntityManager.Instance.ClearEntities();
        GameSingleton.Instance.StopSound(-1);
    }

    /*! Load the dialog's structure */
    private void LoadDialog(int nLevel)
    {
        string sXml = Tools.LoadTextFile("Config/dialog" + nLevel);
        // An empty file gives zero states, so the first UpdateDialog goes straight to the begin
        // button.
        if (sXml != string.Empty)
        {
            XmlReader xmlReader = XmlReader.Create(new StringReader(sXml));
            while (xmlReader.Read())
            {
                if (xmlReader.NodeType == XmlNodeType.Element)
                {
                    switch (xmlReader.Name)
                    {
                        case "bgm":
                            this.LoadBGM(ref xmlReader);
                            break;
                        case "bg":
                            this.LoadBackground(ref xmlReader);
                            break;
                        case "npc":
                            this.LoadNPC(ref xmlReader);
                            break;
                        case "state":
                            // LoadState reads the reader on to the closing state tag, so npc
                            // elements nested in a state go to LoadState and not to LoadNPC.
                            this.LoadState(ref xmlReader);
                            break;
                    }
                }
            }
        }
    }

    /*! Load the background music */
    private void LoadBGM(ref XmlReader xr)
    {
        string sBGM = Tools.GetXmlStringAttribute(ref xr, "asset", string.Empty);
        // The returned id is kept so Update and UpdateDialog can change this track's volume.
        m_nBGM = GameSingleton.Instance.PlaySound(Object.Instantiate(Resources.Load("Sounds/Dialogs/BGM/" + sBGM)) as AudioClip, true, true, GameSingleton.BGM_VOLUME);
    }

    /*! Load a background */
    private void LoadBackground(ref XmlReader xr)
    {
        string sBG = Tools.GetXmlStringAttribute(ref xr, "asset", string.Empty);
        Vector3 vPos = Vector3.zero;
        vPos.x = Tools.GetXmlFloatAttribute(ref xr, "x", 0.0f);
        vPos.y = Tools.GetXmlFloatAttribute(ref xr, "y", 0.0f);
        // Backgrounds get z 400 and NPCs z 100; x and y are added to the prefab's own local
        // position, not put in its place.
        vPos.z = 400.0f;

        // Instantiate and add to our GameObject's list
        GameObject go = GameSingleton.Instance.InstantiateObject(Resources.Load("Prefabs/Backgrounds/" + sBG), true) as GameObject;
        go.name = sBG;
        go.transform.localPosition += vPos;
        m_objects.Add(go);
    }

    /*! Load a NPC */
    private void LoadNPC(ref XmlReader xr)
    {
        // The same sKey is the object's name and its entity key; npc elements inside a state look
        // the NPC up by it, so the NPC must be declared before those states.
        string sKey = xr.GetAttribute("sKey");
        string sNPC = Tools.GetXmlStringAttribute(ref xr, "asset", string.Empty);
        Vector3 vPos = Vector3.zero;
        vPos.x = Tools.GetXmlFloatAttribute(ref xr, "x", 0.0f);
        vPos.y = Tools.GetXmlFloatAttribute(ref xr, "y", 0.0f);
        vPos.z = 100.0f;

        GameObject go = GameSingleton.Instance.InstantiateObject(Resources.Load("Prefabs/NPCs/" + sNPC), true) as GameObject;
        go.name = sKey;
        go.transform.localPosition += vPos;
        NPC npc = go.AddComponent<NPC>();
        EntityManager.Instance.AddEntity(sKey, npc);
    }

    /*! Load a state */
    private void LoadState(ref XmlReader xr)
    {
        // Talker, charByChar and arrowOffset come from the state element itself, before its
        // children are read.
        m_nTalker.Add(Tools.GetXmlIntAttribute(ref xr, "talker", -1));
        m_bCharByChar.Add(Tools.GetXmlBoolAttribute(ref xr, "charByChar", false));
        // For panel with arrow
        m_fArrowOffset.Add(Tools.GetXmlFloatAttribute(ref xr, "arrowOffset", 0.0f));
        string sKey;
        NPC npc;
        bool bFoundTitle = false;
        bool bFoundSound = false;

        while (xr.Read())
        {
            if (xr.NodeType == XmlNodeType.Element)
            {
                switch (xr.Name)
                {
                    case "npc":
                        sKey = xr.GetAttribute("sKey");
                        npc = EntityManager.Instance.GetEntity(sKey) as NPC;
                        // Adds the anim value as a state on that NPC; UpdateDialog calls
                        // UpdateState on every entity once per step.
                        npc.AddState(Tools.GetXmlIntAttribute(ref xr, "anim", 0));
                        break;
                    case "txt":
                        // Texts get no padding, unlike titles and sounds, so every state needs a
                        // txt element to keep the indices aligned.
                        m_sTexts.Add(xr.GetAttribute("sKey"));
                        break;
                    case "title":
                        m_sTitles.Add(xr.GetAttribute("sKey"));
                        bFoundTitle = true;
                        break;
                    case "snd":
                        m_sounds.Add(Resources.Load("Sounds/Dialogs/" + xr.GetAttribute("sKey")) as AudioClip);
                        bFoundSound = true;
                        break;
                }
            }
            else if (xr.NodeType == XmlNodeType.EndElement)
            {
                if (xr.Name == "state")
                {
                    // Padding keeps titles and sounds the same length as the state count: with a
                    // title only on state 0, m_sTitles becomes ["t0", ""].
                    if (bFoundTitle == false)
                    {
                        // No title ? We add an empty one
                        m_sTitles.Add(string.Empty);
                    }
                    if (bFoundSound == false)
                    {
                        // No sound ? We add an empty one
                        m_sounds.Add(null);
                    }
                    // The reader stays on the closing state tag; the outer loop in LoadDialog
                    // reads on from there.
                    break;
                }
            }
        }
    }

    /*! Display the dialog's next state */
    public override void UpdateDialog()
    {
        GameSingleton game = GameSingleton.Instance;
        // After the constructor the value is 0; each next press makes it 1, 2 and so on.
        ++m_nCurrentState;

        if (m_nSound >= 0)
        {
            GameSingleton.Instance.StopSound(m_nSound);
        }
        if (m_sTexts != null && m_sTexts.Count > m_nCurrentState)
        {
            if (m_nTalker[m_nCurrentState] < 0)
            {
                 game.Hud.ShowPopup(m_sTexts[m_nCurrentState], m_sTitles[m_nCurrentState], m_bCharByChar[m_nCurrentState]);
            }
            else
            {
                game.Hud.ShowSentence(m_sTexts[m_nCurrentState], m_fArrowOffset[m_nCurrentState], m_nTalker[m_nCurrentState]);
            }
            if (m_sounds != null && m_sounds.Count > m_nCurrentState)
            {
                // A state with no snd element passes its padded null clip here.
                m_nSound = GameSingleton.Instance.PlaySound(m_sounds[m_nCurrentState], false, true, -1.0f);
                // The music is faded while the clip plays; Update puts the volume back.
                GameSingleton.Instance.SetVolume(m_nBGM, GameSingleton.BGM_VOLUME_FADED);
            }

            // Update NPC
            foreach (KeyValuePair<string, Entity> pair in EntityManager.Instance.GetEntities())
            {
                pair.Value.UpdateState();
            }
        }
        else
        {
            // Update NPC
            foreach (KeyValuePair<string, Entity> pair in EntityManager.Instance.GetEntities())
            {
                pair.Value.UpdateState();
            }
            // Past the last state the entities still get one last UpdateState before the begin
            // button appears.
            game.Hud.ShowBeginButton();
        }
    }
}
