/*
 * Moves an agent in an arced jump to a point, drawing a ground shadow under it. The first update
 * checks range and line of sight. It moves the landing tile elsewhere when another agent holds it
 * or another enemy is leaping to it, then fixes the jump height and speed. Later updates advance
 * leapPoint from 0 to 1 along the arc and snap to the end. OnEnd moves the agent off an occupied
 * tile and adds PreventLeapAtEnemyActivity, which stops the next leap from starting and makes
 * CanLeapAtTarget fail.
 */
using UnityEngine;
using System.Linq;
using System;

/// <summary>
/// Handles movement from one position to another in a leaping rather than translating way. Includes visual effects.
/// </summary>
public class LeapAtEnemyActivity : Activity<AgentGameEntity>
{
	Vector3 targetPosition;

	public Vector3 EndPosition
	{
		get { return endPosition; }
	}

	static Mesh shadowMesh;
	static Material shadowMaterial;

	private float leapSpeed = 1f;
	private float heightModifier = 1f;
	private float leapSpeedModifier = 1f;

	public const float LeapMaxRange = 1f;
	public const float LeapMinRange = 0.35f;

	/// <summary>
	/// CanLeapAtTarget refuses while any of these is running.
	/// </summary>
	static private Type[] leapCheckTypes = {typeof(AttackActivity), typeof(LeapAtEnemyActivity), typeof(PreventLeapAtEnemyActivity),
		typeof(KnockbackEffectActivity), typeof(PreventMovementActivity), typeof(CriticalEffectSlowActivity)};

	private float leapPoint;
	float distance;
	Vector3 startPosition;
	Vector3 endPosition;
	bool isLeaping = false;

	AnimationCurve leapCurve;
    
	public LeapAtEnemyActivity (Vector3 leapTarget)
		: base ()
	{
		targetPosition = leapTarget;
	}
    
	public override void OnInitialisation (out bool blocking,  out float delay, out float startDelay)
	{
		blocking = true;
		delay = 0f;
		startDelay = 0f;
	}
    
	public override void OnStart (ActivityList<AgentGameEntity> list, AgentGameEntity activityTarget, float time, float deltaTime)
	{
		if (shadowMaterial == null)
			shadowMaterial = SpecialEffectsManager.GetMaterial ("LeapShadowMaterial");

		if (shadowMesh == null) {
			shadowMesh = SpecialEffectsManager.GetQuadMesh ();
			// Scaled only when first created, so later leaps don't scale the shared mesh again.
			MeshUtilities.ScaleMesh (ref shadowMesh, null, 0.115f);
		}
	}

	public override bool OnUpdate (ActivityList<AgentGameEntity> list, AgentGameEntity activityTarget, float time, float deltaTime)
	{
		if (!isLeaping) {
			if(list.IsPerformingActivity<PreventLeapAtEnemyActivity>())
				return true;

			LocationGameEntity location = LocationGameEntity.CurrentLocation;
			distance = Vector3.Distance (activityTarget.transform.position, targetPosition);

			// Range is checked here with the fixed limits only, not the variant limits
			// CanLeapAtTarget applies.
			if (distance > LeapMaxRange || distance < LeapMinRange)
				return true;

			bool shootRay = false;
			if (!location.AreWorldPointsVisible (activityTarget.transform.position, targetPosition, out shootRay) || shootRay)
				return true;
	
			Point endPose = location.WorldToModelPosition (targetPosition);
			Point startPose = location.WorldToModelPosition (activityTarget.transform.position);
			AgentGameEntity  conflict = location.GetGameEntityAtPosition<AgentGameEntity,PartitionGameEntity>(endPose);

			bool isPointBlocked = false;
			//Is anything already trying to go there?
			if (conflict != null || !CheckEndPosition(activityTarget as EnemyAgentGameEntity,endPose)) {
				//try to find a close point for the agent to go to
				Point newendPos = new Point();
				if (location.GetClosestAccessiblePointNextToPointFromPoint (startPose, endPose, out newendPos)) {
					endPose = newendPos;
				} else
					isPointBlocked = true;
			}

			//is the point fully blocked?
			if (isPointBlocked) {
				//directly move away from enemy instead
				var move = (startPose.ToVector() - endPose.ToVector()).normalized;
				endPose = endPose + move.ToPoint();
			}

			startPosition = activityTarget.transform.position;
			endPosition = location.ModelToWorldPosition (endPose);

			var dir = (startPosition - endPosition).normalized;
			var newPosition = endPosition - dir * 0.125f;
			if (!location.IsPositionBlocked (newPosition))
				endPosition = newPosition;

			endPosition.y = activityTarget.transform.position.y;

			// At distance 0.5 the ratio is 0.5, giving a height modifier of 0.675 and a speed
			// modifier of 1.375; shorter leaps are lower and faster.
			heightModifier = Mathf.Lerp (LeapMinRange, LeapMaxRange, Mathf.Clamp01(distance / LeapMaxRange));
			leapSpeedModifier = Mathf.Lerp (1.75f, 1f, Mathf.Clamp01 (distance / LeapMaxRange));

			isLeaping = true;
		} else {
			// leapPoint reaches exactly 1 because MoveTowards clamps; the next update snaps the
			// agent to the landing point at anchor height and returns true.
			if (leapPoint == 1f) {
				Vector3 anchor = LocationGameEntity.CurrentLocation.EntityAnchor.transform.position;
				endPosition.y = anchor.y;

				activityTarget.transform.position = endPosition;
				
				return true;
			} 

			Vector3 position = Vector3.Lerp (startPosition, endPosition, leapPoint);

			float distMover = 0.135f * heightModifier;
			// The height rises over the first 40% of progress, holds at the peak from 0.4 to 0.6,
			// and falls over the last 40%; the 2.5 factor maps each 0.4 span to 0..1.
			if (leapPoint <= 0.4f) 
				position.y = Mathf.Lerp (startPosition.y, startPosition.y + distMover, leapPoint * 2.5f);
			else if (leapPoint >= 0.6f) 
				position.y = Mathf.Lerp (startPosition.y + distMover, startPosition.y, (leapPoint - 0.6f) * 2.5f);
			
			else 
				position.y = startPosition.y + distMover;


			activityTarget.transform.position = position;

			var lSpeed = leapSpeed * leapSpeedModifier * deltaTime;

			// With a speed modifier of 1.375, progress advances 1.375 per unit of deltaTime, so
			// the leap takes about 0.73 of those units.
			leapPoint = Mathf.MoveTowards (leapPoint, 1f, lSpeed);
			
			var shadowPosition = position;
			shadowPosition.y = 0f;

			var block = SpecialEffectsManager.SharedMaterialBlock;
			block.Clear ();
			// Shadow alpha runs from 0.05 at the start height to 1 at the peak; the shadow is
			// drawn at height 0.
			block.AddFloat ("_Alpha", Mathf.Lerp (0.05f, 1f, (position.y - startPosition.y) / distMover));
			Graphics.DrawMesh (shadowMesh, shadowPosition, Quaternion.Euler (90f, 0f, 0f), shadowMaterial, 0, CameraManager.Camera, 0, block);
		}

		return false;
	}

	public static bool CanLeapAtTarget(Combat.ICombatAttacker leaper, Vector3 startPosition, Vector3 endPosition, float leapMinRange = LeapMinRange, float leapMaxRange = LeapMaxRange)
	{
		AgentGameEntity activityTarget = leaper as AgentGameEntity;
		if (activityTarget == null)
			return false;

		if (activityTarget.Activities.IsPerformingOneOfActivity (leapCheckTypes))
			return false;
		
		if (CastFieldsActivity.IsEntityFielded (activityTarget))
			return false;
		
		LocationGameEntity location = LocationGameEntity.CurrentLocation;
		var distance = Vector3.Distance (startPosition,endPosition);

		// Enemy variants narrow the maximum: 0.5 for diseased and 0.75 for possessed.
		if (leaper is EnemyAgentGameEntity) {
			AgentGameModel model = activityTarget.GetGameModel<AgentGameModel>();
			if(model.template.baseVariantType == AgentTemplate.AgentVariants.DISEASED)
				leapMaxRange = 0.5f;
			else if(model.template.baseVariantType == AgentTemplate.AgentVariants.POSSESSED)
				leapMaxRange = 0.75f;
		}
		if (distance > leapMaxRange || distance < leapMinRange)
			return false;
		
		bool shootRay = false;
		if (!location.AreWorldPointsVisible (startPosition, endPosition, out shootRay) || shootRay)
			return false;

		return true;
	}

	public override void OnEnd (ActivityList<AgentGameEntity> list, AgentGameEntity activityTarget, float time, float deltaTime)
	{
		LocationGameEntity location = LocationGameEntity.CurrentLocation;
		Point startPos = activityTarget.ModelPosition;
		Point targetEndPose = location.WorldToModelPosition (endPosition);
		AgentGameEntity  conflict = location.GetGameEntityAtPosition<AgentGameEntity,PartitionGameEntity>(targetEndPose, activityTarget);

		if (conflict != null) {
			// When another agent holds the landing tile, the leaper is sent to the accessible tile
			// around it that is nearest its current tile.
			var positions = location.GetAccessiblePointsAroundPoint(targetEndPose, false, true).OrderBy(x => Vector2.Distance(x.ToVector(),startPos.ToVector()));
			if (positions.Any()) {
				MoveActivity moveActivity = new MoveActivity (location.ModelToWorldPosition (positions.First()), false);
				list.Add (moveActivity, 0, ActivityList<AgentGameEntity>.AddActivityRules.UniqueAndOverwrite, 0);
			}
		}

		list.Add (new PreventLeapAtEnemyActivity (), 1, ActivityList<AgentGameEntity>.AddActivityRules.UniqueAndOverwrite);
	}

	//check the endpose so not more than one enemy tries to leap to a single point
	private bool CheckEndPosition(EnemyAgentGameEntity leaper, Point targetPoint)
	{
		LocationGameEntity location = LocationGameEntity.CurrentLocation;
		// Returns false when any other enemy is running a leap whose end position falls on the
		// same tile.
		foreach (EnemyAgentGameEntity entity  in EntityManager.GetUncastEntitiesOfType<EnemyAgentGameEntity>()) {
			if (entity == leaper)
				continue;

			LeapAtEnemyActivity other = entity.Activities.GetPerformingActivity<LeapAtEnemyActivity>();
			if (other != null) {
					//a leap exists to target position
				  if (location.WorldToModelPosition (other.EndPosition) == targetPoint) 
						  return false;
			}
		}
		return true;
	}
}
