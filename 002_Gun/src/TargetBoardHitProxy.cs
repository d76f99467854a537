/*
 * Forwards every hit unchanged to another board, so hits on this object score on that board.
 */
using UnityEngine;

public class TargetBoardHitProxy : AbstractTargetBoard
{
    public AbstractTargetBoard board;

    public override void MakeHit(float damage, Ray ray, Collider collider, Vector3 hitPosition, string shooterID)
    {
        board.MakeHit(damage, ray, collider, hitPosition, shooterID);
    }
}
