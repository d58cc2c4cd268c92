/// <summary>
/// Sixteen national teams in alphabetical order, with Argentina as value zero.
/// </summary>
public enum TeamID {
	Argentina, Belgium, Brazil, Croatia, England, France, Germany, Italy,
	Japan, Mexico, Netherlands, Portugal, Spain, Sweden, Uruguay, USA,
}
