/*
 * Counts 2D colliders on the mask's layers inside a circle; a unit with two colliders counts
 * twice.
 */
using Mivador;
using UnityEngine;
using SeldaVan;

public class DetectAroundEnemy : MonoBehaviour
{
    public int DetectEnemyAroundTarget(Vector3 targetPos, float detectRadius, LayerMask enemyMask)
    {
        return Physics2D.OverlapCircleAll(targetPos, detectRadius, enemyMask.value).Length;
    }
}
