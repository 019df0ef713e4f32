/*
 * Draws rings that expand and fade around this object. Start puts the assigned ring sprite and
 * NumberOfRings - 1 copies of it under this transform at its centre. Update scales each ring with
 * time, wrapping at MaxSize, and lowers its alpha as it grows.
 */
using UnityEngine;

public class LevelIconPulse : MonoBehaviour 
{
    // Use this for initialization
    void Start () 
    {
        // The assigned RingSprite itself becomes the first ring rather than being copied. With
        // NumberOfRings 0 the array is empty and Update's loop never runs.
        ArrayOfRings = new tk2dSprite[NumberOfRings];
        if ( NumberOfRings > 0 )
        {
            ArrayOfRings[ 0 ] = RingSprite;
            ArrayOfRings[ 0 ].transform.parent = transform;
            ArrayOfRings[ 0 ].transform.localPosition = Vector3.zero;
            ArrayOfRings[ 0 ].name = "Ring1";
            for ( int R = 1; R < ArrayOfRings.Length; R++ )
            {
                ArrayOfRings[ R ] = Instantiate( RingSprite );
                ArrayOfRings[ R ].transform.parent = transform;
                ArrayOfRings[ R ].transform.localPosition = Vector3.zero;
                ArrayOfRings[ R ].name = "Ring" + ( R + 1 ).ToString();
            }
        }
	}

	// Update is called once per frame
	void Update () 
    {
        float GlobalTime = Time.time * speed;

        for ( int R = 0; R < ArrayOfRings.Length; R++ )
        {
            // The rings are spread evenly over the cycle. With 3 rings, MaxSize 2 and GlobalTime
            // 0.5, their times are 0.5, 1.17 and 1.83, giving alphas of 0.75, 0.42 and 0.08. On
            // reaching MaxSize a ring drops back to scale 0 at full alpha.
            float Ringtime = GlobalTime + ( R * ( MaxSize / ( NumberOfRings ) ) );
            Ringtime = Ringtime % ( ( MaxSize ) );
            ArrayOfRings[ R ].scale = Vector3.one * Ringtime;
            Color col = ArrayOfRings[ R ].color;
            col.a = ( 1 - ( Ringtime / MaxSize ) );
            ArrayOfRings[ R ].color = col;
        }
    }
    public tk2dSprite RingSprite;
    tk2dSprite[] ArrayOfRings;
    public int NumberOfRings = 3;

    public float speed = 1f;
    public float MaxSize = 2;
}
