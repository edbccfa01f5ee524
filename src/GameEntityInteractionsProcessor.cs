/*
 * Declares an empty MonoBehaviourBase component with no members of its own.
 */
using UnityEngine;

public class GameEntityInteractionsProcessor : MonoBehaviourBase
{
}
