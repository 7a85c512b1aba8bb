/*
 * Reactivates a pooled effect object and restarts the animators and particle systems beneath it.
 */
using UnityEngine;

/// <summary>
/// 特效物体：池中取出后播放其下的动画与粒子
/// </summary>
public class FxObj : MonoBehaviour
{
    public void Play()
    {
        gameObject.SetActive(true);
        // Activation comes first because GetComponentsInChildren skips inactive objects.
        foreach (Animator animator in GetComponentsInChildren<Animator>())
        {
            animator.Rebind();
        }
        foreach (ParticleSystem ps in GetComponentsInChildren<ParticleSystem>())
        {
            ps.Play();
        }
    }
}
