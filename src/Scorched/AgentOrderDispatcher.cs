/*
 * Manages player-issued orders for deadnaut agents, which are held as AgentOrderActivity entries
 * in each deadnaut's MissionLanes.Order activity lane. SmartUpdateDeadnautOrders turns a clicked
 * world position into a cover move or an engage order, and clears the lane when it is full or
 * holds a conflicting order. ExecuteNextOrders runs the front order of each lane, and
 * GetVisualOrderDataForDeadnaut reads the pending orders back for display.
 */
namespace Scorched {
	using System.Linq;
	using UnityEngine;

	public static class AgentOrderDispatcher {
		/// <summary>
		/// A deadnaut's Order lane holds at most this many orders. CanPlaceOrder compares against
		/// it, and SmartUpdateDeadnautOrders clears a lane that has reached it.
		/// </summary>
		private const int maximumOrders = 2;

		/// <summary>
		/// Within this class it is only assigned by ResetAllOrders, which restores -1.
		/// </summary>
		private static int currentOrderPriority = -1;

		public static int CurrentOrderPriority {
			get { return currentOrderPriority; }
		}

		public static void ExecuteNextOrders() {
			foreach (var deadnaut in EntityManager.GetEntitiesOfType<DeadnautAgentGameEntity>()) {
				// Only the front order of each deadnaut's lane is executed per call.
				var laneOrders = deadnaut.Activities.GetActivitiesInLane(MissionLanes.Order);
				if (laneOrders.Count > 0) {
					(laneOrders[0] as AgentOrderActivity).Execute();
				}
			}
		}

		public static void GetVisualOrderDataForDeadnaut(DeadnautAgentGameEntity deadnaut, out string[] orders, out Vector3[] positions, out Vector3 startPosition) {
			var list = PooledList<string>.GetFreeCollection(32);
			var posList = PooledList<Vector3>.GetFreeCollection(32);
			var deadnautOrders = GetDeadnautOrders(deadnaut).OfType<AgentOrderActivity>();
			// Executed orders are left out. After one is seen, the next pending order starts a new
			// run and moves startPosition to that order's position. Example: [A pending, B
			// executed, C pending] gives orders [A, C] with startPosition at C, while [A pending,
			// B pending] keeps startPosition at the deadnaut.
			bool executing = true;
			startPosition = deadnaut.transform.position;
			foreach (var order in deadnautOrders) {
				if (order.HasExecuted) {
					executing = false;
				} else {
					if (!executing) {
						executing = true;   // Start a new order list if there are gaps.
						startPosition = order.Position;
					}
					list.Add(order.OrderName);
					posList.Add(order.Position);
				}
			}
			orders = list.ToArray();
			positions = posList.ToArray();
			list.Dispose();
			posList.Dispose();
		}

		public static bool CanPlaceOrder(DeadnautAgentGameEntity deadnaut) {
			var deadnautOrders = GetDeadnautOrders(deadnaut).OfType<AgentOrderActivity>();
			int count = deadnautOrders.Count();
			return count < maximumOrders;
		}

		public static void SmartUpdateDeadnautOrders(DeadnautAgentGameEntity deadnaut, Vector3 position) {
			var location = LocationGameEntity.CurrentLocation;
			GameEntity target = location.GetGameEntityAtPosition(position);
			if (!deadnaut.CanSeeGameEntity(target)) {
				target = null;
			}
			bool lastKnownLocation = false;
			Vector3 enemyPosition = Vector3.zero;
			// With no visible entity at the position, the first enemy whose last known position
			// falls in the same model cell becomes the target. A visible path-collider or deadnaut
			// entity is dropped instead, so clicking one gives a plain cover move.
			if (target == null) {
				Point cell = location.WorldToModelPosition(position);
				foreach (var enemy in EntityManager.GetEntitiesOfType<EnemyAgentGameEntity>()) {
					Vector3 lastKnownPosition = Vector3.zero;
					if (enemy.GetLastKnownPosition(out lastKnownPosition) && location.WorldToModelPosition(lastKnownPosition) == cell) {
						enemyPosition = lastKnownPosition;
						lastKnownLocation = true;
						target = enemy;
						break;
					}
				}
			} else {
				if (target is IGameEntityPathCollider || target is DeadnautAgentGameEntity) {
					target = null;
				}
			}

			var deadnautOrders = GetDeadnautOrders(deadnaut).OfType<AgentOrderActivity>().ToList();
			// Nothing changes when the position is in an unexplored partition or while the
			// deadnaut is already performing a MoveActivity.
			if (location.GetPartitionForWorldPosition(position).ExplorationState == PartitionGameEntity.ExplorationStates.Unexplored) {
				return;
			}
			if (deadnaut.Activities.IsPerformingActivity<MoveActivity>()) {
				return;
			}
			// A full lane, or one whose first order is an attack, is emptied so the new order
			// starts a fresh list. The local list is cleared too, so later checks see the empty
			// lane.
			if (deadnautOrders.Count == maximumOrders) {
				ClearOrdersForDeadnaut(deadnaut);
				deadnautOrders.Clear();
			} else if (deadnautOrders.Count > 0 && deadnautOrders[0].ActivityToStart is AttackActivity) {
				ClearOrdersForDeadnaut(deadnaut);
				deadnautOrders.Clear();
			}
			// An unreachable position wipes all of the deadnaut's orders instead of adding one.
			using (var path = location.GetPathToWorldPositionFromPosition(deadnaut.transform.position, position)) {
				if (path == null || path.Count == 0) {
					ClearOrdersForDeadnaut(deadnaut);
					return;
				}
			}
			foreach (var order in deadnautOrders) {
				if (order.Position == position) {
					return; // Already has an order
				}
			}
			AgentOrderActivity newOrderActivity = null;
			// A cover move replaces a move at the front, so it can only be queued behind an engage
			// order. An enemy known only by its last position gets EngageEnemyActivity there, and
			// a visible enemy gets AttackActivity at its current position. Any other target adds
			// nothing.
			if (target == null) {
				if (deadnautOrders.Count > 0 && deadnautOrders[0].ActivityToStart is MoveActivity) {
					ClearOrdersForDeadnaut(deadnaut);
					deadnautOrders.Clear();
				}
				newOrderActivity = new AgentOrderActivity(new MoveActivity(position), "Cover", position);
			} else if (target is EnemyAgentGameEntity) {
				if (lastKnownLocation) {
					newOrderActivity = new AgentOrderActivity(new EngageEnemyActivity(target as EnemyAgentGameEntity), "Engage", enemyPosition);
				} else {
					newOrderActivity = new AgentOrderActivity(new AttackActivity(target as Combat.ICombatTarget), "Engage", target.transform.position);
				}
			}
			if (newOrderActivity != null) {
				deadnaut.Activities.Add(newOrderActivity, MissionLanes.Order, ActivityList<AgentGameEntity>.AddActivityRules.None);
			}
		}

		private static System.Collections.Generic.List<Activity<AgentGameEntity>> GetDeadnautOrders(DeadnautAgentGameEntity deadnaut) {
			// A deadnaut without an activity list reports an empty order list.
			if (deadnaut.Activities == null) {
				return new System.Collections.Generic.List<Activity<AgentGameEntity>>();
			}
			return deadnaut.Activities.GetActivitiesInLane(MissionLanes.Order);
		}

		public static void ClearOrdersForDeadnaut(DeadnautAgentGameEntity deadnaut) {
			deadnaut.Activities.ClearLane(MissionLanes.Order);
		}

		public static void ResetAllOrders() {
			foreach (var deadnaut in EntityManager.GetEntitiesOfType<DeadnautAgentGameEntity>()) {
				ClearOrdersForDeadnaut(deadnaut);
			}
			currentOrderPriority = -1;
		}
	}
}
