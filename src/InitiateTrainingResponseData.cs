/*
 * The reply to starting a training: the trained part's progress before and after, and the
 * training session with its exp rewards.
 */
using System;

[Serializable]
public class InitiateTrainingResponseData
{
	public AxiePartExtDataObj oldAxiePartExtData;
	public AxiePartExtDataObj newAxiePartExtData;
	public TrainingSessionObj trainingSession;
}
