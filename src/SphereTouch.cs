/*
 * Turns and zooms the main camera inside a sphere from touch input, and switches it between a flat
 * top-down orthographic view and a perspective view. Every frame, Update applies the stored yaw
 * speed as inertia and turns one-finger drags into yaw and pitch. It reads two-finger pinches
 * against mState to do one of three things: ask ProjectionCtrl for a projection change, zoom the
 * orthographic size, or narrow the field of view. Releasing a touch starts DOTween tweens that
 * ease the inertia down and spring the pitch back. These tweens carry the camera's name as their
 * id, so the next touch can kill them all at once.
 */
using UnityEngine;
using DG.Tweening;

//球面视图：与NavSphereTouch相同，但没有导航窗口
public class SphereTouch : MonoBehaviour {

    /// <summary>
    /// Pinches are ignored while its _changing is true, and ChangeProjection is set to true to
    /// request each switch.
    /// </summary>
    ProjectionCtrl pCtrl;
    Vector2 deltaPos;
    Vector2 lastPos;
    /// <summary>
    /// Base orthographic size, overwritten by OnEnable. Zooming out is capped at twice this value,
    /// and a release tweens back to it.
    /// </summary>
    float orthoSize = 4.0f;
    float moveSpeed = 5.0f;   // 水平相加速度
    /// <summary>
    /// Applied at the top of every Update, so the camera keeps turning after the finger lifts until
    /// a new touch sets this to zero.
    /// </summary>
    float rSpeed = 0;   // 水平角速度
    /// <summary>
    /// Pitch driven by the spring-back tween, which writes it back to the camera in its OnUpdate.
    /// </summary>
    float eulerX;
    float fov = 90.0f;    // 视野变化范围[sphereFov~90]
    float degree;

    /// <summary>
    /// Finger positions taken when a second touch begins. The pinch offset is measured against
    /// them, so it is the total spread since the pinch began, not a per-frame change.
    /// </summary>
    Vector2 oldPos0;
    Vector2 oldPos1;
    Vector2 newPos0;
    Vector2 newPos1;

    Transform mCamera;
    /// <summary>
    /// Dead zone in pixels: while the finger distance stays within 5 of its starting value, the
    /// pinch does nothing.
    /// </summary>
    float mOffset = 5.0f;
    float mState = 0;//0：正交投影；0.5：投影变换中；1：透视投影；2：透视投影已缩放；-1：正交投影缩放中

    /// <summary>
    /// Speed that a fast swipe's inertia is eased to after release. Slower turns keep their own
    /// speed.
    /// </summary>
    float rMaxSpeed = 1.0f;

    void Start()
    {
        mCamera = Camera.main.transform;
        eulerX = mCamera.eulerAngles.x;
        pCtrl = GetComponent<ProjectionCtrl>();
        OnEnable();
    }

    // Manager calls this again on every resize.
    public void OnEnable()
    {
        // 横屏orthographicSize=2.5,竖屏=2.5/aspect
        if (Screen.width < Screen.height)
        {
            // Example: an aspect of 0.5625 gives a size of about 4.44. orthoSize records it as the
            // base for zoom limits.
            Camera.main.orthographicSize = orthoSize = 2.5f/Camera.main.aspect;
        }
        else
        {
            Camera.main.orthographicSize = orthoSize = 2.5f;
        }
    }

    void OnDisable()
    {
        // Stops the inertia, so re-enabling does not resume an old spin.
        rSpeed = 0;
    }

    void Update()
    {
        // 惯性：松手后按最后的速度继续转动
        mCamera.Rotate(Vector3.down * rSpeed, Space.World);

        // 滑动滚动
        if (Input.touchCount == 1)
        {
            if (Input.GetTouch(0).phase == TouchPhase.Began)
            {
                lastPos = Input.GetTouch(0).position;
                rSpeed = 0;
                // Kills any running spring-back and deceleration tweens, which all share the
                // camera's name as their id, so the finger takes over.
                DOTween.Kill(mCamera.name);
            }
            else if (Input.GetTouch(0).phase == TouchPhase.Moved)
            {
                deltaPos = Input.GetTouch(0).position - lastPos;
                lastPos = Input.GetTouch(0).position;
                // 平面视图中，屏幕下半部分反向转动
                if (mState <= 0 && Camera.main.ScreenToViewportPoint(Input.GetTouch(0).position).y < 0.5)
                {
                    // Example: a 60-pixel move in a 1/60 s frame gives 1/60 × 60 × 5 = 5 degrees
                    // per frame. The sign flips only in the flat view (mState 0 or -1) and only on
                    // the lower half of the screen.
                    rSpeed = -Time.deltaTime * deltaPos.x * moveSpeed;
                }
                else
                {
                    rSpeed = Time.deltaTime * deltaPos.x * moveSpeed;
                }
                // Yaw turns about the world axis so the horizon stays level. The pitch below turns
                // about the camera's own right axis.
                mCamera.Rotate(Vector3.down * rSpeed, Space.World);
                mCamera.Rotate(Vector3.right * Time.deltaTime * deltaPos.y * moveSpeed);
                // 俯角保持在0~90之间
                degree = Vector3.Angle(mCamera.up, Vector3.up);
                // An up vector more than 90 degrees from world up means the pitch went past
                // straight down, so the pitch is set to 90.
                if (degree > 90)
                {
                    mCamera.eulerAngles = new Vector3(90, mCamera.eulerAngles.y, mCamera.eulerAngles.z);
                }
                degree = Vector3.Angle(mCamera.forward, Vector3.down);
                // A forward vector more than 90 degrees from straight down means the camera looks
                // above the horizon, so the pitch is set to 0.
                if (degree > 90)
                {
                    mCamera.eulerAngles = new Vector3(0, mCamera.eulerAngles.y, mCamera.eulerAngles.z);
                }
            }
            else if (Input.GetTouch(0).phase == TouchPhase.Ended)
            {
                // SpringBack returns null when the pitch needs no bounce, hence the conditional
                // call.
                SpringBack()?.SetId(mCamera.name);
                // 快速滑动在1秒内减速到rMaxSpeed
                if (rSpeed > rMaxSpeed)
                {
                    // Example: a release at 5 degrees per frame eases rSpeed to 1 over one second,
                    // and it stays at 1 until the next touch.
                    DOTween.To(() => rSpeed, x => rSpeed = x, rMaxSpeed, 1).SetId(mCamera.name);
                }
                else if (rSpeed < -rMaxSpeed)
                {
                    DOTween.To(() => rSpeed, x => rSpeed = x, -rMaxSpeed, 1).SetId(mCamera.name);
                }
            }
        }
        // 双指缩放：改视图夹角FOV
        else if (Input.touchCount > 1)
        {
            if (Input.GetTouch(0).phase == TouchPhase.Began || Input.GetTouch(1).phase == TouchPhase.Began)
            {
                oldPos0 = Input.GetTouch(0).position;
                oldPos1 = Input.GetTouch(1).position;
            }
            // No pinch is read while ProjectionCtrl reports a switch in progress.
            if ((Input.GetTouch(0).phase == TouchPhase.Moved || Input.GetTouch(1).phase == TouchPhase.Moved) && !pCtrl._changing)
            {
                newPos0 = Input.GetTouch(0).position;
                newPos1 = Input.GetTouch(1).position;
                // Positive when the fingers have spread since the pinch began, negative when they
                // have closed.
                float offset = (newPos0 - newPos1).magnitude - (oldPos0 - oldPos1).magnitude;
                if (offset > mOffset)
                {
                    if (mState == 0)
                    {
                        //正交投影向透视投影转变
                        mState = 0.5f;
                        pCtrl.ChangeProjection = true;
                        // The camera tilts to 45 degrees over one second, and only the OnComplete
                        // moves the state on to 1. Pinches during the tilt find state 0.5, which
                        // no branch handles, so they do nothing.
                        mCamera.DORotate(new Vector3(45, mCamera.eulerAngles.y, mCamera.eulerAngles.z), 1f, RotateMode.Fast).OnComplete(() =>
                        {
                            mState = 1;//透视投影
                        });
                    }
                    else if (mState >= 1)
                    {
                        //放大视图，fov不小于sphereFov
                        mState = 2;
                        // Because offset is the total spread, the zoom speeds up as the fingers
                        // move apart. Example: a 200-pixel spread at 1/60 s per frame takes about
                        // 3.33 degrees off each frame.
                        fov -= Time.deltaTime * offset;
                        // Manager.sphereFov is the lower bound. State 2 marks the view as zoomed,
                        // so the next pinch-in widens fov instead of switching back to
                        // orthographic.
                        if (fov < Manager.sphereFov)
                        {
                            fov = Manager.sphereFov;
                        }
                        Camera.main.fieldOfView = fov;
                    }
                }
                else if (offset < -mOffset)
                {
                    if (mState <= 0)
                    {
                        //正交投影下缩放：不大于2倍orthoSize
                        DOTween.Kill("Ortho");
                        // The Kill above stops a running shrink-back tween so that it does not
                        // fight the new zoom.
                        mState = -1;
                        // offset is negative here, so the size grows until it reaches twice
                        // orthoSize.
                        Camera.main.orthographicSize -= Time.deltaTime * offset;
                        if (Camera.main.orthographicSize > orthoSize * 2)
                        {
                            Camera.main.orthographicSize = orthoSize * 2;
                        }
                    }
                    else if (mState == 1)
                    {
                        //透视投影向正交投影转变
                        mState = 0.5f;
                        pCtrl.ChangeProjection = true;
                        // Tilts back to straight down, and only then does the state return to 0.
                        mCamera.DORotate(new Vector3(90, mCamera.eulerAngles.y, mCamera.eulerAngles.z), 1f, RotateMode.Fast).OnComplete(() =>
                        {
                            mState = 0;//正交投影
                        });
                    }
                    else if (mState == 2)
                    {
                        //缩小视图，fov不大于90
                        fov -= Time.deltaTime * offset;
                        if (fov > 90)
                        {
                            fov = 90;
                        }
                        Camera.main.fieldOfView = fov;
                    }
                }
            }
            if (Input.GetTouch(0).phase == TouchPhase.Ended || Input.GetTouch(1).phase == TouchPhase.Ended)
            {
                SpringBack()?.SetId(mCamera.name);
                // The clamp sets fov to exactly 90, which is what lets this equality return the
                // view to state 1. The next pinch-in then switches to orthographic.
                if (fov == 90 && mState == 2)
                {
                    mState = 1;//透视投影
                }
                // The shrink-back takes (size − orthoSize) / orthoSize seconds. Example: from the
                // cap of 5 back to 2.5 takes one second. Its "Ortho" id lets the next pinch-out
                // kill it.
                if (mState < 0)
                {
                    // 松手后缩回orthoSize
                    Camera.main.DOOrthoSize(orthoSize, (Camera.main.orthographicSize - orthoSize) / orthoSize).OnComplete(() =>
                    {
                        mState = 0;//正交投影
                    }).SetId("Ortho");
                }
                // A new pinch measures from the positions taken on the next Began.
                oldPos0 = Vector2.zero;
                oldPos1 = Vector2.zero;
                // The drag resumes from the finger still down, so the next one-finger Moved has no
                // jump from a stale position.
                lastPos = Input.GetTouch(Input.GetTouch(0).phase == TouchPhase.Ended ? 1 : 0).position;
            }
        }
    }

    // 俯角小于fov/2（视图上沿高于地平线）时，在sphereBounce内回弹到fov/2
    Tweener SpringBack()
    {
        // 0 degrees means looking straight down, and 90 means level with the horizon.
        degree = Vector3.Angle(mCamera.forward, Vector3.down);
        // A pitch that is already at least fov/2 needs no bounce.
        if (degree <= 90 - fov / 2)
        {
            return null;
        }
        eulerX = mCamera.eulerAngles.x;
        // The duration scales with the distance. Example: with fov 90 and a level camera, (90 −
        // 45) / (90 − 45) gives the full Manager.sphereBounce. OnUpdate writes only x, so any yaw
        // the inertia adds in the meantime is kept.
        return DOTween.To(() => eulerX, x => eulerX = x, (fov / 2f), (degree - fov / 2f) / (90 - fov / 2f) * Manager.sphereBounce).OnUpdate(() =>
        {
            mCamera.eulerAngles = new Vector3(eulerX, mCamera.eulerAngles.y, mCamera.eulerAngles.z);
        });
    }
}
