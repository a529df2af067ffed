/*
 * Builds a vapour particle system on Start and sets its emission every frame. The rate is 6 per
 * second while the stove burns, 1.5 over embers and 0 otherwise. The menu and intro override this
 * to 6.
 */
using Cottage.Core;
using UnityEngine;

namespace Cottage
{
    /// <summary>
    /// Dým z komína. Hustý, když v kamnech hoří, slabý nad žhavými uhlíky,
    /// jinak žádný; v menu a v úvodu se z komína kouří vždy.
    /// </summary>
    public sealed class ChimneySmoke : MonoBehaviour
    {
        ParticleSystem ps;

        void Start()
        {
            ps = BodyEffects.CreateVapour(transform, Vector3.zero);
            ps.transform.localRotation = Quaternion.Euler(-90f, 0, 0);   // míří vzhůru
            var main = ps.main;
            main.startLifetime = 7f;
            main.startSpeed = 0.9f;
            main.startSize = 0.9f;
            main.startColor = new Color(0.55f, 0.57f, 0.62f, 0.35f);
            // At 6 per second with a 7 s lifetime, about 42 particles are alive at once, well
            // under this cap.
            main.maxParticles = 200;
            var shape = ps.shape;
            shape.angle = 8f; shape.radius = 0.15f;
            var vel = ps.velocityOverLifetime;
            vel.enabled = true; vel.space = ParticleSystemSimulationSpace.World;
            // World-space velocity, so the drift keeps its direction however the chimney object is
            // rotated.
            vel.x = new ParticleSystem.MinMaxCurve(0.25f);   // vítr odfoukne
            vel.y = new ParticleSystem.MinMaxCurve(0f);
            vel.z = new ParticleSystem.MinMaxCurve(0.1f);
            ps.Play();
        }

        void Update()
        {
            if (ps == null) return;
            var n = NightRunner.Instance;
            bool hot = n != null && n.State != null && (n.State.Heat.Burning || n.State.Heat.HasEmbers);
            var em = ps.emission;
            // hot is true only when both the runner and its State exist, so State is only read
            // here when it is present.
            em.rateOverTime = hot ? (n.State.Heat.Burning ? 6f : 1.5f) : 0f;
            var flow = GameFlow.Instance;
            // Applied after the heat check, so in the menu and intro it takes precedence.
            if (flow != null && (flow.State == FlowState.Menu || flow.State == FlowState.Intro))
                em.rateOverTime = 6f;
        }
    }
}
