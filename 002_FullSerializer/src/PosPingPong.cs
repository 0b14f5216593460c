/*
 * While started, moves this object back and forth between the ping and pong transforms, in local
 * or world space. currFrac advances by fracSpeed per second. Each time it passes 1 it wraps down
 * and the two ends swap, so the next leg runs the other way.
 */
using UnityEngine;

public class PosPingPong : MonoBehaviour
{
    public Transform ping;
    public Transform pong;
    public float fracSpeed = 1f;
    public float currFrac;
    public bool moveOnStart = false;
    public bool inLocalSpace = true;

    protected GlobalConsts.DelegateVoid updateDelegate;

    protected Transform start;
    protected Transform end;

    public void StartPingPong()
    {
        updateDelegate = UpdatePingPong;
    }

    public void StopPingPong()
    {
        updateDelegate = null;
    }

	protected void Start()
	{
        if (moveOnStart)
        {
            StartPingPong();
        }
    }

	protected void Update()
	{
        if (updateDelegate != null)
        {
            updateDelegate();
        }
    }

    protected void UpdatePingPong()
    {
        if (ping == null || pong == null)
        {
            return;
        }

        currFrac += fracSpeed * Time.deltaTime;
        // A loop rather than a single check, so a long frame spanning several legs still leaves
        // currFrac in 0..1. Example: fracSpeed 0.5 takes 2 seconds per leg, and currFrac 1.2
        // becomes 0.2 with the ends swapped. The swap writes to the public ping and pong fields
        // themselves.
        while (currFrac > 1f)
        {
            currFrac--;
            Transform temp = pong;
            pong = ping;
            ping = temp;
        }

        if (inLocalSpace)
        {
            transform.localPosition = Vector3.Lerp(ping.localPosition, pong.localPosition, currFrac);
        } else {
            transform.position = Vector3.Lerp(ping.position, pong.position, currFrac);
        }
    }
}
