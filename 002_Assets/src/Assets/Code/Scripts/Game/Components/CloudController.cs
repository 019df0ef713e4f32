/*
 * Spawns drifting clouds as children of this object and keeps them inside a vertical band that
 * follows map scrolling. Start builds the spawn bounds, creates NumberOfClouds copies of
 * CloudPrefab and passes each to its CloudNode, which handles its own horizontal drift.
 * UpdateCloudPositionsForScroll wraps any cloud that has left the scrolled band back in from the
 * other side. On low-end devices Start returns early, AllClouds stays null and the scroll update
 * does nothing.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using Random = UnityEngine.Random;

public class CloudController : MonoBehaviour 
{
    public int NumberOfClouds = 10;
    public float MinSpeed = 1f;
    public float MaxSpeed = 10f;
    public float MinXPosition = -15f;
    public float MaxXPosition = 15f;
    public float MinYPosition = -15f;
    public float MaxYPosition = 15f;
    /// <summary>
    /// Z limits are entered as positive depths and negated in Start. With the defaults, clouds sit
    /// between local z -1 and -5.
    /// </summary>
    public float MinZPosition = 1f;
    public float MaxZPosition = 5f;

    public GameObject CloudPrefab;

    public Camera MapCamera;

    private int cloudsCreated = 0;
    private Vector3 minPos;
    private Vector3 maxPos;

    private List<CloudNode> AllClouds;
	
    void Start () 
    {
        if( GameData.IsDeviceLowEnd() )
        {
            return;
        }

        minPos = new Vector3( MinXPosition, MinYPosition, -MinZPosition );
        maxPos = new Vector3( MaxXPosition, MaxYPosition, -MaxZPosition );

        AllClouds = new List<CloudNode>();

        for( int i = 0; i < NumberOfClouds; i++ )
        {
            CreateCloud();
        }
	}

    void CreateCloud()
    {
        GameObject newCloud = Instantiate( CloudPrefab );
        // The counter is incremented before naming, so clouds are named Cloud1, Cloud2 and so on.
        cloudsCreated++;

        CloudNode cloudNode = newCloud.GetComponent<CloudNode>();
        newCloud.transform.parent = this.transform;
        newCloud.transform.rotation = this.transform.rotation;
        // Applies a 330-degree tilt about x on top of this object's rotation. InitCloud then sets
        // the same local tilt again unless shouldRotate is false.
        newCloud.transform.Rotate( new Vector3( 330, 0, 0 ) );

        newCloud.name = "Cloud" + cloudsCreated;
        
        cloudNode.InitCloud( MinSpeed, MaxSpeed, minPos, maxPos, MapCamera );
        AllClouds.Add( cloudNode );
    }

    /// <summary>
    /// With the defaults the band is 30 tall. At scrollPos 20 it spans -5 to 35, so a cloud at y 40
    /// moves to 10 and one at y -8 moves to 22. A cloud more than one band height outside moves
    /// only one band per call.
    /// </summary>
    public void UpdateCloudPositionsForScroll( float scrollPos )
    {
        if ( AllClouds != null )
        {
            float verticleBuffer = ( MaxYPosition - MinYPosition );
            float newMaxPos = MaxYPosition + scrollPos;
            float newMinPos = MinYPosition + scrollPos;

            for ( int i = 0; i < AllClouds.Count; i++ )
            {
                Vector3 pos = AllClouds[i].transform.localPosition;

                if ( pos.y > newMaxPos )
                {
                    pos.y -= verticleBuffer;
                    AllClouds[i].transform.localPosition = pos;
                }
                    
                else if ( pos.y < newMinPos )
                {
                    pos.y += verticleBuffer;
                    AllClouds[i].transform.localPosition = pos;
                }
            }
        }
    }
}
