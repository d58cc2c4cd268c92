/*
 * Searches for AI pass and dribble directions by testing angle offsets fanned out from the line
 * toward the target goal. PassSearch picks a teammate near a given pass line, while the two
 * coroutines try each offset in sortedDirs in turn and use CheckPass or CheckDribbleDirection to
 * reject directions that opponents can reach first. The coroutines yield ProcThread.initialised
 * once setup is done and then yield null periodically. They report through the static
 * passSearchState and dribbleSearchState objects, which the caller reads after the enumeration
 * ends.
 */
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine;
namespace Game {
	public class AIActionLogic {
		/// <summary>
		/// Offsets are ordered nearest-first and alternate in sign in steps of 0.0625 up to 1.0, so
		/// index 0 aims straight at the target and a search over start..end tries the smallest
		/// deviations first.
		/// </summary>
		public static float[] sortedDirs = new float[] { 0,
			0.0625f, -0.0625f,
			0.125f, -0.125f,
			0.1875f, -0.1875f,
			0.25f, -0.25f,
			0.3125f, -0.3125f,
			0.375f, -0.375f,
			0.4375f, -0.4375f,
			0.5f, -0.5f,
			0.5625f, -0.5625f,
			0.625f, -0.625f,
			0.6875f, -0.6875f,
			0.75f, -0.75f,
			0.8125f, -0.8125f,
			0.875f, -0.875f,
			0.9375f, -0.9375f,
			1.0f, };
		/// <summary>
		/// Each search resets these shared objects when it starts, so only one search of each kind
		/// can run at a time without its results being overwritten.
		/// </summary>
		public static AIActionLogic.PassSearchState passSearchState = new AIActionLogic.PassSearchState ();
		public static AIActionLogic.DribbleSearchState dribbleSearchState = new AIActionLogic.DribbleSearchState ();
		[Conditional("DEBUG_FACILITIES")]
		public static void DebugSetCurrentSearchName (string s) {}
		public static string DebugGetCurrentSearchName () { return string.Empty; }
		public static Player currentPlayerDebug;
		public class PassSearchState {
			public float outdir;
			public float passTime;
			public float passDistance;
			public int start;
			public int end;
			public int found;
			public Player friend;

		}
		public class DribbleSearchState {
			public float outdir;
			public int start;
			public int end;
			public int found;
			public Vector3 point;

		}
		/// <summary>
		/// For each other interruptible teammate, two tests run: where the teammate's run toward
		/// its tactical position crosses the pass line, and the teammate's closest point on that
		/// line. Both need a distance along dir of 5 to 40. A crossing hit stores 0.75 of its
		/// distance, so a later candidate must be 25% closer to replace it.
		/// </summary>
		public static Player PassSearch( out Vector3 passVector, Player player, Vector3 dir ) {
			float magnitude = dir.magnitude;
			float leastPath = 100000000;
			float leastPathTargetDist = 0;
			Player result = null;
			float testDistMin = 5;
			float testDistMax = 40;
			float threshold = 15;
			float tolerance = 5;
			passVector = Vector3.zero;
			for ( Player po = player.captain.GetNextPlayer( null ); po != null; po = player.captain.GetNextPlayer( po ) ) {
				if ( po == player ) {
					continue;
				}
				if ( !po.interruptible ) {
					continue;
				}
				Vector3 orpos = po.GetTacticalPosition();
				Vector3 opos = po.pos;
				float[] prams = Intersects.LineIntersectTs( opos, orpos-opos, player.pos, dir );
				if ( prams[0] >= 0 && prams[1] >= 0 ) {
					Vector3 onPoint = player.pos+dir*prams[1];
					Vector3 ponPoint = onPoint-opos;
					float distPath = ponPoint.magnitude;
					float distTarget = dir.magnitude*prams[1];
					// prams[1] is a parameter along dir, so multiplying by magnitude turns it into
					// a distance along the pass.
					if ( prams[1] * magnitude >=testDistMin && prams[1] * magnitude <=testDistMax && distPath < leastPath && distPath-distTarget < tolerance && distPath < threshold ) {
						leastPath = distPath*0.75f;
						leastPathTargetDist = prams[1];
						result = po;
					}
				}
				float ontargetLine = Intersects.ClosestPointToLineXZT( player.pos, player.pos+dir, opos );
				float opalongPathDist = (player.pos+dir*ontargetLine-opos).magnitude;
				if ( opalongPathDist-ontargetLine < tolerance && opalongPathDist < threshold ) {
					float toPlayerDist = opalongPathDist;
					// A teammate behind the passer is measured to the point 3 units of dir ahead,
					// and that distance is doubled as a penalty.
					if ( ontargetLine < 0 ) {
						ontargetLine = 3;
						toPlayerDist = (((player.pos+dir*ontargetLine)-opos).magnitude)*2;
					}
					if ( toPlayerDist < leastPath && ontargetLine * magnitude >=testDistMin && ontargetLine * magnitude <=testDistMax ) {
						leastPathTargetDist = ontargetLine;
						leastPath = toPlayerDist;
						result = po;
					}
				}
			}
			if ( result != null ) {
				// passVector is dir scaled to the chosen point; when no teammate qualifies it
				// stays zero.
				passVector = dir * leastPathTargetDist;
				return result;
			} else {
				return result;
			}
		}
		/// <summary>
		/// Returns false as soon as any opponent has a positive intercept time shorter than
		/// passTime, and returns true when the opposing team has no players.
		/// </summary>
		public static bool CheckPass( Player player, Vector3 fromPos, Vector3 passVel, float passTime ) {
			bool ok = true;
			Player po = player.captain.other.GetNextPlayer( null );
			while ( po != null ) {
				Vector3 result;
				float speed = 0;
				float time = MathsX.LinearInterceptXZ( out result, po.pace+speed, fromPos-po.pos, passVel );
				if ( time > 0 && time < passTime ) {
					ok = false;
					break;
				}
				po = player.captain.other.GetNextPlayer( po );
			}
			return ok;
		}
		/// <summary>
		/// On success, ps.outdir holds the chosen angle, ps.found holds its index and ps.friend
		/// holds the receiver. On failure, outdir is 0 and found is -1.
		/// </summary>
		public static IEnumerable _PassSearch_( Player player, float passTime, float passDistance, int start, int end, float friendSpeedFactor = 1f ) {
			Vector3 fromPos = Ball.inPlay.pos;
			Vector3 targetDir = player.captain.targetGoalPosition-player.pos;
			// The sign of the cross product flips every offset, so positive offsets fall on the
			// side of the player's current velocity.
			float reverse = Vector3x.CrossY( targetDir, player.vel ) >= 0 ? 1 : -1;
			if ( end >= AIActionLogic.sortedDirs.Length ) {
				end = AIActionLogic.sortedDirs.Length - 1;
			}
			AIActionLogic.passSearchState.passTime = passTime;
			AIActionLogic.passSearchState.passDistance = passDistance;
			AIActionLogic.passSearchState.start = start;
			AIActionLogic.passSearchState.end = end;
			AIActionLogic.passSearchState.found = -1;
			float targetAngle = targetDir.UnitAngle();
			float passSpeed = passDistance / passTime;
			yield return ProcThread.initialised;
			AIActionLogic.PassSearchState ps =  AIActionLogic.passSearchState;
			int throttle = 0;
			for ( int o = ps.start; o <= ps.end; o ++ ) {
				// throttle only advances past the first index, so yields happen at start+1,
				// start+9, start+17 and so on.
				if ( o != ps.start && (throttle++%8)==0 ) {yield return null;}
				float offset = AIActionLogic.sortedDirs[o];
				offset *= reverse;
				// Set before the tests so the index shows progress during the search, and it is
				// left at the matching index when the search succeeds.
				ps.found = o;
				Vector3 passVector = Vector3x.FromUnitAngle( offset+targetAngle );
				Vector3 passTarget = passVector * ps.passDistance + player.pos;
				if ( !Master.WithinPitchBounds( passTarget, 1 ) ) {
					continue;
				}
				int sanity = 0;
				ps.friend = player.captain.GetNextPlayer( null );
				while ( ps.friend != null ) {
					sanity ++;
					if ( ps.friend == player || ps.friend.spot == 0 ) {
						ps.friend = player.captain.GetNextPlayer( ps.friend );
						continue;
					}
					float friendTime;
					{
						Vector3 toTarget = passTarget - ps.friend.pos;
						friendTime = toTarget.magnitude/(ps.friend.pace*friendSpeedFactor);
					}
					// The pass starts at the ball rather than the player and travels at
					// passDistance/passTime toward the target.
					Vector3 velPassN = passSpeed * (passTarget - fromPos).normalized;
					if ( friendTime < ps.passTime - Tunables.passSearchMargin*0 ) {
						if ( CheckPass( player, fromPos, velPassN, ps.passTime ) ) {
							ps.outdir = offset+targetAngle;
							yield break;
						}
					}
					ps.friend = player.captain.GetNextPlayer( ps.friend );
				}
			}
			ps.outdir = 0;
			ps.found = -1;
		}
		static List< Player > list_for_PassSearch_enemies = new List<Player>( Tunables.MaxTeamSize );
		static List< Player > list_for_PassSearch_friends = new List<Player>( Tunables.MaxTeamSize );
		/// <summary>
		/// Opponents whose direction from the player is more than 120 degrees from the dribble
		/// direction (dot below -0.5) are ignored. Example: dist 10 at speed 5 gives aiTime 2, and
		/// with a margin of 0.5 an opponent 6 away with pace 4 (oppTime 1.5) fails the check.
		/// </summary>
		public static bool CheckDribbleDirection( Player player, float speed, Vector3 nextContactPosition, float margin ) {
			bool ok = true;
			int cut = 0;
			Vector3 targetDir = nextContactPosition-player.pos;
			Player po = player.captain.other.GetNextPlayer( null );
			while ( po != null ) {
				Vector3 aib = po.pos - player.pos;
				if ( Vector3.Dot( aib.normalized, targetDir.normalized ) < -0.5f ) {
					po = player.captain.other.GetNextPlayer( po );
					continue;
				}
				float dist = targetDir.magnitude;
				float aiTime = dist/speed;
				Vector3 oppOffset = po.pos-nextContactPosition;
				float oppTime = oppOffset.magnitude/(po.pace);
				if ( aiTime + margin > oppTime ) {
					ok = false;
					break;
				}
				po = player.captain.other.GetNextPlayer( po );
			}
			return ok;
		}
		/// <summary>
		/// The candidate contact point is where the player arrives at mySpeed by its next touch
		/// along each offset direction. The first direction passing CheckDribbleDirection sets
		/// ds.outdir and ds.point.
		/// </summary>
		public static IEnumerable _InterceptTimeSearch_( Player player, float mySpeed, float margin, int start, int end ) {
			Vector3 targetDir = player.captain.targetGoalPosition-player.pos;
			float reverse = Vector3x.CrossY( targetDir, player.vel ) >= 0 ? 1 : -1;
			if ( end >= AIActionLogic.sortedDirs.Length ) {
				end = AIActionLogic.sortedDirs.Length - 1;
			}
			AIActionLogic.dribbleSearchState.start = start;
			AIActionLogic.dribbleSearchState.end = end;
			AIActionLogic.dribbleSearchState.found = -1;
			float targetAngle = targetDir.UnitAngle();
			float myTime = player.TimeToNextTouch( mySpeed, Ball.inPlay.pos.y);
			yield return ProcThread.initialised;
			AIActionLogic.DribbleSearchState ds =  AIActionLogic.dribbleSearchState;
			string debugFails = string.Empty;
			int throttle = 0;
			for ( int o = start; o <= end; o ++ ) {
				if ( o != ds.start && (throttle++%8)==0 ) {yield return null;}
				float offset = AIActionLogic.sortedDirs[o];
				offset *= reverse;
				ds.found = o;
				Vector3 nextContactPosition = player.pos + mySpeed * myTime * Vector3x.FromUnitAngle( offset+targetAngle );
				if ( !Master.WithinPitchBounds( nextContactPosition, 3 ) ) {
					Vector3 step = nextContactPosition-player.pos;
					// Forward means the z step has the sign given by playUpwards.
					if ( step.z > 0 != player.captain.playUpwards ) {
						continue; // Backwards is always bad
					}
					// Out of bounds is only accepted when it crosses the target line inside the goal
					Vector3 heightOnGoal = Intersects.LineLineIntersect( player.pos, nextContactPosition-player.pos, new Vector3( -Tunables.pitchWidth, 0, player.captain.targetGoalPosition.z ), Vector3x.X );
					// The x of the crossing is measured from 0, so this accepts only lines
					// crossing within goalHalfWidth of x = 0.
					if ( Mathf.Abs( heightOnGoal.x ) > Tunables.goalHalfWidth ) {
						continue;
					}
				}
				if ( AIActionLogic.CheckDribbleDirection( player, mySpeed, nextContactPosition, margin ) ) {
					ds.outdir = offset+targetAngle;
					ds.point = nextContactPosition;
					yield break;
				}
			}
			// ds.point is not reset here and may still hold a point from an earlier search.
			ds.outdir = 0;
			ds.found = -1;
		}
	}
}
