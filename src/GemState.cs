/*
 * One gem on the board, on a body that falls under gravity. While it is in play and has not
 * landed, it watches its body each frame: once the body has rested for two frames in a row it
 * snaps to the nearest cell, writes that cell into its gem data and reports itself floored.
 * ResetFloor makes it land again, after a swap or when a gem under it breaks.
 */
using UnityEngine;

public class GemState : MonoBehaviour
{
    private const int RestingFramesToLand = 2;

    public AxieGemObject gemObject;
    public bool isFloored;
    public bool isReset;
    private bool isActive;
    private int restingFrames;

    /// <summary>
    /// Puts the gem in or out of play; a gem put in play has not landed yet.
    /// </summary>
    public void SetActive(bool active)
    {
        isActive = active;
        isFloored = false;
        isReset = false;
        restingFrames = 0;
    }

    public void ResetFloor()
    {
        isFloored = false;
        isReset = true;
        restingFrames = 0;
    }

    public void OnExplode()
    {
        isActive = false;
    }

    public GemStateData ConvertToStateData()
    {
        return new GemStateData
        {
            gemType = gemObject.gemType,
            xPos = gemObject.xPos,
            yPos = gemObject.yPos,
            isFloored = isFloored
        };
    }

    private void Update()
    {
        if (!isActive || (isFloored && !isReset))
        {
            return;
        }
        Rigidbody2D body = GetComponent<Rigidbody2D>();
        bool resting = body.IsTouchingLayers() && Mathf.Abs(body.velocity.y) < 0.01f;
        restingFrames = resting ? restingFrames + 1 : 0;
        if (restingFrames >= RestingFramesToLand)
        {
            gemObject.xPos = Mathf.RoundToInt(transform.localPosition.x);
            gemObject.yPos = Mathf.RoundToInt(transform.localPosition.y);
            transform.localPosition = new Vector3(gemObject.xPos, gemObject.yPos, transform.localPosition.z);
            isFloored = true;
            isReset = false;
        }
    }
}
