/*
 * Serializable player record holding a name, a kit number and titled stats. Its generator builds a
 * repeatable placeholder player by seeding System.Random with the given index.
 */
using System;

[Serializable]
public class PlayerData
{
    static readonly string[] firstNames = { "Alex", "Ben", "Carlos", "Dani", "Erik", "Felix", "Hugo", "Ivan", "Jonas", "Leo", "Marco", "Nico", "Oscar", "Pablo", "Sami", "Tomas" };
    static readonly string[] lastNames = { "Almeida", "Berg", "Costa", "Dumont", "Evans", "Ferrari", "Garcia", "Hansen", "Ivanov", "Jensen", "Keller", "Lopez", "Moreau", "Novak", "Olsen", "Rossi" };
    public static readonly string[] statTitles = { "Speed", "Stamina", "Passing", "Shooting", "Tackling", "Control" };

    public string fullName;
    public int kitNumber;
    public PlayerStatVal[] stats;

    /// <summary>
    /// Placeholder squad member: the same index always gives the same player, with kit number index + 1.
    /// </summary>
    public static PlayerData GetDefaultRandomData(int index)
    {
        // The seed is the index, so each index always yields the same player, provided the draw
        // order (first name, last name, then one value per stat) stays as written.
        var rand = new Random(index);
        var data = new PlayerData();
        data.fullName = firstNames[rand.Next(firstNames.Length)] + " " + lastNames[rand.Next(lastNames.Length)];
        data.kitNumber = index + 1;
        // One stat for each title, in statTitles order, each with a NextDouble value in [0, 1).
        data.stats = new PlayerStatVal[statTitles.Length];
        for (int i = 0; i < statTitles.Length; ++i)
            data.stats[i] = new PlayerStatVal(statTitles[i], (float)rand.NextDouble());
        return data;
    }
}
