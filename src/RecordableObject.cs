/*
 * Replays a recorded path of timed keyframes on a game object. Keys are appended through addKey,
 * and time advances only through addTime. On each frame, Update finds the key pair around the
 * elapsed time and interpolates the position between them. It also aims at and fires on a target
 * when the current key is a shoot action. Outside the recorded time span, the object is moved far
 * below the map, and it explodes once as it leaves.
 */
using UnityEngine;
using System;
using System.Collections;

public class RecordableObject : MonoBehaviour
{
    /// <summary>
    /// Playback clock, moved only by addTime and zeroed by reset.
    /// </summary>
    private float elapsed;
    private GUIText debugText;
    public CEvent currentEvent = null;
    public ArrayList events;
    /// <summary>
    /// Captured before the random yaw is applied, so every aim is built on the prefab's own
    /// rotation.
    /// </summary>
    Quaternion initialRotation;
    private Shoot shootComp;
    /// <summary>
    /// Instant of the last key that fired; -1 means no shot yet.
    /// </summary>
    private float timeLastFire = -1;

    void Start()
    {
        initialRotation = transform.rotation;
        transform.rotation = Quaternion.AngleAxis(UnityEngine.Random.value * 360.0f, Vector3.up);

        GameObject dt = GameObject.Find("Debug text");
        if (dt != null)
            debugText = dt.guiText;

        shootComp = this.GetComponent<Shoot>();
    }

    /// <summary>
    /// Returns the first index in [i, j] whose instant is at least val, or j + 1 if val is past
    /// them all. It assumes keys were added in ascending instant order. For instants 0, 1, 2 and
    /// val 1.5, it returns 2.
    /// </summary>
    private int binarySearch(float val, int i, int j)
    {
        int range = j - i + 1;
        if (range == 1)
        {
            if (val <= ((CEvent)events[i]).instant)
                return i;
            else
                return i + 1;
        }
        else
        {
            // Picks the left-middle element, so a two-element range splits into two single
            // elements.
            int middle = (i - 1) + range / 2;
            if (val <= ((CEvent)events[middle]).instant)
                return binarySearch(val, i, middle);
            else
                return binarySearch(val, middle + 1, j);
        }
    }

    private int linearSearch(float val, int i, int j)
    {
        int first = i;
        while (val > ((CEvent)events[first]).instant && first < j)
            first++;
        return first;
    }

    void Update()
    {
        Vector3 oldPos = transform.position;
        if (events != null && events.Count > 0)
        {
            // Before the first key or after the last, the object is parked at y = -50. Because its
            // height is then below zero, the explosion happens only once, at the moment it leaves.
            if (elapsed < ((CEvent)events[0]).instant || elapsed > ((CEvent)events[events.Count - 1]).instant)
            {
                if (shootComp != null)
                {
                    if (transform.position.y >= 0)
                        shootComp.explode();
                }
                transform.position = new Vector3(GameEngine.mapWidth / 2.0f, -50.0f, -GameEngine.mapHeight / 2.0f);
            }
            else
            {
                // Subtracting one gives the key at or before elapsed. For instants 0, 1, 2 and
                // elapsed 1.5, index is 1 and interval is 0.5, so the object sits halfway to key
                // 2.
                int index = binarySearch(elapsed, 0, events.Count - 1) - 1;
                if (index < 0)
                    index = 0;
                if (index < events.Count)
                {
                    Vector3 pos = ((CEvent)events[index]).position;
                    if (index < events.Count - 1)
                    {
                        float lTime = (((CEvent)events[index + 1]).instant - ((CEvent)events[index]).instant);
                        float interval = (elapsed - ((CEvent)events[index]).instant) / lTime;
                        Vector3 diff = ((CEvent)events[index + 1]).position - ((CEvent)events[index]).position;
                        diff *= interval;
                        // Stored y and z are swapped: stored z becomes world height, and stored y
                        // becomes world depth.
                        transform.position = new Vector3(pos.x + diff.x, pos.z + diff.z, pos.y + diff.y);
                    }
                    else
                    {
                        transform.position = new Vector3(pos.x, pos.z, pos.y);
                        index = events.Count - 1;
                    }
                }

                // Remembering the instant of the last shot keeps one SHOOT keyframe from firing
                // every frame it stays current.
                currentEvent = (CEvent)events[index];
                if (currentEvent.action == 1)
                { // SHOOT
                    GameObject target;
                    // Defenses target units and others target defenses, looked up by the key's
                    // argument.
                    if (name.StartsWith("Def"))
                        target = GameObject.Find("Unit " + currentEvent.argument);
                    else
                        target = GameObject.Find("Defense " + currentEvent.argument);

                    if (target != null)
                    {
                        // A target parked below the map is inactive and is ignored.
                        if (target.transform.position.y >= 0)
                        {
                            Vector3 dir = target.transform.position - transform.position;
                            dir.Normalize();
                            transform.rotation = initialRotation * Quaternion.FromToRotation(Vector3.forward, dir);
                            // Nothing fires while the game is paused.
                            if (!GameEngine.pause && currentEvent.instant != timeLastFire && shootComp != null)
                            {
                                shootComp.shoot(target.transform.position);
                                timeLastFire = currentEvent.instant;
                            }
                        }
                    }
                }
                else if (index > 0 && name.StartsWith("Uni"))
                { // MOVE
                    Vector3 dir = transform.position - oldPos;
                    dir.Normalize();
                    transform.rotation = initialRotation * Quaternion.FromToRotation(Vector3.forward, dir);
                }
            }
        }
    }

    public void addKey(float instant, Vector3 position)
    {
        // Action -1 marks a plain movement key.
        addKey(instant, position, -1, -1);
    }

    public void addKey(float instant, Vector3 position, int action, int argument)
    {
        if (events == null)
            events = new ArrayList();
        events.Add(new CEvent(instant, position, action, argument));
    }

    public void addTime(float step)
    {
        elapsed += step;
    }

    public void reset()
    {
        elapsed = 0;
        timeLastFire = -1;
    }
}
