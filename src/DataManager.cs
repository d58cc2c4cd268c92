/*
 * Holds the chosen team IDs and maps a TeamID to cached TeamData, whose colour and country code
 * come from two parallel arrays.
 */
using UnityEngine;

public static class DataManager {
	public static TeamID netplayTeam { get; set; }
	public static TeamID homeTeam { get; set; }
	public static TeamID awayTeam { get; set; }

	public static TeamData homeTeamData { get { return GetTeamData( homeTeam ); } }
	public static TeamData awayTeamData { get { return GetTeamData( awayTeam ); } }

	static readonly string[] countryCodes = {
		"ARG", "BEL", "BRA", "CRO", "ENG", "FRA", "GER", "ITA", "JPN", "MEX", "NED", "POR", "ESP", "SWE", "URU", "USA",
	};
	static readonly Color[] colors = {
		new Color( 0.46f, 0.67f, 0.86f ), new Color( 0.8f, 0.1f, 0.15f ), new Color( 1f, 0.85f, 0.1f ), new Color( 0.9f, 0.1f, 0.1f ),
		Color.white, new Color( 0.1f, 0.2f, 0.6f ), Color.white, new Color( 0.1f, 0.35f, 0.75f ),
		new Color( 0.1f, 0.15f, 0.5f ), new Color( 0f, 0.45f, 0.25f ), new Color( 1f, 0.45f, 0f ), new Color( 0.7f, 0f, 0.1f ),
		new Color( 0.8f, 0f, 0f ), new Color( 1f, 0.85f, 0f ), new Color( 0.45f, 0.7f, 0.95f ), new Color( 0.05f, 0.1f, 0.35f ),
	};
	static TeamData[] teams;

	/// <summary>
	/// The team's colour, country code and flag; the flag is a blank placeholder sheet.
	/// </summary>
	public static TeamData GetTeamData( TeamID team ) {
		// The cache and each entry are built on first request, so repeated calls for one team
		// return the same object and its flag texture is made once.
		if( teams == null ) teams = new TeamData[countryCodes.Length];
		// The enum's value indexes both arrays directly, so every TeamID must stay below their 16
		// entries and keep their order.
		int i = (int)team;
		if( teams[i] == null ) teams[i] = new TeamData { color = colors[i], countryCode = countryCodes[i], flag = new Texture2D( 64, 32, TextureFormat.RGBA32, false, false ) };
		return teams[i];
	}
}
