/*
 * Stands in for the Unity engine's Animator: it takes triggers and plays nothing.
 */
namespace UnityEngine
{
    public class Animator : Behaviour
    {
        public void SetTrigger(string name)
        {
        }
    }
}
