/*
 * Bends a projectile's path upward while something else moves it from start to end. Each update
 * works out what fraction of the straight line has been covered. It then replaces the projectile's
 * height above its starting point with a sine arch or a curve-driven height, and tilts it away
 * from its starting rotation. The origin, starting rotation and endpoints are captured once in the
 * constructor and never change. For Linear no case matches, so the transform is left as it is.
 */
using UnityEngine;

namespace Boardgame.GameplayEffects.Detail
{
	class Trajectory
	{
		public enum Type
		{
			Linear,
			Sine,
			Curve,
		}

		/// <summary>
		/// Height is always measured along world up.
		/// </summary>
		Vector3 trajectoryUp = new Vector3(0, 1, 0);

		Type projectileTrajectoryType;
		AnimationCurve projectileCurve;
		
		Transform projectile;
		Vector3 projectileOrigin;
		Quaternion projectileRotation;

		Vector3 start;
		Vector3 end;

		public Trajectory(Type projectileTrajectoryType, Transform projectile, Vector3 start, Vector3 end, AnimationCurve curve = null)
		{
			this.projectileTrajectoryType = projectileTrajectoryType;

			this.projectile = projectile;
			// The starting position and rotation are captured once, so arc height is always measured
			// from this origin.
			this.projectileOrigin = projectile.position;
			this.projectileRotation = projectile.rotation;

			this.start = start;
			this.end = end;

			projectileCurve = curve;
		}

		public void UpdateProjectileTransform(float distanceToTarget, float projectileTrajectoryHeight)
		{
			switch (projectileTrajectoryType)
			{
				case Type.Sine:
					UpdateSineTrajectory(distanceToTarget, projectileTrajectoryHeight);
					break;
				case Type.Curve:
					UpdateCurveTrajectory(distanceToTarget, projectileTrajectoryHeight);
					break;
			}
		}

		void UpdateCurveTrajectory(float distanceToTarget, float projectileTrajectoryHeight)
		{
			
			float fractionalDistance = GetFractionalDistance(distanceToTarget);
			float evaluatedHeight = projectileCurve.Evaluate(fractionalDistance) ;
			// Removes the current height above the origin and adds back the curve value times the
			// height. The curve is read from 0 at the start to 1 at the end, and it must not be
			// null for this type.
			projectile.transform.position = projectile.transform.position - Vector3.Project(projectile.transform.position - projectileOrigin, trajectoryUp) + trajectoryUp * evaluatedHeight * projectileTrajectoryHeight;
			projectile.transform.rotation = CalculateProjectileRotation(fractionalDistance, projectileTrajectoryHeight);
		}

		void UpdateSineTrajectory(float distanceToTarget, float projectileTrajectoryHeight)
		{
			float fractionalDistance = GetFractionalDistance(distanceToTarget);
			// The sine arch is zero at both ends and peaks at the midpoint. Example: with height
			// 2, a fraction of 0.5 gives sin(π/2) = 1 and so 2 units, while 0.25 gives about 1.41
			// units.
			projectile.transform.position = projectile.transform.position - Vector3.Project(projectile.transform.position - projectileOrigin, trajectoryUp) + trajectoryUp * Mathf.Sin(Mathf.PI * fractionalDistance) * projectileTrajectoryHeight;
			projectile.transform.rotation = CalculateProjectileRotation(fractionalDistance, projectileTrajectoryHeight);
		}

		/// <summary>
		/// Example: with start and end 10 apart and 4 left to go, 6 units are travelled, giving a
		/// fraction of 0.6. InverseLerp clamps the result to 0..1 and returns 0 when start equals
		/// end.
		/// </summary>
		private float GetFractionalDistance(float distanceToTarget)
		{
			float distance = Vector3.Distance(start, end);
			float distanceTravelled = distance - distanceToTarget;
			return Mathf.InverseLerp(0, distance, distanceTravelled);
		}

		Quaternion CalculateProjectileRotation(float fractionalDistance, float projectileTrajectoryHeight)
		{
			Vector3 forward = (end - start).normalized;
			Vector3 right = Vector3.Cross(forward, trajectoryUp).normalized;

			// The tilt follows the cosine of the arch for both path types. It is largest at the
			// ends and zero at the midpoint, where the captured rotation is kept.
			float projectileNormal = Mathf.Cos(Mathf.PI * fractionalDistance)
				* projectileTrajectoryHeight;	//amplitude adjust to make the dart oriented better

			// calculate the up direction's angle from the base forward angle.
			float angle = Mathf.Acos(Vector3.Dot((forward + (trajectoryUp * projectileNormal)).normalized, forward)) * Mathf.Rad2Deg;
			// Example: with a level forward and height 1 at fraction 0, the blended vector lies 45
			// degrees from forward, so the start rotation is turned 45 degrees about the right
			// axis.
			return projectileRotation * Quaternion.AngleAxis(angle, right);
		}
	}
}
