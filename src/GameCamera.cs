/*
 * Keeps the camera at a view offset from a followed target, with optional shake. Awake first
 * copies the close-up dummy camera's pose and field of view, and Initialize must then run before
 * following starts. Initialize measures both dummy cameras' offsets from the target and picks the
 * starting view. Each Update passes the target's position to SetCamProperties, the one method that
 * writes the transform. The view tweens and the smooth target change work by rewriting the shared
 * offset, rotation and target fields that SetCamProperties reads.
 */
using UnityEngine;
using System.Collections;
using BelmeZa;

public class GameCamera : MonoBehaviour
{
	/// <summary>
	/// Its pose relative to the target at Initialize becomes the close-up offset and rotation, and
	/// Awake also copies its pose and field of view.
	/// </summary>
	public Camera 	m_CloseUpDummy;
	/// <summary>
	/// Its pose relative to the target at Initialize becomes the gameplay offset and rotation.
	/// </summary>
	public Camera 	m_GameplayDummy;
	[HideInInspector]
	public Camera 	mHudCamera;

	private Transform 	mTarget;
	private Vector3 	mCloseUpOffset;
	private Quaternion 	mCloseUpRotation;

	private Vector3 	mGameplayOffset;
	private Quaternion 	mGameplayRotation;

	/// <summary>
	/// The offset applied every frame; the view tweens overwrite it on each step between the
	/// close-up and gameplay offsets.
	/// </summary>
	private Vector3 	mTargetOffset;
	/// <summary>
	/// Added after the view offset; it stays zero from Awake until SetResultScreenOffset replaces
	/// it.
	/// </summary>
	private Vector3 	mResultScreenOffset;
	private Quaternion 	mTargetRotation;

	/// <summary>
	/// Shake time left, counted down in unscaled seconds, so shaking continues even at time scale
	/// zero.
	/// </summary>
	private float 	mShakeDuration; 	
	/// <summary>
	/// Multiplied by the damping once per shaken frame, e.g. intensity 1 with damping 0.9 gives 0.9
	/// after one frame and 0.81 after two.
	/// </summary>
	private float 	mShakeIntensity; 	
	private float 	mShakeDamping; 		

	/// <summary>
	/// True in the gameplay view, where the target's height is dropped so vertical movement does
	/// not move the camera.
	/// </summary>
	private bool 	mIgnoreY;
	/// <summary>
	/// A SmoothChangeTarget coroutine stops as soon as this differs from the value it captured at
	/// start.
	/// </summary>
	private int 	mTargetChangeCount;

	// Update is called once per frame
	void Update () 
	{
		FollowTarget();
	}

	void Awake()
	{
		mResultScreenOffset = new Vector3(0, 0, 0);
		transform.position 		= m_CloseUpDummy.transform.position;
		transform.rotation		= m_CloseUpDummy.transform.rotation;
		camera.fieldOfView 		= m_CloseUpDummy.fieldOfView;

	}

	public void SetResultScreenOffset(Vector3 aOffset)
	{
		mResultScreenOffset = aOffset;
	}

	public void SetTarget(GameObject aTarget, bool aSmooth = false)
	{
		// Each call ends any smooth change still running, so only the last target is kept.
		mTargetChangeCount++;
		if(aTarget != null)
		{
			// Easing needs a current target to start from; with no target, or without aSmooth, the
			// camera jumps to the new target at once.
			if(aSmooth && mTarget)
			{
				StartCoroutine(SmoothChangeTarget(aTarget.transform, mTarget.position));
				mTarget = null;	// Smooth change target will change target after it is done. Otherwise, the last target's position is still in effect, and will mess it up.
			}
			else
			{
				mTarget = aTarget.transform;
			}
		}
		else
		{
			mTarget = null;
		}
	}

	/// <summary>
	/// Lerps from the old target's frozen position toward the new target's live position, e.g.
	/// after 0.25 of 0.5 seconds it aims at the midpoint. It uses scaled time, so slowing time
	/// lengthens it.
	/// </summary>
	IEnumerator SmoothChangeTarget(Transform aTarget, Vector3 aOldTargetPos)
	{
		int change = mTargetChangeCount;
		float totalTime = 0.5f;
		float timeDone = 0.0f;
		Vector3 startPos = aOldTargetPos;
		while(timeDone < totalTime && change == mTargetChangeCount)
		{
			Vector3 targetPos = Vector3.Lerp(startPos, aTarget.transform.position, timeDone / totalTime);
			SetCamProperties(targetPos);
			timeDone += Time.deltaTime;
			yield return null;
		}
		// Exits once elapsed time reaches 0.5 seconds, or once a later SetTarget takes over; the last
		// eased frame may stop just short of the new target, and the next Update snaps onto it.
		if(change == mTargetChangeCount)
			mTarget = aTarget;
	}

	public GameObject GetTarget()
	{
		return mTarget.gameObject;
	}

	/// <summary>
	/// Offsets are measured against aTarget's current position, so the dummy cameras must already
	/// be placed around it; the dummies are then deactivated.
	/// </summary>
	public void Initialize(Transform aTarget, bool aStartInCloseUp)
	{
		mTarget = aTarget;
		//gameplay stuff
		mGameplayOffset = m_GameplayDummy.transform.position - 	mTarget.position;
		mGameplayRotation = m_GameplayDummy.transform.rotation;
		m_GameplayDummy.gameObject.SetActive(false);
		//close up stuff
		mCloseUpOffset 	= m_CloseUpDummy.transform.position -  mTarget.position;
		mCloseUpRotation = m_CloseUpDummy.transform.rotation;
		m_CloseUpDummy.gameObject.SetActive(false);

		if(aStartInCloseUp)
		{
			mTargetOffset 	= mCloseUpOffset;
			mTargetRotation = mCloseUpRotation;
		}
		else
		{
			mTargetOffset 	= mGameplayOffset;
			mTargetRotation = mGameplayRotation;
		}
	}

	private void FollowTarget()
	{
		if(mTarget != null)
		{
			SetCamProperties(mTarget.position);
		}
	}

	void SetCamProperties(Vector3 aNewPos)
	{
		if (mIgnoreY)
		{
			// Zeroing before the offset is added makes the camera height come from the offset
			// alone.
			aNewPos.y = 0;
		}

		aNewPos += mTargetOffset;
		aNewPos += mResultScreenOffset;
		Vector3 shakePos = Vector3.zero;

		if (mShakeDuration > 0)
		{
			mShakeDuration -= Time.unscaledDeltaTime;

			// A random point within a sphere of radius intensity, added to the final position only
			// and never stored, so each frame jitters independently.
			shakePos = Random.insideUnitSphere * mShakeIntensity;
			mShakeIntensity *= mShakeDamping;
		}

		transform.position = aNewPos + shakePos;
		transform.rotation = mTargetRotation;

	}

	public void GotoGameplayView(float aTweenTime)
	{
		mIgnoreY = true;

		// StopCoroutine with a name only stops coroutines started with that name, so both tweens
		// must keep being started by string.
		StopCoroutine("TweenToCloseUpView");
		StopCoroutine("TweenToGameplayView");
		StartCoroutine("TweenToGameplayView", aTweenTime);
	}

	private IEnumerator TweenToGameplayView(float aTweenTime)
	{
		// The offset always starts from the stored close-up offset, while the rotation starts from
		// the camera's current rotation.
		Vector3 startOffset = mCloseUpOffset;
		Quaternion startRotation = transform.rotation;

		float timeDone = 0.0f;
		// With a tween time of zero or less the loop is skipped and the view snaps to its end
		// values.
		while(timeDone < aTweenTime)
		{
			float ratio = timeDone / aTweenTime;
			// Slerp swings the offset along an arc, blending its direction and length, rather than
			// moving it in a straight line.
			mTargetOffset = Vector3.Slerp(startOffset, mGameplayOffset, ratio);
			mTargetRotation = Quaternion.Slerp(startRotation, mGameplayRotation, ratio);

			timeDone += Time.unscaledDeltaTime;
			yield return null;
		}

		mTargetOffset = mGameplayOffset;
		mTargetRotation = mGameplayRotation;
	}

	public void GotoCloseUpView(float aTweenTime)
	{
		mIgnoreY = false;

		StopCoroutine("TweenToCloseUpView");
		StopCoroutine("TweenToGameplayView");
		StartCoroutine("TweenToCloseUpView", aTweenTime);
	}

	private IEnumerator TweenToCloseUpView(float aTweenTime)
	{
		Vector3 startOffset = mGameplayOffset;
		Quaternion startRotation = transform.rotation;

		float timeDone = 0.0f;
		while(timeDone < aTweenTime)
		{
			float ratio = timeDone / aTweenTime;
			mTargetOffset = Vector3.Slerp(startOffset, mCloseUpOffset, ratio);
			mTargetRotation = Quaternion.Slerp(startRotation, mCloseUpRotation, ratio);

			timeDone += Time.unscaledDeltaTime;
			yield return null;
		}

		mTargetOffset = mCloseUpOffset;
		mTargetRotation = mCloseUpRotation;
	}

	public void AddCameraShake(float aDuration, float aIntensity, float aDamping)
	{
		// Replaces any running shake instead of adding to it.
		mShakeDuration = aDuration; 	
		mShakeIntensity = aIntensity; 	
		mShakeDamping = aDamping; 		

	}
}
