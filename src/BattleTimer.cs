/*
 * The timer a battle event waits on: started with a duration, it counts up each frame and stops
 * running once it reaches it.
 */
using System;

[Serializable]
public class BattleTimer
{
	public bool running;
	public float currTimer;
	public float timerDuration;

	public void StartTimer(float seconds)
	{
		currTimer = 0f;
		timerDuration = seconds;
		running = seconds > 0f;
	}

	public void Tick(float seconds)
	{
		if (running)
		{
			currTimer += seconds;
			running = currTimer < timerDuration;
		}
	}
}
