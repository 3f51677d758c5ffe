/*
 * Static helpers that load text resources and read typed XML attributes, falling back to a default
 * when an attribute is missing.
 */
using UnityEngine;
using System.Xml;

// This class is a simple tool
public class Tools
{
	#region Files
	/// <summary>
	/// Returns an empty string when the resource is missing or empty, and strips a leading byte
	/// order mark.
	/// </summary>
	public static string LoadTextFile( string sFileName )
	{
		string sFile						= string.Empty;
		
		TextAsset txt						= Resources.Load( sFileName ) as TextAsset;
		if( txt != null )
		{
			sFile							= txt.ToString();
		}
						
		if( !string.IsNullOrEmpty( sFile ) )
		{
			if( sFile[0] == '\uFEFF' )
				sFile						= sFile.Substring(1);
		}
		
		return( sFile );
	}
	#endregion
	
	#region attributes
	public static string GetXmlStringAttribute( ref XmlReader xr, string sName, string sDefaultValue )
	{
		try
		{
			string sValue					= xr.GetAttribute( sName );
			if( sValue == null )
				sValue						= sDefaultValue;
			return( sValue );
		}
		catch( System.ArgumentNullException )
		{
			return( sDefaultValue );
		}
	}
	
	public static int GetXmlIntAttribute( ref XmlReader xr, string sName, int nDefaultValue )
	{
		try
		{
			// A missing attribute gives null, which int.Parse rejects with ArgumentNullException,
			// so the default is returned.
			int nValue						= int.Parse( xr.GetAttribute( sName ) );
			return( nValue );
		}
		catch( System.ArgumentNullException )
		{
			return( nDefaultValue );
		}
	}
	
	public static float GetXmlFloatAttribute( ref XmlReader xr, string sName, float fDefaultValue )
	{
		try
		{
			// The invariant culture makes "0.5" parse the same under any system locale; a missing
			// attribute returns the default as above.
			float fValue					= float.Parse( xr.GetAttribute( sName ), System.Globalization.CultureInfo.InvariantCulture );
			return( fValue );
		}
		catch( System.ArgumentNullException )
		{
			return( fDefaultValue );
		}
	}
	
	public static bool GetXmlBoolAttribute( ref XmlReader xr, string sName, bool bDefaultValue )
	{
		try
		{
			string sValue					= xr.GetAttribute( sName );
			return( ReadBool( sValue, bDefaultValue ) );
		}
		catch( System.ArgumentNullException )
		{
			return( bDefaultValue );
		}
	}
	
	public static bool ReadBool( string sValue, bool bDefault )
	{
		if( sValue != null && sValue != string.Empty )
		{
			// Case-insensitive: FALSE, OFF, NO and 0 give false; TRUE, ON, YES, 1 and -1 give
			// true; anything else, null or empty gives bDefault.
			switch( sValue.ToUpper() )
			{
				case "FALSE":
				case "OFF":
				case "NO":
				case "0":
					return( false );
					
				case "TRUE":
				case "ON":
				case "YES":
				case "1":
				case "-1":
					return( true );
			}
		}
		return( bDefault );
	}
	#endregion
}
