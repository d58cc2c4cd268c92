/*
 * Twists the flag's rigidbody each physics step with torque from any player within one unit, from
 * the ball when it passes close and low, and from a random wind that decays.
 */
using UnityEngine;
using Rand = UnityEngine.Random;

public class Flag : MonoBehaviour {

	Rigidbody rb;
	Vector3 windTorque;

	void Start()
	{
		rb = GetComponent<Rigidbody>();
	}

	void FixedUpdate()
	{
		GameObject[] players = GameObject.FindGameObjectsWithTag( "Player" );
		foreach ( GameObject p in players )
		{
			Vector3 fromPlayer = p.transform.position - transform.position;
			float mag = fromPlayer.magnitude;
			if ( mag < 1f )
			{
				// Torque falls off with distance: a player 0.5 units away gives at most 100 / 1.5,
				// about 67.
				Vector3 torque = Vector3.Cross( fromPlayer.normalized, Vector3x.Y ) / (mag + 1f) * 100f;
				rb.AddTorque( torque );
			}
		}

		{
			Vector3 fromBall = UBall._.posND - transform.position;
			{
				float mag = fromBall.ZeroY().magnitude;
				if ( mag < 0.4f && fromBall.y < 1.5f )
				{
					Vector3 torque = Vector3.Cross( fromBall.normalized, transform.up ) * 100f * Game.Ball._.vel.magnitude;
					rb.AddTorque( torque );
				}
			}
		}

		{
			// Wind loses 1% each step, and on about one step in a hundred gets a random push of up
			// to 5 on each axis.
			windTorque *= 0.99f;
			if ( Rand.value < 0.01f )
				windTorque += new Vector3( Rand.Range( -1, 1f ), Rand.Range( -1, 1f ), Rand.Range( -1, 1f ) ) * 5f;
			rb.AddTorque( windTorque );
		}
	}
}
