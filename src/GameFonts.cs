/*
 * Stores, as a Unity ScriptableObject, the fonts and font sizes to use for each writing alphabet.
 * A FontConfigList holds one FontConfig per FontAlphabet value. Each config has a normal, HUD and
 * dynamic font and a FontSizeChart with one FontSizing per FontSizeCategory. The outer getters and
 * setters map an e_Languages value to an alphabet through GetAlphabet, then look up the matching
 * config. A missing config gives null fonts or the default size of 24 rather than an exception.
 * GetFontLanguages inverts the mapping to list which languages use each font.
 */
using System.Collections.Generic;
using System;

using UnityEngine;

[Serializable]
public class GameFonts : ScriptableObject
{
	[Serializable]
	public class FontConfigList
	{
		[SerializeField]
		public List<FontConfig> fonts = null;		// all the FontConfigs for each alphabet

		/// <summary>
		/// Builds one config per FontAlphabet enum value, in the order Enum.GetValues returns them.
		/// </summary>
		public FontConfigList()
		{
			FontAlphabet[] alphas = GetAlphabets();
			fonts = new List<FontConfig>( alphas.Length );
			for( int i=0; i < alphas.Length; ++i )
				fonts.Add( new FontConfig( alphas[i] ) );
				
		}
		
		public FontConfig GetFontConfig( FontAlphabet alphabet )
		{
			// List.Find returns the first config whose alphabet matches, or null when none does,
			// and each caller checks for that null.
			return fonts.Find( c => c.alphabet == alphabet );
		}
		
		public Font GetFont( FontAlphabet alphabet, bool dynamic=false )
		{
			FontConfig config = GetFontConfig( alphabet );
			if (config == null)
				return null;

			return config.GetFont( dynamic );
		}

		public Font GetHUDFont( FontAlphabet alphabet )
		{
			FontConfig config = GetFontConfig( alphabet );
			if (config == null)
				return null;

			return config.HUDFont;
		}

		public int GetFontSize( FontAlphabet alphabet, FontSizeCategory size )
		{
			FontConfig config = GetFontConfig( alphabet );
			if (config == null)
				return FontSizing.DEFAULT_FONTSIZE;

			return config.GetFontSize( size );
		}			
	}

	[Serializable]
	public class FontConfig
	{
		[SerializeField]
		public FontAlphabet alphabet = FontAlphabet.Latin;	// which alphabet this config applies to
		[SerializeField]
		public Font font = null;							// font to use for this alphabet (if not dynamic)
		[SerializeField]
		public Font HUDFont = null;							// font to use for HUD w/ this alphabet
		[SerializeField]
		public Font dynamicFont = null;						// dynamic font to use for this alphabet (if dynamic)
		[SerializeField]
		public FontSizeChart sizeChart = new FontSizeChart();		// which font sizes to use for this alphabet

		public FontConfig( FontAlphabet ab )
		{
			alphabet = ab;
		}
		
		public Font GetFont( bool dynamic=false )
		{
			// A dynamic request is valid only when dynamicFont is set and reports Font.dynamic as
			// true. Otherwise only font must be non-null. An invalid request returns null even if
			// the other slot is filled.
			if (!IsValid( dynamic ))
				return null;
			return dynamic ? this.dynamicFont : this.font;
		}

		public int GetFontSize( FontSizeCategory sizeCat )
		{
			return sizeChart.GetFontSize( sizeCat );
		}

		public bool IsValid( bool dynamic=false )
		{
			return (dynamic ? ((dynamicFont != null) && dynamicFont.dynamic) : (font != null));
		}
	}

	[Serializable]
	public class FontSizeChart
	{
		[SerializeField]
		public List<FontSizing> sizes = null;

		public FontSizeChart()
		{
			FontSizeCategory[] all = GetSizeCategories();
			sizes = new List<FontSizing>( all.Length );
			for( int i=0; i < all.Length; ++i )
				sizes.Add( new FontSizing( all[i] ) );
		}

		public int GetFontSize( FontSizeCategory sizeCat )
		{
			// Uses the first entry for the category. If there is none, the result is 24.
			FontSizing ret = sizes.Find( f => f.sizeCategory == sizeCat );
			if (ret == null)
				return FontSizing.DEFAULT_FONTSIZE;
			return ret.fontSize;
		}
	}

	[Serializable]
	public class FontSizing
	{
		public const int DEFAULT_FONTSIZE = 24;

		[SerializeField]
		public FontSizeCategory sizeCategory = FontSizeCategory.SMALL;
		[SerializeField]
		public int fontSize = DEFAULT_FONTSIZE;

		public FontSizing( FontSizeCategory categ )
		{
			sizeCategory = categ;
			// DYNAMIC starts at -1, while every other category starts at 24.
			fontSize = (categ == FontSizeCategory.DYNAMIC) ? -1 : DEFAULT_FONTSIZE;
		}
	}

	public static FontAlphabet[] GetAlphabets()
	{
		// Enum.GetValues returns a FontAlphabet[] at runtime, so the as cast yields a typed array.
		return System.Enum.GetValues( typeof(FontAlphabet) ) as FontAlphabet[];
	}

	public static FontSizeCategory[] GetSizeCategories()
	{
		return System.Enum.GetValues( typeof(FontSizeCategory) ) as FontSizeCategory[];
	}

	public FontConfigList fonts = new FontConfigList();			// list of configurations for each alphabet's fonts
	
	private FontAlphabet GetAlphabet( e_Languages language )
	{
		FontAlphabet alphabet = FontAlphabet.Latin;

		// The default label shares the Latin branch, so any language without its own case below
		// maps to Latin.
		switch( language )
		{
		  case e_Languages.eL_English:
		  case e_Languages.eL_French:
		  case e_Languages.eL_Italian:
		  case e_Languages.eL_German:
		  case e_Languages.eL_Spanish:
		  case e_Languages.eL_Portuguese:
		  case e_Languages.eL_Dutch:
		  case e_Languages.eL_Portuguese_br:
		  default:
			alphabet = FontAlphabet.Latin;
			break;
		  case e_Languages.eL_Chinese:
			alphabet = FontAlphabet.Chinese;
			break;
		  case e_Languages.eL_Korean:
			alphabet = FontAlphabet.Korean;
			break;
		  case e_Languages.eL_Japanese:
			alphabet = FontAlphabet.Japanese;
			break;
		  case e_Languages.eL_Russian:
			alphabet = FontAlphabet.Cyrillic;
			break;
		}
		
		return alphabet;
	}

	public Font GetHUDFont( FontAlphabet alphabet )
	{
		return fonts.GetHUDFont( alphabet );
	}
	public Font GetHUDFont( e_Languages language )
	{
		return GetHUDFont( GetAlphabet( language ) );
	}
	
	/// <summary>
	/// Does nothing when no config exists for the alphabet. SetFont behaves the same way.
	/// </summary>
	public void SetHUDFont( FontAlphabet alphabet, Font f )
	{
		FontConfig config = fonts.GetFontConfig( alphabet );
		if (config != null)
			config.HUDFont = f;
	}
	
	public Font GetFont( FontAlphabet alphabet, bool dynamic=false )
	{
		return fonts.GetFont( alphabet, dynamic );
	}
	public Font GetFont( e_Languages language, bool dynamic=false )
	{
		return GetFont( GetAlphabet( language ), dynamic );
	}
	public void SetFont( FontAlphabet alphabet, Font f, bool dynamic=false )
	{
		FontConfig config = fonts.GetFontConfig( alphabet );
		if (config != null)
		{
			// The dynamic flag only chooses which slot receives f. A non-dynamic font stored in
			// dynamicFont is kept, but GetFont with dynamic true will return null for it.
			if (dynamic)
				config.dynamicFont = f;
			else
				config.font = f;
		}
	}
	
	public int GetFontSize( FontAlphabet alphabet, FontSizeCategory size )
	{
		return fonts.GetFontSize( alphabet, size );
	}
	public int GetFontSize( e_Languages language, FontSizeCategory size )
	{
		return GetFontSize( GetAlphabet( language ), size );
	}
	/// <summary>
	/// Takes the largest size over every category. Because it starts from 0, DYNAMIC's -1 never
	/// wins. For example, SMALL 24 and DYNAMIC -1 give 24, and if every category held -1 the result
	/// would be 0.
	/// </summary>
	public int GetMaxFontSize( FontAlphabet alphabet )
	{
		FontSizeCategory[] sizes = GetSizeCategories();
		int maxSize = 0;
		foreach( FontSizeCategory size in sizes )
		{
			maxSize = Mathf.Max( maxSize, GetFontSize( alphabet, size ) );
		}
		return maxSize;
	}
	
	public int GetMaxFontSize( e_Languages language )
	{
		return GetMaxFontSize( GetAlphabet( language ) );
	}
	
	/// <summary>
	/// Maps each non-null font to the languages that use it. It visits every e_Languages value and
	/// its alphabet's regular font, and also the dynamic and HUD fonts when those flags are set.
	/// </summary>
	public Dictionary<Font, List<e_Languages>> GetFontLanguages( bool includeDynamicFont=false, bool includeHUDFont=false )
	{
		Dictionary<Font, List<e_Languages>> ret = new Dictionary<Font, List<e_Languages>>();
		foreach( e_Languages language in Enum.GetValues( typeof( e_Languages ) ) )
		{
			FontAlphabet alphabet = GetAlphabet( language );
			List<Font> fonts = new List<Font>();
			fonts.Add( GetFont( alphabet, false ) );
			if (includeDynamicFont)
				fonts.Add ( GetFont( alphabet, true ) );
			if (includeHUDFont)
				fonts.Add( GetHUDFont( alphabet ) );
			foreach( Font f in fonts )
			{
				// Null fonts are skipped, so a language whose alphabet has no valid font appears
				// under no key.
				if (f == null)
					continue;
				// A language is added once per slot holding the font. If the same Font is both the
				// regular and HUD font for an alphabet, the language appears twice in that list.
				if (!ret.ContainsKey( f ) )
					ret.Add( f, new List<e_Languages>() { language } );
				else
					ret[ f ].Add( language );
			}
		}
		return ret;
	}
}
