/*
 * Loads localized strings from two CSV text resources into one dictionary per language, serves
 * them by id for the selected language, and notifies listeners when that language changes.
 * InitalizeDictionaries first reads the language list from "Langs", then fills one dictionary per
 * language from the matching column of "Texts", both through ParseCSV. The m_bIsInitialized flag
 * guards this, so each language switch clears it to force a full reload. The selected index is
 * read from PlayerPrefs on Awake, clamped to the loaded languages, and written back after every
 * switch.
 */
using UnityEngine;
using System.Collections.Generic;

public class LangManager : MonoBehaviour
{
	/// <summary>
	/// Index into m_langs and m_texts, brought back into 0..Count-1 by the clamp at the end of
	/// InitalizeDictionaries.
	/// </summary>
	private int 												m_nCurrentLanguage;
	private bool 												m_bIsInitialized;
	
	private List<string>										m_langs;
	/// <summary>
	/// One dictionary per entry of m_langs, in the same order, mapping text id to translated text.
	/// </summary>
	private List<Dictionary<string, string>>					m_texts;
	
	private LanguageChangedDelegate								m_languageDelegate;
	
	
	private static LangManager m_instance	= null;
	
	
	void Awake()
	{		
		// Defaults to 1 when nothing is stored; a larger stored value is clamped during
		// initialization, e.g. 5 with three languages becomes 2.
		m_nCurrentLanguage							= PlayerPrefs.GetInt( "Language", 1 );
		InitalizeDictionaries();
	}

	
	private void InitalizeDictionaries()
	{
		if( !m_bIsInitialized )
		{
			m_langs							= new List<string>();
			m_texts							= new List<Dictionary<string, string>>();
			
			ParseCSV( "Langs", 0, null );
			
			for( int i = 0; i < m_langs.Count; i++ )
			{
				m_texts.Add( new Dictionary<string, string>() );
	
				ParseCSV( "Texts", i, m_texts[i] );
			}
		
			m_bIsInitialized				= true;
			// With an empty language list this yields 0.
			m_nCurrentLanguage				= Mathf.Max( 0, Mathf.Min( m_nCurrentLanguage, m_langs.Count - 1 ) );
		}
	}
	
	private void ParseCSV( string sName, int nColumn, Dictionary<string, string> dictionnary )
	{
		string sPath 							= @"Texts/" + sName ;
		
		string sFile							= null;
		
		TextAsset txt							= Resources.Load( sPath ) as TextAsset;
		if( txt != null )
		{
			sFile								= txt.ToString();
		}
						
		if( sFile != null && sFile != string.Empty )
		{
			if( sFile[0] == '\uFEFF' )
				sFile								= sFile.Substring( 1 );
			string[] lines						= sFile.Split( new char[] { '\n' } );
												
			
			// Starts at 1 so the first line is skipped as a header.
			for( int i = 1; i < lines.Length; i++ )
			{
				// Two-character \n sequences in the file become real line breaks.
				string parsedLine				= lines[i].Replace("\\n", "\n");
				string[] values					= parsedLine.Split(new char[] { ';' });
				
				// Rows without the wanted column are dropped; for language i the text is column
				// i+1, so the row "HELLO;Hello;Bonjour" gives "Bonjour" for i = 1.
				if( values.Length > nColumn + 1 )
				{	
					if( dictionnary == null )
					{
						m_langs.Add( values[0] );
					}
					else
					{
						dictionnary[ values[0] ] = values[ nColumn + 1 ];
					}
				}
			}
		}
		else
		{
			Debug.LogError( sPath + " is missing !" );
		}
	}
	
	public string GetString( string sId )
	{
		if( string.IsNullOrEmpty( sId ) )
		{
			return( string.Empty );
		}
		
		if( m_texts == null )
			InitalizeDictionaries();
		
		string sValue						= string.Empty ;
		if ( m_texts != null )
			m_texts[m_nCurrentLanguage].TryGetValue( sId, out sValue );
		

		if( sValue == null )
		{
			return( string.Empty );
		}

		return( sValue );
	}
	
	public string GetCurrentLanguageName()
	{
		return( m_langs[ m_nCurrentLanguage ] );
	}
	
	public void ChangeCurrentLanguage( bool bForward )
	{
		if( bForward )
		{
			if( m_nCurrentLanguage + 1 < m_langs.Count )
			{
				m_nCurrentLanguage++;
			}
			else
			{
				m_nCurrentLanguage			= 0;
			}
		}
		else
		{
			if( m_nCurrentLanguage > 0 )
			{
				m_nCurrentLanguage--;
			}
			else
			{
				m_nCurrentLanguage			= m_langs.Count - 1;
			}
		}
		
		// Clearing the flag makes InitalizeDictionaries reparse both files and re-clamp the index
		// before listeners run.
		m_bIsInitialized					= false;
		InitalizeDictionaries();
		
		if( m_languageDelegate != null )
		{
			m_languageDelegate();
		}
		
		PlayerPrefs.SetInt( "Language", m_nCurrentLanguage );
	}
	
	public void ChangeCurrentLanguage( int nId )
	{
		m_nCurrentLanguage					= nId;
		m_bIsInitialized			   = false;
		InitalizeDictionaries();
		
		if( m_languageDelegate != null )
		{
			m_languageDelegate();
		}
		PlayerPrefs.SetInt( "Language", m_nCurrentLanguage );
	}
		
	public static LangManager Instance
	{
		get
		{
			if( m_instance == null )
			{
				// Created on first access and kept across scene loads.
				GameObject singleton	= new GameObject( "LangManager" );
				m_instance				= singleton.AddComponent<LangManager>();
				DontDestroyOnLoad(m_instance);
			}
			return m_instance;
		}
	}
	
	public void SetLanguageChangedDelegate( LanguageChangedDelegate del )
	{
		// Replaces every listener added before, unlike AddLanguageChangedDelegate.
		m_languageDelegate = del;
	}
	
	public void AddLanguageChangedDelegate( LanguageChangedDelegate del )
	{
		m_languageDelegate += del;
	}
	
	public void RemoveLanguageChangedDelegate( LanguageChangedDelegate del )
	{
		m_languageDelegate -= del;
	}
}
