using UnityEngine;

// The parts of one of the timed reward's chests, which MenuTimedReward animates
public class TreasureChestPieces : MonoBehaviour
{
    public tk2dSprite ChestTop;
    public tk2dSprite ChestBottom;
    public tk2dSprite ChestBack;
    public tk2dSprite ChestPadlock;
    public ParticleSystem Particles;
    public SqueezePulseAnimation Pulse;
    public tk2dUIItem UIItem;

    // Cleared once a chest has been chosen
    public bool canClick = true;
}
