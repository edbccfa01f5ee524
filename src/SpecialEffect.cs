/*
 * Base for timed visual effects. The constructor calls the subclass Initialise, and Play registers
 * the effect with the manager. Render counts the lifetime down and calls RenderEffect. Destroy
 * ends the effect once, calling CleanUp before unregistering it.
 */
using System;

using UnityEngine;

public abstract class SpecialEffect
{
	public Vector3 Origin;

	public Vector3 Position;

	public Vector3 Target;

	public float Lifetime
	{
		get
		{
			return this.lifetime;
		}
	}

	public bool IsDestroyed
	{
		get
		{
			return this.isDestroyed;
		}
	}

	public bool IsPlaying
	{
		get
		{
			return this.isPlaying;
		}
	}

	public bool HasExpired
	{
		get
		{
			return this.hasExpired;
		}
	}

	public SpecialEffect()
	{
		this.Initialise();
	}

	public void SetLifetime(float time)
	{
		this.lifetime = time;
	}

	public void Play()
	{
		if (this.hasExpired)
		{
			// An expired effect cannot restart; a new one has to be created.
			throw new Exception("SFX has expired. Create a new one and play that instead.");
		}
		if (this.isPlaying)
		{
			return;
		}
		this.isPlaying = true;
		SpecialEffectsManager.RegisterSFX(this);
	}

	public void Render(float deltaTime)
	{
		if (this.hasExpired || !this.isPlaying)
		{
			return;
		}
		bool flag = true;
		// An infinite lifetime, the default, never runs out. Example: with 0.5 left, a deltaTime
		// of 0.3 leaves 0.2 and renders; the next 0.3 clamps to 0 and destroys instead of
		// rendering.
		if (!float.IsInfinity(this.lifetime))
		{
			this.lifetime = Mathf.Max(0f, this.lifetime - 1f * deltaTime);
			if (this.lifetime <= 0f)
			{
				flag = false;
			}
		}
		if (flag)
		{
			this.RenderEffect(deltaTime);
		}
		else
		{
			this.Destroy();
		}
	}

	protected bool DontRenderThisFrame
	{
		get
		{
			return this.dontRenderThisFrame;
		}
	}

	public void RenderThisFrameHint()
	{
		this.dontRenderThisFrame = true;
	}

	/// <summary>
	/// Repeat calls do nothing. Expiry is set before CleanUp, so Render stops at once.
	/// </summary>
	public void Destroy()
	{
		if (this.isDestroyed)
		{
			return;
		}
		this.isPlaying = false;
		this.hasExpired = true;
		this.CleanUp();
		SpecialEffectsManager.DestroySFX(this);
		this.isDestroyed = true;
	}

	protected abstract void Initialise();

	protected abstract void RenderEffect(float deltaTime);

	protected abstract void CleanUp();

	private float lifetime = float.PositiveInfinity;

	private bool hasExpired;

	private bool isPlaying;

	private bool isDestroyed;

	private bool dontRenderThisFrame;
}
