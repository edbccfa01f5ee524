/*
 * Shows a blinking light above a mine. Start tints the mine cyan, loads a flash quad and material
 * once, and runs a coroutine that draws the quad each frame while the renderer is enabled. The
 * coroutine fades the quad's alpha in and out at rates tied to the time until detonation, and
 * holds it at full while the mine is triggered.
 */
using System.Collections;
using UnityEngine;

public class MineUserInterfaceObject : GameEntityUserInterfaceObject<MineGameEntity> {

    /// <summary>
    /// These are static, so every mine shares one material and one quad, which are loaded and
    /// scaled on the first start only.
    /// </summary>
    static Material flashMaterial;
    static Mesh flashMesh;

    protected override void OnGameEntityUserInterfaceObjectStart() {

        if (flashMaterial == null) {
            flashMaterial = SpecialEffectsManager.GetMaterial("MineFlashMaterial", false);
        }

        if (flashMesh == null) {
            flashMesh = SpecialEffectsManager.GetQuadMesh();
            MeshUtilities.ScaleMesh(ref flashMesh, null, 0.075f);
        }

        Color startColor = UserInterfaceManager.Colours.Cyan;
        ApplyPerMaterialProperty("_Color", startColor);

        StartSelfEnablingCoroutine(DoMineFlash());

    }

    IEnumerator DoMineFlash() {

        float lerp = 1f;
        float flashInRate = 1f;
        float sampledLerp = 0f;

        MaterialPropertyBlock propertyBlock = SpecialEffectsManager.SharedMaterialBlock;

        Vector3 flashPosition = transform.position + new Vector3(0, 0.055f, 0);

        var renderer = Renderer;

        while (renderer.enabled) {

            if (Entity.IsTriggered) {
                lerp = 1f;
            }

            propertyBlock.Clear();
            propertyBlock.AddFloat("_Alpha", lerp);
            Graphics.DrawMesh(flashMesh, flashPosition, Quaternion.identity, flashMaterial, 0, CameraManager.Camera, 0, propertyBlock);

            if (!Entity.IsTriggered) {
                // Alpha moves toward the current target at flashInRate per second, and the target
                // flips on arrival. With TimeUntilDetonationAsPercentage at 1, fading in takes 1 s
                // and fading out 5 s; at 0, they take 1/30 s and 0.2 s.
                lerp = Mathf.MoveTowards(lerp, sampledLerp, flashInRate * TimeManager.DeltaTime);
                float timeInPercentage = Entity.TimeUntilDetonationAsPercentage;
                if (lerp == sampledLerp) {
                    if (sampledLerp == 0) {
                        sampledLerp = 1;
                        flashInRate = Mathf.Lerp(30, 1, timeInPercentage);
                    }
                    else if (sampledLerp == 1) {
                        sampledLerp = 0;
                        flashInRate = Mathf.Lerp(5, 0.2f, timeInPercentage);
                    }
                }
            }

            yield return null;

        }

    }

}
