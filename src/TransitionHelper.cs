/*
 * Keeps a single TransitionHelper that persists across scene loads and loads scenes by name. When
 * shouldAnimate is set, it first fires the "Start" trigger on the ScreenLoader animator and waits
 * TRANSITION_TIME seconds.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class TransitionHelper : MonoBehaviour
{
	public static float TRANSITION_TIME = 1f;
	public bool shouldAnimate = true;

	public static TransitionHelper instance;

	private void Awake()
	{
		// The first instance is kept and persisted, and any later copy destroys itself, so only
		// one instance ever exists.
		if (instance == null)
		{
			instance = this;
			DontDestroyOnLoad(gameObject);
		}
		else
		{
			Destroy(gameObject);
		}
	}

	public static void LoadScene(String sceneName)
	{
		// An instance must already exist when this is called.
		if (instance.shouldAnimate)
		{
			instance.InitiateLoadScene(sceneName);
		}
		else
		{
			SceneManager.LoadScene(sceneName);
		}
	}

	public void InitiateLoadScene(string sceneName)
	{
		StartCoroutine(CallLoadScene(sceneName));
	}

	public IEnumerator CallLoadScene(string sceneName)
	{
		AnimateStart();

		// The wait lets the animation play before the scene is replaced.
		yield return new WaitForSeconds(TRANSITION_TIME);

		SceneManager.LoadScene(sceneName);
	}

	public void AnimateStart()
	{
		Animator animator = GameObject.Find("ScreenLoader").GetComponentInChildren<Animator>();
		animator.enabled = true;
		animator.SetTrigger("Start");
	}
}
