using UnityEngine;

/// <summary>
/// Eases the health bar towards the entity's health percentage and, for enemies, shows a barrier
/// amount. It never ends itself.
/// </summary>
public class AgentHealthUIEffect : Activity<UserInterfaceObject>
{
    #region Instance Variables
    private float target = -1.0f;
    private float health = -1.0f;
    //Smooth damp vars.
    private float velocity;

    private float checkLifeSupportModTimer;

    public override void OnInitialisation(out bool blocking, out float delay, out float startDelay)
    {
        //Passthrough.
        blocking                    = false;
        delay                       = 0.0f;
        startDelay                  = 0.0f;
    }

    public override bool OnUpdate(ActivityList<UserInterfaceObject> list, UserInterfaceObject activityTarget, float time, float deltaTime)
    {
        AgentGameEntity entity  = activityTarget.GetComponent<AgentGameEntity>();
        this.target     = entity.HealthAsPercentage;

        //First time assign instant.
        if(health < 0.0f)
        {
            this.health = this.target;
        }

        this.health = Mathf.SmoothDamp(this.health, this.target, ref this.velocity, 0.1f);
        // SmoothDamp only approaches the target; the value is snapped once within 0.005 so it
        // settles exactly.
        if (Mathf.Abs(this.health - this.target) <= 0.005f)
        {
            this.health = this.target;
        }

        activityTarget.ApplyPerMaterialProperty("_Health", this.health);
        
        //This is a little weird, but we had to do something convoluted like this as being different classes meant I 
        //couldn't add in a generic override property. This is the simplest target for the patches which is a shame
        //because AgentHealthUIEffect is gonna be the UI for ALL agents So now we have to make this a what it has to
        //be.
        EnemyAgentGameEntity enemy = entity as EnemyAgentGameEntity;
        if (enemy != null && time > this.checkLifeSupportModTimer && !MonoBehaviourBase.IsNullOrDestroyed(enemy))
        {
            // A modifier of 1 or less gives a full barrier (1); 1.25 gives 0.5; 1.5 or more gives
            // 0.
            float barrierAmount = Mathf.Lerp(1.0f, 0.0f, Mathf.Max(0.0f, enemy.GetDamageModifierFromLifeSupport() - 1.0f) / 0.5f);
            activityTarget.ApplyPerMaterialProperty("_Barrier", barrierAmount);
            // The enemy is checked at most every 0.2 seconds.
            this.checkLifeSupportModTimer = time + 0.2f;
        }
        
        return false;
    }
    #endregion
}
