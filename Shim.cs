public class MonoBehaviourBase : UnityEngine.MonoBehaviour { }
