/*
 * Renders a world-space drop-down selector: a button frame showing the current option, a hidden
 * frame holding one cloned label per option, a hover highlight bar and an arrow mesh drawn every
 * frame. Options come from the serialized array, applied during the one-time Initialise run on the
 * first playing update, or from a string-array data provider. UpdateOptions clones extra labels as
 * needed, lays them out downward and records each label's index. A click on the button opens the
 * list; a click on an option copies its text and index into the selection and closes it, and
 * Escape or a mouse-leave poll also close it. A separate string provider can pick the default
 * option by its text.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class DropDownButtonViewControl : ViewControl {
	/// <summary>
	/// Only the initial capacity of the label list and index map; GenerateOption can still add
	/// labels beyond it.
	/// </summary>
	private const int									maximumOptionCount = 16;

	/// <summary>
	/// Static, so the arrow material is looked up once and shared by every drop-down instance.
	/// </summary>
	private static Material								dropdownArrowMaterial;

	private List<LabelViewControl>						optionControls = new List<LabelViewControl>(maximumOptionCount);
	/// <summary>
	/// Labels currently showing an option; hover highlighting reacts only to labels in this set, so
	/// surplus clones from a longer earlier list are ignored.
	/// </summary>
	private HashSet<LabelViewControl>					activeOptionControls = new HashSet<LabelViewControl>();
	/// <summary>
	/// Maps each active label to its position in the option list so a click can set selectedOption.
	/// </summary>
	private Dictionary<LabelViewControl, int>			optionIndexes = new Dictionary<LabelViewControl, int>(maximumOptionCount);
	private Mesh										dropdownArrowMesh;

	/// <summary>
	/// Copy of the last applied list; UpdateOptions compares against it to skip unchanged lists,
	/// and SetDefaultOptionFromProvider looks up default text in it.
	/// </summary>
	private List<string>								previousOptions = new List<string>(maximumOptionCount);
	/// <summary>
	/// Equals the last option count; show, hide and the mouse-leave poll touch only this many
	/// labels.
	/// </summary>
	private int											activeControlCount;

	/// <summary>
	/// Per-instance copy of the label material, given a render queue two above the drop-down frame
	/// in Initialise so option text draws over the frame and the highlight.
	/// </summary>
	private Material 									optionMaterial;

	[SerializeField]
	private int										defaultOption = 0;

	[SerializeField]
	private string									defaultOptionDataProvider;

	[SerializeField]
	private string[]									options = null;
	
	private int											selectedOption;
	public int SelectedOptionIndex { get { return selectedOption; } }

	/// <summary>
	/// Reads the button label's displayed text rather than indexing the options list.
	/// </summary>
	public string SelectedOption { get { return optionViewControl.Text; } }

	[SerializeField]
	private FrameViewControl						buttonFrameViewControl;
	
	[SerializeField]
	private FrameViewControl						dropDownFrameViewControl;

	[SerializeField]
	private LabelViewControl						optionViewControl;

	[SerializeField]
	private TextureViewControl						highlightViewControl;
		
	[SerializeField]
	private float									verticalDropDownTextOffset;

	[SerializeField]
	private float									verticalPadding;

	[SerializeField]
	private float									alphaIntensity = 2.25f;

	/// <summary>
	/// True while the option frame and labels are active.
	/// </summary>
	bool											isDropDownVisible;

	/// <summary>
	/// In play mode only, loads the shared arrow material on first use and a quad mesh for the
	/// arrow.
	/// </summary>
	public override void OnViewControlStart() {
		if(!Application.isPlaying) { return; }

		if(dropdownArrowMaterial == null) { dropdownArrowMaterial = SpecialEffectsManager.GetMaterial("DropdownArrowMaterial", false); }
		if(dropdownArrowMesh == null) { dropdownArrowMesh = SpecialEffectsManager.GetQuadMesh(); }
	}

	// Generates an LabelViewControl from the found option instance
	private void GenerateOption() {
		// Cloning the button's own label gives each option the same font and styling; the clone
		// starts inactive and only ShowDropDown makes it visible.
		GameObject go = Instantiate(optionViewControl.gameObject);
		go.SetActive(false);
		go.transform.parent = base.transform;
		go.transform.localRotation = Quaternion.identity;

		LabelViewControl textView = go.GetComponent<LabelViewControl>();
		// Clearing the prefix and switching to input-only collision with an enabled collider makes
		// the clone clickable; the input handlers identify options by this label.
		textView.Prefix = "";
		textView.CollisionType = CollisionTypes.InputOnly;
		textView.collider.enabled = true;

		optionControls.Add(textView);
	}

	// Updates the LabelViewControls in the drop down list
	private void UpdateOptions(string[] options) {
		// A null list changes nothing, and a list equal element by element to previousOptions
		// returns early, so repeated pushes of the same options do not rebuild the layout or reset
		// the selection.
		bool changed = false;
		if(options == null) { return; }
		if(previousOptions == null) {
			changed = true;
		} else if(previousOptions.Count != options.Length) {
			changed = true;
		} else {
			for(int i = 0, count = options.Length; i < count; i++) {
				if(options[i] != previousOptions[i]) {
					changed = true;
					break;	
				}
			}
		}
		if(changed == false) { return; }

		// Labels are only ever added, never destroyed; with 5 options and 3 labels, 2 are
		// generated, and a later shorter list leaves the surplus inactive.
		if(options.Length > optionControls.Count) {
			int c = options.Length - optionControls.Count;
			for(int i = 0; i < c; i++) { GenerateOption(); }
		}

		// The first row starts one button height plus one unit, scaled by BaseViewSizeIncrement,
		// below the button label, then shifts by the text offset and half the padding.
		Vector3 pos = optionViewControl.AnchorOffset;
		pos.y -= (buttonFrameViewControl.Height + 1f) * BaseViewSizeIncrement;
		pos.y += verticalDropDownTextOffset;
		pos.y -= verticalPadding * 0.5f;

		try{
			// Rebuilding the text mesh first makes its MeshFilter bounds match the current text
			// before they are measured; a failure is logged with the option list and layout
			// continues.
			optionViewControl.GetComponent<TMPro.TextMeshPro>().ForceMeshUpdate();
		} catch(Exception ex) {
			string contents = "Options: ";
			options.ForEach(x => contents += x + ", ");
			Debug.LogError("Drop down text mesh update caused an error: " + contents);
			Debug.LogError(optionViewControl.Text);
			Debug.LogError(ex);
		}
		// Row spacing is the label mesh height plus 0.05; without a mesh the previous spacing is
		// reused, which is zero before any measurement.
		float yPosOffset = lastOffsetValue;
		MeshFilter mf = optionViewControl.GetComponent<MeshFilter>();
		if(mf != null && mf.sharedMesh != null) {
			yPosOffset = optionViewControl.GetComponent<MeshFilter>().sharedMesh.bounds.size.y + 0.05f;	
		}
		lastOffsetValue = yPosOffset;

		activeOptionControls.Clear();
		optionIndexes.Clear();

		// Ensures that the default option is not out of range
		if(defaultOption >= 0) { defaultOption = Mathf.Clamp(defaultOption, 0, options.Length - 1); }

		// Each used label gets the raised option material, its text, the next row position and a
		// depth just above the frame, then the cursor moves down one row.
		for(int i = 0; i < optionControls.Count; i++) {
			LabelViewControl op = optionControls[i];
			if(i < options.Length) {
				if(defaultOption >= 0 && i == defaultOption) {
					optionViewControl.Text = options[i];
					selectedOption = i;
				}
				op.Renderer.sharedMaterial = optionMaterial;
				op.Text = options[i];
				op.AnchorOffset = pos;
				op.DepthOffset = dropDownFrameViewControl.DepthOffset + 0.01f;
				op.ApplyPositioning(false);
				pos.y -= yPosOffset;
				activeOptionControls.Add(op);
				optionIndexes.Add(op, i);
			}
		}

		// The frame grows with the row count: spacing 0.3 with 4 options gives a modifier of 1.2,
		// so the frame's vertical size modifier is 2.4 plus verticalPadding.
		activeControlCount = options.Length;
		float ySizeModifier = lastOffsetValue * activeControlCount;
		dropDownFrameViewControl.Height = -2.5f;
		dropDownFrameViewControl.SetSizeModifier(0f, ySizeModifier * 2f + verticalPadding);
		highlightViewControl.Width = Width - 3.5f;
		highlightViewControl.UpdateSize();
		// Recorded last, for the next change check.
		previousOptions.Clear();
		previousOptions.AddRange(options);
	}

	/// <summary>
	/// The first left click on a closed button with options opens the list; otherwise a click on a
	/// label selects it, a click on the button's own label only closes the list, and a click on
	/// anything else does nothing.
	/// </summary>
	public override void OnViewControlMouseButtonDown(MouseInputState inputState, ViewControl child = null) {
		if(inputState.LeftMouseButton) {
			if(isDropDownVisible == false && activeOptionControls.Count > 0) {
				ShowDropDown();
				SuppressInputHandler();
			} else {
				LabelViewControl optionSelected = child as LabelViewControl;
				if(optionSelected != null) {
					if(optionSelected != optionViewControl) {
						optionViewControl.Text = optionSelected.Text;
						selectedOption = optionIndexes[optionSelected];
					}
					HideDropDown();
				}
			}
		}
	}

	/// <summary>
	/// Moves the highlight bar to the hovered option's height while keeping its x and z; hovering a
	/// non-label hides it, and hovering an inactive label leaves it unchanged.
	/// </summary>
	public override void OnViewControlMouseOver(ViewControl child = null) {
		LabelViewControl optionBeingMousedOver = child as LabelViewControl;
		if(isDropDownVisible && optionBeingMousedOver != null && activeOptionControls.Contains(optionBeingMousedOver)) {
			highlightViewControl.gameObject.SetActive(true);
			Vector3 pos = highlightViewControl.gameObject.transform.position;
			pos.y = optionBeingMousedOver.transform.position.y;
			highlightViewControl.gameObject.transform.position = pos;
		} else if(isDropDownVisible && optionBeingMousedOver == null) {
			highlightViewControl.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Row spacing from the last successful measurement, reused when the label has no mesh.
	/// </summary>
	private float	lastOffsetValue;
	public override void OnViewControlUpdate() {
		if(!Application.isPlaying) { return; }
		

		// Initialise runs only once, on the first playing update rather than at start.
		Initialise();

		if(IsMouseOver || isDropDownVisible) {
			// Fades the button frame in by 3.5 times frame time while hovered or open, and out
			// otherwise.
			buttonFrameViewControl.Fade(3.5f * Time.deltaTime, float.NaN, 0.9f);
		} else {
			buttonFrameViewControl.Fade(-3.5f * Time.deltaTime, float.NaN, 0.9f);
		}

		if(isDropDownVisible && Input.GetKeyDown(KeyCode.Escape)) {
			HideDropDown();
		}

		// The arrow scale is 0.225 of the control height in world units; the mesh is scaled in
		// place only once, so later height changes do not resize it.
		float scale = 1f;
		scale *=  Height * BaseViewSizeIncrement * 0.225f;
		if(dropdownMeshScaled == false) {
			MeshUtilities.ScaleMesh(ref dropdownArrowMesh, null, scale);
			dropdownMeshScaled = true;
		}

		Vector3 pos = gameObject.transform.position;
		// Half the width puts the arrow at the right edge along the rotated x axis, then it is
		// inset by 2.15 arrow scales.
		pos += (transform.rotation * new Vector3((Width * BaseViewSizeIncrement) * 0.5f - scale * 2.15f, 0f, 0f));
		// DrawMesh draws only for the current frame, so the arrow must be submitted on every
		// update.
		Graphics.DrawMesh(dropdownArrowMesh, pos, transform.rotation, dropdownArrowMaterial, gameObject.layer, CameraManager.WorldCamera);
	}

	private bool initialised;
	private bool dropdownMeshScaled;
	/// <summary>
	/// Must run before the serialized options are applied because UpdateOptions assigns
	/// optionMaterial to each label.
	/// </summary>
	private void Initialise() {
		if(initialised) { return; }
		initialised = true;

		dropDownFrameViewControl.SetSizeModifier(0f, 0f);
		dropDownFrameViewControl.CreateOwnMaterial(RenderQueues.Transparent, 1);
		Color colour = dropDownFrameViewControl.Renderer.sharedMaterial.color;
		// Darkens the frame's own material to 80% of its colour and sets its alpha intensity.
		colour *= 0.8f;
		dropDownFrameViewControl.ApplyPerMaterialProperty("_Color", colour);
		dropDownFrameViewControl.ApplyPerMaterialProperty("_Alpha", alphaIntensity);
		optionMaterial = Instantiate(optionViewControl.Renderer.sharedMaterial);
		optionMaterial.renderQueue = dropDownFrameViewControl.Renderer.sharedMaterial.renderQueue + 2;

		highlightViewControl.RegenerateMesh();
		highlightViewControl.CreateOwnMaterial(RenderQueues.Default, 0);
		// Queue order is frame, then highlight at +1, then option text at +2, so the highlight
		// sits behind the text.
		highlightViewControl.Renderer.sharedMaterial.renderQueue = dropDownFrameViewControl.Renderer.sharedMaterial.renderQueue + 1;

		dropDownFrameViewControl.gameObject.SetActive(false);
		highlightViewControl.gameObject.SetActive(false);

		// With a default-option channel and a provider, the default waits for the provider, and if
		// the options also come from a provider it waits until they arrive; otherwise both flags
		// are set and provider defaults are ignored.
		if(string.IsNullOrEmpty(defaultOptionDataProvider) == false && worldControlDataProvider != null) {
			(worldControlDataProvider as IDataDelegateHandler).RegisterViewControlForData<string>(defaultOptionDataProvider, SetDefaultOptionFromProvider);
			waitForExternalOptions = (string.IsNullOrEmpty(dataProviderName) == false && worldControlDataProvider != null);
		} else {
			defaultOptionSetFromProvider = true;
			defaultOptionUsed = true;
		}

		if(options != null && options.Length > 0) {
			UpdateOptions(options);
		}

		// Starts the mouse-leave poll that closes the list.
		StartSelfEnablingCoroutine(CheckMouseOver());
	}

	private void HideDropDown() {
		if(isDropDownVisible) {
			isDropDownVisible = false;
			dropDownFrameViewControl.gameObject.SetActive(false);
			for(int i = 0; i < activeControlCount; i++) {
				optionControls[i].gameObject.SetActive(false);
			}
			highlightViewControl.gameObject.SetActive(false);
		}
	}

	private void ShowDropDown() {
		if(isDropDownVisible == false) {
			isDropDownVisible = true;
			dropDownFrameViewControl.gameObject.SetActive(true);
			for(int i = 0; i < activeControlCount; i++) {
				optionControls[i].gameObject.SetActive(true);
			}
		}
	}

	/// <summary>
	/// Every BaseViewSizeIncrement seconds, while open, closes the list if neither the button, the
	/// frame nor any active option is under the mouse.
	/// </summary>
	private IEnumerator CheckMouseOver() {
		WaitForSeconds wfs = new WaitForSeconds(BaseViewSizeIncrement);
		while(true) {
			if(isDropDownVisible) {
				if(!IsMouseOver && !dropDownFrameViewControl.IsMouseOver) {
					bool childBeingMousedOver = false;
					for(int i = 0; i < activeControlCount; i++) {
						if(optionControls[i].IsMouseOver) {
							childBeingMousedOver = true;
							break;
						}
					}
					if(childBeingMousedOver == false) {
						HideDropDown();
					}
				}
			}
			yield return wfs;
		}
	}

	public override void OnViewControlEnable() {
		buttonFrameViewControl.Fade(float.MinValue * Time.deltaTime, float.NaN, 0.9f);
	}

	private bool	defaultOptionSetFromProvider;
	private bool	defaultOptionUsed;
	private bool	waitForExternalOptions;
	private int		defaultOptionIndex;
	private string	defaultOptionText;
	/// <summary>
	/// Applies a provider default at most once; while externally supplied options are still absent
	/// it returns without using up that chance, but once past that check the flag is set even if
	/// the text is not found.
	/// </summary>
	private void SetDefaultOptionFromProvider(string option) {
		if(defaultOptionSetFromProvider) { return; }

		//We are waiting for an external data provider to populate the options and it hasnt yet. Quit out
		if(waitForExternalOptions) {
			if(previousOptions == null || previousOptions.Count == 0) { return; }
		}

		defaultOptionSetFromProvider = true;
		int idx = previousOptions.IndexOf(option);	
		if(idx >= 0) {
			defaultOptionText = option;
			defaultOptionIndex = idx;
			// -1 stops UpdateOptions from overwriting this selection with the serialized index.
			defaultOption = -1;
			optionViewControl.Text = defaultOptionText;
			selectedOption = defaultOptionIndex;

			defaultOptionUsed = true;
		}
	}

	public override void OnRegisterWorldControlDataProvider(string dataName, IDataDelegateHandler worldControl) {
		if(!string.IsNullOrEmpty(dataName)) {
			// Only a non-empty data name registers; each pushed array goes through UpdateOptions
			// and its change check.
			worldControl.RegisterViewControlForData<string[]>(dataName, x => UpdateOptions(x));
		}
	}
}
