using UnityEngine;

namespace Game
{
	/// <summary>
	/// A team's tactic and its formation: each spot's place with the ball on the centre spot, as
	/// (x, z) fractions of the half pitch in the team's own frame: x to its right, z from its own goal
	/// line (-1) to the one it attacks (1). Spot 0 is the keeper.
	/// </summary>
	public class Tactic
	{
		public TacticID ID;
		public string name;
		public Vector2[] formation;

		static readonly Vector2[][] formations = {
			// Balanced: 4-4-2
			new[] { V(0, -0.95f), V(-0.65f, -0.55f), V(-0.22f, -0.62f), V(0.22f, -0.62f), V(0.65f, -0.55f),
				V(-0.6f, -0.2f), V(-0.2f, -0.28f), V(0.2f, -0.28f), V(0.6f, -0.2f), V(-0.18f, 0.1f), V(0.18f, 0.12f) },
			// Attacking: 4-3-3
			new[] { V(0, -0.95f), V(-0.65f, -0.5f), V(-0.22f, -0.58f), V(0.22f, -0.58f), V(0.65f, -0.5f),
				V(0, -0.25f), V(-0.35f, -0.12f), V(0.35f, -0.12f), V(-0.6f, 0.15f), V(0.05f, 0.2f), V(0.6f, 0.15f) },
			// Defensive: 5-3-2
			new[] { V(0, -0.95f), V(-0.7f, -0.5f), V(-0.35f, -0.65f), V(0, -0.68f), V(0.35f, -0.65f), V(0.7f, -0.5f),
				V(-0.5f, -0.3f), V(-0.17f, -0.35f), V(0.17f, -0.35f), V(-0.1f, -0.05f), V(0.1f, 0.05f) },
		};

		static Vector2 V(float x, float z) { return new Vector2(x, z); }

		public Tactic(TacticID id)
		{
			ID = id;
			name = id.ToString();
			formation = formations[(int)id];
		}
	}
}
