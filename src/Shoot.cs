/*
 * Fires a projectile from a spawn point toward a target, tells its mover how far to go, and plays
 * a sound. It also spawns an explosion at its own pose.
 */
using UnityEngine;

public class Shoot : MonoBehaviour
{
    public GameObject shot;
    public Transform shotSpawn;
    public GameObject explosion;
    float distanceToTravel;

    private GameObject shotInstance;

    // Use this for initialization
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
    }

    public void shoot(Vector3 target)
    {
        shotInstance = (GameObject)Instantiate(shot, shotSpawn.position, shotSpawn.rotation);
        // The straight-line distance from this object to the target becomes the projectile's
        // travel distance.
        shotInstance.GetComponent<Done_Mover>().distance = (target - transform.position).magnitude;
        audio.Play();
        distanceToTravel = (target - transform.position).magnitude;
    }

    public void explode()
    {
        Instantiate(explosion, transform.position, transform.rotation);
    }
}
