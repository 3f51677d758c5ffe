/*
 * Keeps a SpriteText in its children showing the translation of m_sTextID, refreshing it when the
 * id changes or LangManager reports a language change.
 */
using UnityEngine;

public class TranslationScript : MonoBehaviour
{
    public  string              m_sTextID;
    private SpriteText          m_spriteText;

    
    public string TextID
    {
        get
        {
            return m_sTextID;
        }
        set
        {
            // Empty or unchanged ids are ignored, so no refresh happens.
            if( !string.IsNullOrEmpty( value ) && m_sTextID != value )
            {
				m_sTextID				= value;
				UpdateText();	
            }
        }
    }
    
    private void Awake()
    {
		m_spriteText				= GetComponentInChildren<SpriteText>();
		
		if( m_spriteText == null )
		{
			Debug.Log( "## TranslationScript ## spriteText not set in " + name, this );
		}
		
        LangManager.Instance.AddLanguageChangedDelegate( new LanguageChangedDelegate( LanguageChangeDelegate ) );
        
		if ( string.IsNullOrEmpty( m_sTextID ) )
        {
			Debug.Log( "## TranslationScript ## TextId not set in " + name, this );
        }
        else
        {
			string locText			= LangManager.Instance.GetString( m_sTextID );
			
			// GetString returns an empty string for an unknown id, so that case is logged here.
			if( locText == string.Empty )
			{
				Debug.Log( "## TranslationScript ## Wrong textId in " + name, this );
			}
		}
		
        UpdateText();
    }
    
    private void OnDestroy()
    {
        // A new delegate over the same method and target equals the one added in Awake, so this
        // removes it.
        LangManager.Instance.RemoveLanguageChangedDelegate( new LanguageChangedDelegate( LanguageChangeDelegate ) );
    }
    
    private void LanguageChangeDelegate()
    {
        UpdateText();
    }
    
    public void UpdateText()
	{
		string locText				= LangManager.Instance.GetString( m_sTextID );
		
		if( locText != null && m_spriteText != null )
		{
			m_spriteText.Text		= locText;
		}
	}
}
