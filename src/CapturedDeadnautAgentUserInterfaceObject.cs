/*
 * Draws a captured agent's marker, plus a floating name label that follows it on the user
 * interface camera. Start hides both, and they appear only when UpdateGameEntityVisibility sees
 * the entity become visible. Each late update reprojects the label and copies the marker's alpha
 * onto it.
 */
using System.Collections;
using UnityEngine;
using TMPro;

public class CapturedDeadnautAgentUserInterfaceObject : AgentUserInterfaceObject<CapturedDeadnautAgentGameEntity>
{
	[SerializeField] private TextMeshPro floatingNameText;

	protected override void OnAgentUserInterfaceObjectStart()
	{
		// Create a copy of the material we can use with property blocks.
		this.Renderer.material = Instantiate(this.Renderer.sharedMaterial);

		// Create a pulse effect.
		this.pulseEffect = new PulseUISpecialEffect(0.05f);
		this.PlayUISpecialEffect(this.pulseEffect, false);

		// Both stay hidden until the first Visible update.
		this.Renderer.enabled = false;
		floatingNameText.renderer.enabled = false;

		this.StartSelfEnablingCoroutine(this.CheckName());
	}

	protected override void OnUserInterfaceDrawGizmos()
	{
		Gizmos.color = new Color(0.5f, 0.5f, 0.5f, 0.75f);
		Gizmos.DrawCube(this.transform.position, new Vector3(0.1f, 0.1f, 0.1f));
	}

	public override void UpdateGameEntityVisibility()
	{
		CapturedDeadnautAgentGameEntity entity = this.Entity;
		// Renderers change only on a transition, so repeated calls with the same state, or any
		// other visibility state, do nothing.
		if (entity.Visibility == GameEntity.GameEntityVisibilityStates.Visible && this.isVisible == false)
		{
			this.isVisible = true;
			this.Renderer.enabled = true;

			floatingNameText.renderer.enabled = true;
		}
		else if (entity.Visibility == GameEntity.GameEntityVisibilityStates.NotVisible && this.isVisible)
		{
			this.isVisible = false;
			this.Renderer.enabled = false;
			floatingNameText.renderer.enabled = false;
		}
	}

	protected override void OnAgentUserInterfaceObjectLateUpdate()
	{
		PositionFloatingText();
	}

	private void PositionFloatingText()
	{
		// Projects the world position through the main camera's screen space onto the interface
		// plane, then lifts the label 0.13 units above the marker.
		var screenPoint = CameraManager.Camera.WorldToScreenPoint(this.transform.position);
		var orthoPoint = CameraManager.UserInterfaceCamera.ScreenToWorldPoint(screenPoint);
		orthoPoint.z = UserInterfaceManager.UserInterfaceAnchor.transform.position.z;
		orthoPoint.y += 0.13f;
		this.floatingNameText.transform.position = orthoPoint;

		var mpb = SpecialEffectsManager.SharedMaterialBlock;
		// The block is shared, so it is cleared first; only the label's face colour is then set,
		// using the marker's current alpha.
		mpb.Clear();
		var textColor = Color.white;
		textColor.a = this.MaterialBlockAlpha;
		mpb.AddColor("_FaceColor", textColor);
		this.floatingNameText.GetComponent<MeshRenderer>().SetPropertyBlock(mpb);
	}

	/// <summary>
	/// Fills in the name after a 0.1 second wait, so the label is empty until then.
	/// </summary>
	private IEnumerator CheckName()
	{
		yield return new WaitForSeconds(0.1f);
		this.floatingNameText.text = this.Entity.CapturedCharacterName;
	}

	private PulseUISpecialEffect pulseEffect;
	private bool isVisible;
}
