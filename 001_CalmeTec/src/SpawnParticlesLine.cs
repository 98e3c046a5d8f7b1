/*
 * Emits single particles at points spread along a line between two transforms. The playable
 * component hands its endpoints, count and jitter to SpawnLine, which takes fractions along the
 * segment from one of two generators, moves the particle system to each interpolated point and
 * emits one particle there, leaving the system at the last point.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;

public class SpawnParticlesLine : PlayableEffectComponent
{
    [SerializeField] private Transform PointA;
    [SerializeField] private Transform PointB;
    [SerializeField] private int SpawnCount = 10;
    [SerializeField] private float Randomness = 1f;
    [SerializeField] private ParticleSystem System;
    [SerializeField] private bool IncludeEndPoints;

    private void OnDrawGizmos()
    {
        Gizmos.DrawLine(PointA.position, PointB.position);
    }

    public override void Play()
    {
        SpawnParticlesShape.SpawnLine(System, PointA.position, PointB.position, SpawnCount, Randomness, IncludeEndPoints);
    }
}

public static class SpawnParticlesShape
{
    public static void SpawnLine(ParticleSystem particleSystem, Vector3 posA, Vector3 posB, int spawnCount, float randomness, bool includeEndPoints = false)
    {
        IEnumerable<float> points;
        if (includeEndPoints)
        {
            points = EvenDivisionIncludingEndPoints(spawnCount, randomness);
        }
        else
        {
            points = EvenDivisionRandom(spawnCount, randomness);
        }
        foreach (var point in points)
        {
            particleSystem.transform.position = Vector3.Lerp(posA, posB, point);
            particleSystem.Emit(1);
        }
    }

    private static IEnumerable<float> EvenDivisionIncludingEndPoints(int pointCount, float randomness)
    {
        // Pins 0 and 1 and jitters interior points by up to half a section; pointCount 5 gives 4
        // sections, so point 2 lands in 0.375..0.625. Values below 2 still yield both ends.
        yield return 0;
        randomness = Mathf.Clamp01(randomness);
        int sections = pointCount - 1;
        for (int i = 1; i < sections; i++)
        {
            yield return (i + randomness * Random.Range(-0.5f, 0.5f)) / sections;
        }
        yield return 1;
    }

    private static IEnumerable<float> EvenDivisionRandom(int pointCount, float randomness)
    {
        randomness = Mathf.Clamp01(randomness);
        for (int i = 0; i < pointCount; i++)
        {
            // Centres each point in its own slot: pointCount 4 gives 0.125, 0.375, 0.625, 0.875,
            // each moved at most ±0.125 when randomness is 1.
            yield return (i + 0.5f + randomness * Random.Range(-0.5f, 0.5f)) / pointCount;
        }
    }
}
