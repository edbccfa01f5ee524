/*
 * Base for interactions on one entity type. The constructor asks the subclass for a texture name
 * through OnInitialisation and loads it from Resources under Textures/, sharing it through a
 * static cache. SetInteractor stores the target entity, and IInteraction.Apply forwards the agent
 * and point together with that entity to ApplyInteraction.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public abstract class GameEntityInteraction<T> : IInteraction where T : GameEntity
{
    public abstract void OnInitialisation(out string interationTextureName);

    public abstract void ApplyInteraction(AgentGameEntity agent, T interactor, Point interactionPoint);

    private T interactorEntity;

    public void SetInteractor(T interactor)
    {
        interactorEntity = interactor;
    }

    /// <summary>
    /// Being static in a generic class, there is one cache per entity type T, keyed by exact,
    /// case-sensitive name.
    /// </summary>
    private static Dictionary<string, Texture2D> interactionTextureCache = new Dictionary<string, Texture2D>(StringComparer.Ordinal);

    private Texture2D interactionTexture;

    public Texture2D InteractionTexture { get { return interactionTexture; } }

    /// <summary>
    /// Define your child interaction implementation here
    /// </summary>
    public GameEntityInteraction()
    {
        string textureName;
        // A virtual call from the base constructor, so it runs before the subclass's constructor
        // body.
        OnInitialisation(out textureName);

        if (!string.IsNullOrEmpty(textureName))
        {
            if (!interactionTextureCache.TryGetValue(textureName, out interactionTexture))
            {
                interactionTexture = Resources.Load<Texture2D>("Textures/" + textureName);
                interactionTextureCache.Add(textureName, interactionTexture);

                if(interactionTexture == null)
                {
                    throw new Exception("Interaction texture does not exist: " + textureName);
                }
            }
        }
        
    }

    void IInteraction.Apply(AgentGameEntity agent, Point validPosition)
    {
        ApplyInteraction(agent, interactorEntity, validPosition);
    }
}
