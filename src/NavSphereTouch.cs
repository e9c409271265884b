/*
 * Drives a panorama camera from touch input and keeps a small overhead navigation view in step
 * with it. Each frame Update applies the stored yaw spin, then handles a one-finger drag (yaw and
 * pitch) or a two-finger pinch. While mState is above 0 it also rebuilds a mask mesh from raycast
 * hits along the main view's frustum outline, and it lets a touch in the navigation view aim the
 * camera. Pinching moves mState between an orthographic zoom, a one-second tilt transition and a
 * perspective fov zoom. Each transition flags ProjectionCtrl and slides navCamera between
 * navCamShow and navCamHide. Camera tweens share the id mCamera.name, so a new touch can cancel
 * them together.
 */
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;

//球面导航，保持全景图成球形（左右移动：垂直方向以外的话，就是圆柱形）
public class NavSphereTouch : MonoBehaviour {

    /// <summary>
    /// If left empty in the inspector, Start falls back to the Camera on this GameObject.
    /// GetCorners and the window-size maths read this camera, while the zoom code writes to
    /// Camera.main.
    /// </summary>
    public Camera mainCamera;// 视图相机

    public MeshFilter maskMF;   // 遮罩面
    public Camera navCamera;    // 导航相机

    /// <summary>
    /// Found on the same GameObject in Start. Its _changing flag blocks all pinch handling, and
    /// ChangeProjection is set true whenever a pinch starts a 0.5 transition.
    /// </summary>
    ProjectionCtrl pCtrl; 
    Vector2 deltaPos;
    Vector2 lastPos;
    /// <summary>
    /// Baseline orthographic size set in OnEnable. Pinching out in states 0 or -1 grows
    /// Camera.main.orthographicSize to at most twice this, and releasing tweens it back.
    /// </summary>
    float orthoSize = 4.0f;
    float moveSpeed = 5.0f;   // 水平相加速度
    /// <summary>
    /// Degrees of yaw about world down applied at the start of every MainCameraTouch, so any value
    /// left after a drag keeps the view spinning.
    /// </summary>
    float rSpeed = 0;   // 水平角速度
    float eulerX;
    float fov = 90.0f;    // 视野变化范围[sphereFov~90]
    float degree;

    /// <summary>
    /// Finger positions captured when either finger begins. They are not refreshed while moving, so
    /// each frame's spread difference is measured from the start of the pinch.
    /// </summary>
    Vector2 oldPos0;
    Vector2 oldPos1;
    Vector2 newPos0;
    Vector2 newPos1;

    Transform mCamera;
    float navWindowSize = 1.0f/3;
    Rect navCamShow;
    Rect navCamHide;
    /// <summary>
    /// Dead zone in screen pixels: a spread change within ±5 of the starting spread does nothing.
    /// </summary>
    float mOffset = 5.0f;
    float mState = 0;//0：正交投影，隐藏导航；0.5：投影变换中；1：透视投影，显示导航；2：透视投影已缩放；-1：正交投影缩放中

    //导航球体
    Vector3[] navVertices;
    int[] navTriangles;

    int segment = 20;

    float rMaxSpeed = 1.0f;

    /// <summary>
    /// OnEnable is called again here because Unity runs OnEnable before Start, when mainCamera and
    /// mCamera may still be unset; this second call applies the orthographic size and window rect
    /// once the camera exists.
    /// </summary>
    void Start()
    {
        if (mainCamera == null)
        {
            mainCamera = this.GetComponent<Camera>();
        }
        mCamera = mainCamera.transform;
        eulerX = mCamera.eulerAngles.x;
        OnEnable();

        navVertices = new Vector3[segment * 4];
        navTriangles = new int[segment * 4 * 3];

        pCtrl = GetComponent<ProjectionCtrl>();
    }

    /// <summary>
    /// SetNavWindowSize first sets navCamera.rect to navCamShow; in states 0 or below the rect is
    /// then overwritten with navCamHide, so this order keeps the navigation view hidden while
    /// orthographic. The size is 2.5 in landscape and 2.5/aspect in portrait, e.g. aspect 0.5 gives
    /// 5.
    /// </summary>
    public void OnEnable()
    {
        if (mainCamera == null)
            return;
        SetNavWindowSize(-1);
        // 横屏orthographicSize=2.5,竖屏=2.5/aspect
        if (Screen.width < Screen.height)
        {
            Camera.main.orthographicSize = orthoSize = 2.5f/Camera.main.aspect;
        }
        else
        {
            Camera.main.orthographicSize = orthoSize = 2.5f;
        }

        if(mState <= 0)
        {
            // A viewport starting at x = 1, y = -1 has no part inside the 0..1 screen range; the
            // pinch-back tween slides navCamera to this rect.
            navCamHide = new Rect(1, -1, 1, 1);
            navCamera.rect = navCamHide;
        }
    }

    void OnDisable()
    {
        rSpeed = 0;
    }

    /// <summary>
    /// Mask rebuild and navigation aiming run in every state above 0, including the 0.5 transition,
    /// before the drag and pinch logic.
    /// </summary>
    void Update()
    {
        if (mState > 0)
        {
            NavMaskMesh();
            NavCameraTouch();
        }
        MainCameraTouch();
    }

    /// <summary>
    /// Touch 0 becomes a ray from navCamera wherever it is on screen. The camera re-aims only when
    /// the ray origin lies inside the ±orthographicSize square on x and z and a collider is hit
    /// within 10 units. The whole rotation is replaced, and MainCameraTouch still processes the
    /// same touch afterwards.
    /// </summary>
    void NavCameraTouch()
    {
        // 快速滑动：转动相机视角：
        if (Input.touchCount > 0)
        {
            Ray ray = navCamera.ScreenPointToRay(Input.GetTouch(0).position);
            if (ray.origin.x > -navCamera.orthographicSize)
            {
                if (ray.origin.x < navCamera.orthographicSize)
                {
                    if (ray.origin.z > -navCamera.orthographicSize)
                    {
                        if (ray.origin.z < navCamera.orthographicSize)
                        {
                            RaycastHit hit;
                            if (Physics.Raycast(ray, out hit, 10))
                            {
                                Quaternion q = Quaternion.LookRotation(hit.point - mCamera.position);
                                mCamera.rotation = q;
                            }
                        }
                    }
                }
            }
        }
    }

    void MainCameraTouch()
    {
        // Yaw is applied before any touch handling, so a tween easing rSpeed keeps turning the
        // view after the finger lifts.
        mCamera.Rotate(Vector3.down * rSpeed, Space.World);

        // 滑动滚动
        if (Input.touchCount == 1)
        {
            if (Input.GetTouch(0).phase == TouchPhase.Began)
            {
                lastPos = Input.GetTouch(0).position;
                rSpeed = 0;
                // Cancels every tween tagged with the camera name (the pitch bounce and the rSpeed
                // cap), so the finger takes over immediately.
                DOTween.Kill(mCamera.name);
            }
            else if (Input.GetTouch(0).phase == TouchPhase.Moved)
            {
                deltaPos = Input.GetTouch(0).position - lastPos;
                lastPos = Input.GetTouch(0).position;
                if (mState <= 0)
                {
                    // In states 0 or below, a drag in the lower half of the viewport turns the
                    // opposite way. For example, dx 20 px, dt 0.016 s and moveSpeed 5 give rSpeed
                    // of -1.6 or +1.6 degrees.
                    if (Camera.main.ScreenToViewportPoint(Input.GetTouch(0).position).y < 0.5)
                    {
                        rSpeed = -Time.deltaTime * deltaPos.x * moveSpeed;
                    }
                    else
                    {
                        rSpeed = Time.deltaTime * deltaPos.x * moveSpeed;
                    }
                }
                else
                {
                    rSpeed = Time.deltaTime * deltaPos.x * moveSpeed;
                }
                mCamera.Rotate(Vector3.down * rSpeed, Space.World);
                // Pitch turns about the camera's own right axis, so dragging up raises
                // eulerAngles.x and tilts the view down.
                mCamera.Rotate(Vector3.right * Time.deltaTime * deltaPos.y * moveSpeed);
                degree = Vector3.Angle(mCamera.up, Vector3.up);
                // An up vector more than 90 degrees from world up means pitch passed straight
                // down, so it is pinned at 90. The next check pins it at 0 once forward rises
                // above the horizon, keeping pitch within 0..90.
                if(degree > 90)
                {
                    mCamera.eulerAngles = new Vector3(90, mCamera.eulerAngles.y, mCamera.eulerAngles.z);
                }
                degree = Vector3.Angle(mCamera.forward, Vector3.down);
                if(degree > 90)
                {
                    mCamera.eulerAngles = new Vector3(0, mCamera.eulerAngles.y, mCamera.eulerAngles.z);
                }
            }
            else if (Input.GetTouch(0).phase == TouchPhase.Ended)
            {
                degree = Vector3.Angle(mCamera.forward, Vector3.down);
                // The angle between forward and straight down is 90 minus the pitch, so this fires
                // when pitch is below fov/2. eulerX is then tweened to fov/2: with fov 90 and
                // degree 60, the duration is (60-45)/45, one third of Manager.sphereBounce.
                if (degree > 90 - fov / 2)
                {
                    eulerX = mCamera.eulerAngles.x;
                    DOTween.To(() => eulerX, x => eulerX = x, (fov / 2f), (degree - fov / 2f) / (90 - fov / 2f) * Manager.sphereBounce).OnUpdate(() =>
                    {
                        mCamera.eulerAngles = new Vector3(eulerX, mCamera.eulerAngles.y, mCamera.eulerAngles.z);
                    }).SetId(mCamera.name);
                }
                // A release faster than rMaxSpeed is eased to plus or minus rMaxSpeed over one
                // second. That value then persists, so the view keeps spinning at up to 1 degree
                // per frame until the next touch begins.
                if(rSpeed > rMaxSpeed)
                {
                    DOTween.To(() => rSpeed, x => rSpeed = x, rMaxSpeed, 1).SetId(mCamera.name);
                }
                else if(rSpeed < -rMaxSpeed)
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
            if (Input.GetTouch(0).phase == TouchPhase.Moved || Input.GetTouch(1).phase == TouchPhase.Moved)
            {
                //指头的现在和之前的位置 
                newPos0 = Input.GetTouch(0).position;
                newPos1 = Input.GetTouch(1).position;

                // While ProjectionCtrl reports a change in progress, every pinch frame is ignored.
                if (!pCtrl._changing)
                {

                    //求出间距增量
                    float offset = (newPos0 - newPos1).magnitude - (oldPos0 - oldPos1).magnitude;
                    //改变构图大小
                    if (offset > mOffset)
                    {
                        //放大

                        //0->0.5->1
                        if (mState == 0)
                        {
                            // Only state 0 starts this switch, and state -1 ignores spreading.
                            // State 1 is set only when the one-second tilt completes, so during
                            // 0.5 neither pinch direction matches any branch.
                            mState = 0.5f;
                            //标记投影已改变
                            pCtrl.ChangeProjection = true;
                            mCamera.DORotate(new Vector3(45, mCamera.eulerAngles.y, mCamera.eulerAngles.z), 1f, RotateMode.Fast).OnComplete(() =>
                            {
                                mState = 1;//透视投影
                            });
                            navCamera.DORect(navCamShow, 1f);
                        }
                        else if (mState >= 1)
                        {
                            mState = 2;//透视投影已缩放
                                       //放大视图
                            fov -= Time.deltaTime * offset;
                            if (fov < Manager.sphereFov)
                            {
                                fov = Manager.sphereFov;
                            }
                            Camera.main.fieldOfView = fov;
                        }
                    }
                    else if (offset < -mOffset)
                    {
                        //缩小
                        if (mState <= 0)
                        {
                            //正交投影下缩放
                            DOTween.Kill("Ortho");
                            // Killing the "Ortho" tween stops a pending return to orthoSize, so
                            // the new pinch continues from the current size. Since offset is
                            // negative below, subtracting it enlarges the size.
                            mState = -1;
                            //缩放：不大于2倍orthographicSize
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
                            //标记投影已改变
                            pCtrl.ChangeProjection = true;
                            // Tilts to look straight down while hiding the navigation view, and
                            // state 0 is set only on completion. State 2 never takes this branch;
                            // it must first pinch fov back to 90 and release.
                            mCamera.DORotate(new Vector3(90, mCamera.eulerAngles.y, mCamera.eulerAngles.z), 1f, RotateMode.Fast).OnComplete(() =>
                            {
                                mState = 0;//正交投影
                            });
                            navCamera.DORect(navCamHide, 1f);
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
            }
            if (Input.GetTouch(0).phase == TouchPhase.Ended || Input.GetTouch(1).phase == TouchPhase.Ended)
            {
                degree = Vector3.Angle(mCamera.forward, Vector3.down);
                if (degree > 90 - fov / 2)
                {
                    eulerX = mCamera.eulerAngles.x;
                    DOTween.To(() => eulerX, x => eulerX = x, (fov / 2f), (degree - fov / 2f) / (90 - fov / 2f) * Manager.sphereBounce).OnUpdate(() =>
                    {
                        mCamera.eulerAngles = new Vector3(eulerX, mCamera.eulerAngles.y, mCamera.eulerAngles.z);
                    }).SetId(mCamera.name);
                }

                // fov reaches exactly 90 through the clamp, so fully pinching out and lifting
                // returns to state 1, from which the next pinch in goes orthographic.
                if (fov == 90 && mState == 2)
                {
                    mState = 1;//透视投影
                }

                if (mState < 0)
                {
                    // Duration is the excess size relative to the baseline; e.g. orthoSize 2.5 and
                    // a current size of 5 take one second.
                    Camera.main.DOOrthoSize(orthoSize, (Camera.main.orthographicSize - orthoSize) / orthoSize).OnComplete(() =>
                    {
                        mState = 0;//正交投影
                    }).SetId("Ortho");
                }

                oldPos0 = Vector2.zero;
                oldPos1 = Vector2.zero;
                // The finger still down becomes the drag origin, so a following one-finger Moved
                // does not jump by the distance between the fingers.
                lastPos = Input.GetTouch(Input.GetTouch(0).phase == TouchPhase.Ended ? 1 : 0).position;
            }
        }

    }

    // 计算视锥在distance处的四个角点
    Vector3[] GetCorners(float distance)
    {
        // Corners are ordered top-left, top-right, bottom-right, bottom-left, so going from index
        // i to (i+1)%4 walks the frame edge. With fov 90 and distance 2, tan 45° is 1, giving a
        // half-height of 2 and a half-width of 2·aspect.
        Vector3[] corners = new Vector3[4];

        float halfFOV = (mainCamera.fieldOfView * 0.5f) * Mathf.Deg2Rad;
        float aspect = mainCamera.aspect;

        float height = distance * Mathf.Tan(halfFOV);
        float width = height * aspect;

        //四个角点坐标
        //左上角
        corners[0] = mCamera.position - mCamera.right * width;
        corners[0] += mCamera.up * height;
        corners[0] += mCamera.forward * distance;
        //右上角
        corners[1] = mCamera.position + mCamera.right * width;
        corners[1] += mCamera.up * height;
        corners[1] += mCamera.forward * distance;
        //左下角
        corners[3] = mCamera.position - mCamera.right * width;
        corners[3] -= mCamera.up * height;
        corners[3] += mCamera.forward * distance;
        //右下角
        corners[2] = mCamera.position + mCamera.right * width;
        corners[2] -= mCamera.up * height;
        corners[2] += mCamera.forward * distance;

        return corners;
    }

    // 遮罩：导航渲染在上面，视图点击窗口内漏出
    void NavMaskMesh()
    {
        // Casts rays from the camera through points along the frustum outline at distance 2 and
        // stores the hits as a ring, which becomes the mask mesh rebuilt every frame.
        float fov2 = mainCamera.fieldOfView / 2;
        Vector3[] corners;
        // 俯角小于半个FOV时，上边两角按俯角为半个FOV计算，保证射线能打到球面
        if (mCamera.eulerAngles.x < fov2)
        {
            // The top corners come from a frustum temporarily pitched to fov/2. The real rotation
            // is restored before the remaining corners are computed.
            Vector3 e = mCamera.eulerAngles;
            mCamera.eulerAngles = new Vector3(fov2, e.y, e.z);
            var c = GetCorners(2);
            mCamera.eulerAngles = e;

            corners = GetCorners(2);
            corners[0] = c[0];
            corners[1] = c[1];
        }
        // 正常求四角：
        else
        {
            corners = GetCorners(2);
        }
        // 四角4计算segment个点：
        for (int i = 0; i < 4; i++)
        {
            Vector3 ds = (corners[(i + 1) % 4] - corners[i]) / segment;
            // 角点：
            RaycastHit hit;
            // Rays reach at most 10 units; on a miss, that vertex keeps its value from the
            // previous frame, or zero on the first frame.
            if (Physics.Raycast(mCamera.position, corners[i] - mCamera.position, out hit, 10))
            {
                navVertices[i * segment] = hit.point;
            }
            for (int n = 1; n < segment; n++)
            {
                if (Physics.Raycast(mCamera.position, corners[i] + ds * n - mCamera.position, out hit, 10))
                {
                    navVertices[i * segment + n] = hit.point;
                }
            }
        }
        // 三角面：路径渲染并着色
        for (int t = 0; t < segment * 4 - 1; t++)
        {
            // With segment 20, each triangle joins ring vertices t and t+1 with 79 - t; e.g. t = 0
            // gives (0, 1, 79) and t = 10 gives (10, 11, 69). The last three entries are never
            // written and stay 0.
            navTriangles[t * 3] = t;
            navTriangles[t * 3 + 1] = t + 1;
            navTriangles[t * 3 + 2] = segment * 4 - (t + 1);
        }

        if (maskMF.mesh == null)
        {
            maskMF.mesh = new Mesh();
        }
        // Vertices are assigned before triangles because assigning triangles checks their indices
        // against the current vertex count.
        maskMF.mesh.vertices = navVertices;
        maskMF.mesh.triangles = navTriangles;
    }

    // 提供接口，调整导航窗口大小：f小于0时保持原大小
    public void SetNavWindowSize(float f)
    {
        if(f >= 0)
            navWindowSize = f;
        // Portrait: x = 1 - size and y = aspect·size - 1, so the part inside 0..1 sits at the
        // lower right and spans size·width pixels on both sides. Landscape mirrors this with x = 1
        // - size/aspect. Portrait example: aspect 0.5 and size 1/3 give x ≈ 0.667, y ≈ -0.833.
        if (Screen.width < Screen.height)
        {
            //限定右上角显示：f越小，越靠近右侧边界
            float distY = mainCamera.aspect * navWindowSize - 1;
            // Stored so that the pinch transition can tween navCamera back to this rect.
            navCamShow = new Rect(1 - navWindowSize, distY, 1, 1);
            navCamera.rect = navCamShow;
        }
        else
        {
            float distX = 1 - navWindowSize / mainCamera.aspect;
            navCamShow = new Rect(distX, navWindowSize - 1, 1, 1);
            navCamera.rect = navCamShow;
        }
        navCamera.orthographicSize = 2.6f / navCamera.aspect;
    }

}
