using UnityEngine;

namespace Miveno.Scripts.Utility
{
    /// <summary>
    /// Attach to a GameObject with <see cref="ParticleSystem"/> (e.g. ring FX).
    /// Destroys the object automatically when the particle system has finished
    /// (no living particles and nothing scheduled to emit).
    /// </summary>
    public class SpawnParticleEffect : MonoBehaviour
    {
        private ParticleSystem ps;

        private void Start()
        {
            // If missing, ps stays null and Update returns every frame, so the object lives on.
            ps = GetComponent<ParticleSystem>();

            if (ps == null)
            {
                Debug.LogWarning("No ParticleSystem found on this GameObject. It will not be destroyed.");
                return;
            }
        }

        private void Update()
        {
            if (!ps)
            {
                return;
            }

            // Standard pattern: kill when the system has fully played out.
            if (!ps.IsAlive(true))
            {
                Destroy(gameObject);
            }
        }
    }
}
