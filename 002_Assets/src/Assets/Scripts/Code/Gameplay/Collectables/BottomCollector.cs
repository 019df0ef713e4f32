/*
 * Marks an object as a bottom collector; Cell.HasBottomCollector looks for it.
 */
using UnityEngine;
using TorriRo;

public class BottomCollector : MonoBehaviour
{
    public bool CollectorWasMoved { get; set; }
}
