/*
 * Plain data for one team: a colour, a flag texture and a country code.
 */
using UnityEngine;

public class TeamData {
	public Color color;
	public Texture2D flag;
	public string countryCode;
}
