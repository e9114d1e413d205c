/*
 * Finds this object's Polyhedron children stacked directly above a given cube, skipping the cube
 * itself and children without a Polyhedron.
 */
using UnityEngine;
using System.Collections.Generic;

public class BlowUpTower : MonoBehaviour
{
    void Start()
    {
    
    }

    public List<Polyhedron> findCubesAbove(Polyhedron thisCube) {
        List<Polyhedron> foundCubes = new List<Polyhedron>();

        for(int i = 0; i < gameObject.transform.childCount; i++) {
            Polyhedron gotCube = gameObject.transform.GetChild(i).GetComponent<Polyhedron>();

            if (gotCube == null || gotCube == thisCube) continue;

            // Exact float equality on x and z, so only cubes placed on identical column
            // coordinates count as above.
            if(gotCube.transform.position.x == thisCube.transform.position.x) {
                if(gotCube.transform.position.z == thisCube.transform.position.z) {
                    if(gotCube.transform.position.y > thisCube.transform.position.y) {
                        foundCubes.Add(gotCube);
                    }
                }
            }
        }

        return foundCubes;
    }
}
