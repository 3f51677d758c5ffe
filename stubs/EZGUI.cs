// Stand-in for the EZ GUI package (SpriteRoot, Sprite, PackedSprite, SpriteText, UIButton, UIManager,
// POINTER_INFO, IUIObject), written for this project from the calls that its scripts make; it is not
// EZ GUI. Sprites only keep their state (anim, UVs, size, anchor, colour, hidden); texts wrap their
// lines at maxWidth with characters half as wide as they are high. Input reaches a button through
// OnInput, as EZ GUI's UIManager hands it on.
using System;
using System.Collections.Generic;
using UnityEngine;

public interface IUIObject
{
	GameObject gameObject { get; }
	string name { get; }
}

public delegate void EZValueChangedDelegate(IUIObject obj);
public delegate void EZInputDelegate(ref POINTER_INFO ptr);

public struct POINTER_INFO
{
	public enum INPUT_EVENT { NO_CHANGE, PRESS, RELEASE, TAP, MOVE, MOVE_OFF, RELEASE_OFF, DRAG }

	public INPUT_EVENT evt;
}

public class SpriteRoot : MonoBehaviour
{
	public enum ANCHOR_METHOD { UPPER_LEFT, UPPER_CENTER, UPPER_RIGHT, MIDDLE_LEFT, MIDDLE_CENTER, MIDDLE_RIGHT, BOTTOM_LEFT, BOTTOM_CENTER, BOTTOM_RIGHT }

	public Camera renderCamera;
	public float width = 32f;
	public float height = 32f;
	public ANCHOR_METHOD anchor;
	public Color color = Color.white;
	public Vector2 bleedCompensation;
	protected bool deleted;
	[SerializeField] private bool m_bHidden;
	[SerializeField] private Rect m_uvs = new Rect(0f, 0f, 1f, 1f);

	/*! Sizes the sprite for renderCamera: nothing to size without a renderer */
	public void SetCamera() { }

	public void SetAnchor(ANCHOR_METHOD anchorMethod) { anchor = anchorMethod; }
	public void SetBleedCompensation(float fX, float fY) { bleedCompensation = new Vector2(fX, fY); }
	public void Hide(bool bHide) { m_bHidden = bHide; }
	public bool IsHidden() { return m_bHidden; }
	public Rect GetUVs() { return m_uvs; }
	public void SetUVs(Rect uvs) { m_uvs = uvs; }
	public void SetColor(Color c) { color = c; }

	public void SetSize(float fWidth, float fHeight)
	{
		width = fWidth;
		height = fHeight;
	}

	public void Delete()
	{
		deleted = true;
		Hide(true);
	}
}

public class Sprite : SpriteRoot { }

public class PackedSprite : SpriteRoot
{
	[SerializeField] private int m_nAnim;
	[SerializeField] private int m_nFrame;
	[SerializeField] private bool m_bPaused;

	public int CurAnimIndex { get { return m_nAnim; } }

	public void PlayAnim(int nAnim) { PlayAnim(nAnim, 0); }

	public void PlayAnim(int nAnim, int nFrame)
	{
		m_nAnim = nAnim;
		m_nFrame = nFrame;
		m_bPaused = false;
	}

	public void PauseAnim() { m_bPaused = true; }
}

public class SpriteText : MonoBehaviour
{
	public enum Alignment_Type { Left, Center, Right }

	public Camera renderCamera;
	public bool pixelPerfect;
	public float maxWidth;
	public float characterSize = 20f;
	public float lineSpacing = 1.1f;
	public Color color = Color.white;
	public Alignment_Type alignment;
	[SerializeField] private string m_sText = string.Empty;

	public string Text { get { return m_sText; } set { m_sText = value ?? string.Empty; } }

	/*! Width of the widest displayed line */
	public float TotalWidth
	{
		get
		{
			int nWidest = 0;
			foreach (string sLine in DisplayLines())
				nWidest = Math.Max(nWidest, sLine.Length);
			return nWidest * characterSize * 0.5f;
		}
	}

	public int GetDisplayLineCount() { return DisplayLines().Count; }
	public void SetAlignment(Alignment_Type a) { alignment = a; }
	public void SetColor(Color c) { color = c; }

	/*! The text's lines, words wrapped at maxWidth when it is set */
	public List<string> DisplayLines()
	{
		List<string> lines = new List<string>();
		int nMaxChars = maxWidth > 0f ? Math.Max(1, (int)(maxWidth / (characterSize * 0.5f))) : int.MaxValue;
		foreach (string sParagraph in m_sText.Split('\n'))
		{
			string sLine = string.Empty;
			foreach (string sWord in sParagraph.Split(' '))
			{
				if (sLine.Length > 0 && sLine.Length + 1 + sWord.Length > nMaxChars)
				{
					lines.Add(sLine);
					sLine = sWord;
				}
				else
				{
					sLine = sLine.Length > 0 ? sLine + " " + sWord : sWord;
				}
			}
			lines.Add(sLine);
		}
		return lines;
	}
}

public class UIButton : SpriteRoot, IUIObject
{
	public enum CONTROL_STATE { NORMAL, OVER, ACTIVE, DISABLED }

	public bool repeat;
	public POINTER_INFO.INPUT_EVENT whenToInvoke = POINTER_INFO.INPUT_EVENT.TAP;
	protected bool m_controlIsEnabled = true;
	[SerializeField] private CONTROL_STATE m_state;
	private EZValueChangedDelegate m_changeDelegate;
	private EZInputDelegate m_inputDelegate;

	public CONTROL_STATE controlState { get { return m_state; } }

	/*! The label: the SpriteText under the button, made when there is none */
	public string Text
	{
		get { SpriteText label = Label(); return label != null ? label.Text : string.Empty; }
		set
		{
			SpriteText label = Label();
			if (label == null)
			{
				GameObject go = new GameObject("text");
				go.transform.parent = transform;
				label = go.AddComponent<SpriteText>();
			}
			label.Text = value;
		}
	}

	private SpriteText Label()
	{
		SpriteText[] labels = GetComponentsInChildren<SpriteText>(true);
		return labels.Length > 0 ? labels[0] : null;
	}

	public void SetControlState(CONTROL_STATE state)
	{
		m_state = state;
		m_controlIsEnabled = state != CONTROL_STATE.DISABLED;
	}

	public void SetValueChangedDelegate(EZValueChangedDelegate del) { m_changeDelegate = del; }
	public void AddValueChangedDelegate(EZValueChangedDelegate del) { m_changeDelegate += del; }
	public void AddInputDelegate(EZInputDelegate del) { m_inputDelegate += del; }

	/*! A deleted, disabled, hidden or inactive button does nothing; a press makes it ACTIVE,
	 * a release or tap NORMAL, and whenToInvoke calls its value changed delegates */
	public virtual void OnInput(ref POINTER_INFO ptr)
	{
		if (deleted || !m_controlIsEnabled || IsHidden() || !gameObject.active)
			return;
		if (m_inputDelegate != null)
			m_inputDelegate(ref ptr);
		if (ptr.evt == POINTER_INFO.INPUT_EVENT.PRESS)
			SetControlState(CONTROL_STATE.ACTIVE);
		else if (ptr.evt == POINTER_INFO.INPUT_EVENT.TAP || ptr.evt == POINTER_INFO.INPUT_EVENT.RELEASE)
			SetControlState(CONTROL_STATE.NORMAL);
		if (ptr.evt == whenToInvoke && m_changeDelegate != null)
			m_changeDelegate(this);
	}
}

public class UIManager : MonoBehaviour
{
	public enum RAY_ACTIVE_STATE { Inactive, Momentary, Constant }

	private static UIManager s_instance;

	public RAY_ACTIVE_STATE RayActive;
	/*! Maps the mouse position before the rays are cast */
	public Func<Vector3, Vector3> m_cbkRemapPosition;

	public static UIManager instance
	{
		get
		{
			if (s_instance == null)
				s_instance = new GameObject("UIManager").AddComponent<UIManager>();
			return s_instance;
		}
	}
}
