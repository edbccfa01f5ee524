/*
 * Each camera render, copies either the camera image or a set alternate texture into the screen
 * render texture, passing it through the effects material unless effects are disabled. Nothing
 * happens until SetVisualEffectsParameters has run.
 */
using UnityEngine;

public class VisualEffectsController : MonoBehaviourBase {
    Material visualEffectsMaterial;
    [SerializeField] RenderTexture screenRenderTexture;
    [SerializeField] Material screenRenderMaterial;
    /// <summary>
    /// Stays false until SetVisualEffectsParameters runs, so OnRenderImage never touches the unset
    /// effects material.
    /// </summary>
    bool parametersSet;

    bool disableVisualEffects;
    public bool DisableVisualEffects { get { return disableVisualEffects; } set { disableVisualEffects = value; } }

    Texture2D alternateSourceTexture;

    public void SetVisualEffectsParameters(Material visualEffects, Material screenMaterial, RenderTexture screenTexture) {
        visualEffectsMaterial = visualEffects;
        screenRenderMaterial = screenMaterial;
        screenRenderTexture = screenTexture;

        // Binds the render texture to the screen material, so whatever OnRenderImage writes there
        // is what that material displays.
        screenRenderMaterial.mainTexture = screenTexture;

        parametersSet = true;
    }

    public void SetAlternateSourceTexture(Texture2D texture) {
        alternateSourceTexture = texture;
    }

    public void ResetSourceTexture() {
        alternateSourceTexture = null;
    }

    void OnRenderImage(RenderTexture source, RenderTexture destination) {
        if (parametersSet) {
            // A fresh value in 0.01 to 1 each frame.
            visualEffectsMaterial.SetFloat("_Random", Random.Range(0.01f, 1f));
            // Only x and y carry the size; z and w are 0.
            visualEffectsMaterial.SetVector("_TextureSize", new Vector4(source.width, source.height));

            if (disableVisualEffects) {
                // Do not apply Shader
                if (alternateSourceTexture != null) {
                    Graphics.Blit(alternateSourceTexture, screenRenderTexture);
                } else {
                    Graphics.Blit(source, screenRenderTexture);
                }
            } else {
                // Apply Shader
                if (alternateSourceTexture != null) {
                    Graphics.Blit(alternateSourceTexture, screenRenderTexture, visualEffectsMaterial);
                } else {
                    Graphics.Blit(source, screenRenderTexture, visualEffectsMaterial);
                }
            }
        }
    }
}
