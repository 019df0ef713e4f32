/*
 * Drives one map cloud. InitCloud picks a random speed, starts an endless scale pulse, optionally
 * tilts the cloud and places it at a random x within the given bounds. Update does nothing until
 * InitCloud has run. After that it moves the cloud along x each frame, and once the cloud passes
 * the far edge for its direction it respawns at the opposite edge with a new y, z, transparency
 * and, if enabled, sprite.
 */
using System;
using System.Collections;
using UnityEngine;
using Random = UnityEngine.Random;

public class CloudNode : MonoBehaviour
{
    private bool hasStarted = false;
    private float speed;

    private Vector3 minPos;
    private Vector3 maxPos;

    private tk2dSprite sprite;

    [SerializeField]
    private bool changeSprite = true;

    public void InitCloud( float minSpeed, float maxSpeed, Vector3 inMinPos, Vector3 inMaxPos, Camera cloudCamera, bool shouldRotate = true ) 
    {
        hasStarted = true;

        minPos = inMinPos;
        maxPos = inMaxPos;

        // If minSpeed is negative, the speed can be negative and the cloud drifts toward minPos.x
        // instead. A speed of exactly 0 never triggers a respawn.
        speed = Random.Range( minSpeed, maxSpeed );

        sprite = GetComponent<tk2dSprite>();

        Hashtable iTweenScaleArgs = new Hashtable();

        // Scales by 1.1 over 10 seconds and ping-pongs, so the cloud slowly swells and shrinks for
        // as long as it exists.
        iTweenScaleArgs.Add( "amount", new Vector3( 1.1f, 1.1f, 1.1f ) );
        iTweenScaleArgs.Add( "time", 10f );
        iTweenScaleArgs.Add( "looptype", iTween.LoopType.pingPong );

        iTween.ScaleBy( this.gameObject, iTweenScaleArgs );

        if( shouldRotate )
        {
            transform.localEulerAngles = new Vector3( 330f, 0, 0 );
        }
        float randomX = Random.Range( minPos.x, maxPos.x );

        RespawnAtXPos( randomX );


    }
	
	// Update is called once per frame
	void Update () 
    {
        if ( hasStarted )
        {
            // Translate works in the cloud's own space, so it moves along the tilted x axis, while
            // the edge checks read localPosition.x.
            transform.Translate( speed * Time.deltaTime, 0, 0 );

            if ( speed > 0 )
            {
                if ( transform.localPosition.x > maxPos.x )
                {
                    RespawnAtXPos( minPos.x );
                }
            }
            else if ( speed < 0 )
            {
                if ( transform.localPosition.x < minPos.x )
                {
                    RespawnAtXPos( maxPos.x );
                }
            }
        }
	
    }

    private void RespawnAtXPos( float xPos )
    {
        transform.localPosition = new Vector3( xPos, Random.Range( minPos.y, maxPos.y ), Random.Range( minPos.z, maxPos.z ) );
        
        if ( changeSprite )
        {
            // The int overload of Random.Range excludes its upper bound, so the suffix is 1, 2 or
            // 3.
            sprite.SetSprite( "map-cloud" + Random.Range( 1, 4 ) );
        }

        Color c = sprite.color;
        // Each respawn picks a new alpha between 0.3 and 0.8, varying how faint clouds look from
        // one pass to the next.
        c.a = Random.Range( 0.3f, 0.8f );
        sprite.color = c;
    }
}
