/*
 * Each frame, gives this object's local x scale the same sign as its container's, so the two
 * negatives multiply back and its world x scale stays positive.
 */
using UnityEngine;

public class NoFlip : MonoBehaviour {

    public Transform container;

    void Update()
    {
        // A container x scale of exactly zero matches neither branch, so the scale is left
        // unchanged.
        if (container.transform.localScale.x < 0)
        {
            if (this.transform.localScale.x > 0)
            {
                this.transform.localScale = new Vector3(this.transform.localScale.x * -1, this.transform.localScale.y, this.transform.localScale.z);
            }
        }
        else if (container.transform.localScale.x > 0)
        {
            if (this.transform.localScale.x < 0)
            {
                this.transform.localScale = new Vector3(this.transform.localScale.x * -1, this.transform.localScale.y, this.transform.localScale.z);
            }
        }
    }
}
