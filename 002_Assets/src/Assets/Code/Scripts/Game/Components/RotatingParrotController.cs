/*
 * Places a ring of parrots around this object and turns them as a group. On low-end devices Start
 * destroys the object. Otherwise it loads the parrot prefab and gives each of numberOfParrots
 * instances a distinct angle on a circle of the given radius, a random height around height and a
 * random body material. It also adds or reuses a RotateForever on this object to spin the group.
 * Update rolls every parrot with the same sine wave.
 */
using System;
using UnityEngine;
using TorriRo;
using TorriRo.Extensions;
using System.Collections.Generic;

public class RotatingParrotController : MonoBehaviour
{

    // Use this for initialization
    void Start()
    {
        if ( GameData.IsDeviceLowEnd() )
        {
            Destroy( this.gameObject );
            return;
        }
        parrotPrefab = Resources.Load( "Prefabs/GameComponents/ParrotParent" ) as GameObject;
        materialOptions = new string[] { "Models/Parrot/Materials/Blue/parrot-blue-body", "Models/Parrot/Materials/Red/parrot-red-body", "Models/Parrot/Materials/Green/parrot-green-body", "Models/Parrot/Materials/Purple/parrot-purple-body" };
        List<float> positions = new List<float>();

        // There are 36 candidate angles, 10 degrees apart, from 0 to 350. Each parrot takes one at
        // random and removes it, so no two parrots share an angle, and the inspector's 1-to-36
        // range on numberOfParrots keeps the list from running out.
        for ( int i = 0; i < 36; i++ )
        {
            positions.Add( i * 10 );
        }

        positions.Shuffle();

        for ( int i = 0; i < numberOfParrots; i++ )
        {
            GameObject newParrot = Instantiate( parrotPrefab );
            newParrot.transform.parent = this.transform;
            parrots.Add( newParrot );

            int index = UnityEngine.Random.Range( 0, positions.Count );
            float eulerY = positions[index];
            positions.Remove( eulerY );

            // For example, an angle of 90 gives x 0 and z equal to radius, while an angle of 0
            // gives x equal to radius and z 0.
            float radians = eulerY * Mathf.Deg2Rad;
            float x = radius * Mathf.Cos( radians );
            float z = radius * Mathf.Sin( radians );

            float randomY = height + UnityEngine.Random.Range( -range, range );

            newParrot.transform.localPosition = new Vector3( x, randomY, z );
            // Yaw is 180 minus the angle for OneWay and minus the angle otherwise, turning the
            // parrots 180 degrees apart in the two modes. This is paired with the opposite sign of
            // ySpeed below. eulerAngles is set in world space.
            newParrot.transform.eulerAngles = direction == RotationDirection.OneWay ? new Vector3( 0, 180 - eulerY, 0 ) : new Vector3( 0, -eulerY, 0 );

            // The rotator is fetched on every pass but added only once, and each pass writes the
            // same ySpeed.
            RotateForever rotator = this.gameObject.GetComponent<RotateForever>();
            if ( rotator == null )
            {
                rotator = this.gameObject.AddComponent<RotateForever>();
            }
            rotator.ySpeed = direction == RotationDirection.OneWay ? -0.05f : 0.05f;

            SkinnedMeshRenderer renderer = newParrot.GetComponentInChildren<SkinnedMeshRenderer>();
            int matIndex = UnityEngine.Random.Range( 0, materialOptions.Length );
            // The material is loaded once per parrot. Each parrot picks one of the four paths
            // independently, so colours can repeat.
            Material mat = Resources.Load( materialOptions[matIndex] ) as Material;
            renderer.material = mat;
        }
    }

    // Update is called once per frame
    void Update()
    {
        foreach ( GameObject p in parrots )
        {
            Vector3 euler = p.transform.localEulerAngles;
            // All parrots use the same Time.time, so they roll together between -15 and +15
            // degrees about z. One full swing takes about 21 seconds, which is 2π divided by 0.3.
            euler.z = Mathf.Sin( Time.time * 0.3f ) * 15;
            p.transform.localEulerAngles = euler;
        }
    }

    private GameObject parrotPrefab;
    private string[] materialOptions;
    private List<GameObject> parrots = new List<GameObject>();

    [SerializeField] private float height = 2;
    [SerializeField]
    [Range( 1, 36 )]
    private int numberOfParrots;
    [SerializeField] private float range = 1;
    [SerializeField] private float radius;
    [SerializeField] private RotationDirection direction;

    enum RotationDirection
    {
        OneWay,
        TheOther
    }
}
