/*
 * Loops random glitch bursts on a shared material while enabled, and clears the glitch values each
 * time it is enabled.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;

public class GlitchShake : MonoBehaviour {

    [SerializeField]
    Material mat;

    private void OnEnable()
    {
        mat.SetFloat("_Glitch", 0);
        mat.SetTextureOffset("_GlitchTex", Vector2.zero);

        StartCoroutine(RunGlitch());
    }

    IEnumerator RunGlitch()
    {
        // Waits 0 to 3s, then over a 0.07 to 0.15s burst it pushes _Glitch toward ±0.1 and, two
        // times in three (the integer Range excludes 3), shifts the texture vertically.
        yield return new WaitForSeconds(UnityEngine.Random.Range(0, 3f));

        float burstTime = UnityEngine.Random.Range(0.07f, 0.15f);

        mat.DOFloat(UnityEngine.Random.Range(-0.1f, 0.1f), "_Glitch", burstTime);
        if (UnityEngine.Random.Range(0, 3) != 0)
            mat.DOOffset(new Vector2(0, UnityEngine.Random.Range(-1f, 1f)), "_GlitchTex", burstTime);

        yield return new WaitForSeconds(burstTime);
        mat.DOFloat(0, "_Glitch", 0.1f);
        mat.DOOffset(Vector2.zero, "_GlitchTex", 0.1f);

        yield return new WaitForSeconds(0.1f);
        // Each cycle starts a fresh coroutine; deactivating the GameObject stops the loop, and
        // OnEnable restarts it.
        StartCoroutine(RunGlitch());
    }
}
