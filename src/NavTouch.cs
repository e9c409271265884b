/*
 * Turns the main camera by touch and keeps an overhead navigation view and mask mesh in step with
 * it every frame. Update rebuilds the mask from raycast hits along the main view's frustum
 * outline, lets a touch in the navigation view aim the camera, then handles one-finger drag with
 * spin inertia or a two-finger pinch. The pinch only changes mainCamera's field of view between
 * Manager.sphereFov and 90. Camera tweens share the id mCamera.name, so a new touch can cancel
 * them.
 */
using UnityEngine;
using DG.Tweening;

//球面导航，保持全景图成球形（左右移动：垂直方向以外的话，就是圆柱形）
public class NavTouch : MonoBehaviour {

    /// <summary>
    /// If left empty in the inspector, Start falls back to the Camera on this GameObject.
    /// </summary>
    public Camera mainCamera;// 视图相机

    public MeshFilter maskMF;   // 遮罩面
    public Camera navCamera;    // 导航相机

    Vector2 deltaPos;
    Vector2 lastPos;
    float moveSpeed = 5.0f;   // 水平相加速度
    /// <summary>
    /// Degrees of yaw about world down applied at the start of every MainCameraTouch, so a value
    /// left after release keeps the view spinning.
    /// </summary>
    float rSpeed = 0;   // 水平角速度
    float eulerX;
    float fov = 90.0f;    // 视野变化范围[sphereFov~90]
    float degree;

    /// <summary>
    /// Pinch start positions; they stay fixed while moving, so each frame's spread change is
    /// measured from the start.
    /// </summary>
    Vector2 oldPos0;
    Vector2 oldPos1;
    Vector2 newPos0;
    Vector2 newPos1;
    /// <summary>
    /// Dead zone in pixels of spread change before a pinch alters fov.
    /// </summary>
    float ddOffset = 5.0f;

    Transform mCamera;
    float navWindowSize = 1.0f/3;

    //导航球体
    Vector3[] navVertices;
    int[] navTriangles;

    int segment = 20;

    float rMaxSpeed = 1.0f;

    /// <summary>
    /// OnEnable is called again because Unity runs it before Start, when mainCamera may still be
    /// unassigned.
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
    }

    public void OnEnable()
    {
        // Only recomputes the navigation window from the current navWindowSize; the navigation
        // view is never hidden here.
        if (mainCamera == null)
            return;
        SetNavWindowSize(-1);
    }

    void OnDisable()
    {
        rSpeed = 0;
    }

    void Update()
    {
        // Order matters: the navigation touch can re-aim the camera before the drag logic turns it
        // again in the same frame.
        NavMaskMesh();
        NavCameraTouch();
        MainCameraTouch();
    }

    void NavCameraTouch()
    {
        // 快速滑动：转动相机视角：
        if (Input.touchCount > 0)
        {
            // Touch 0's ray aims the camera only if its origin lies inside the ±orthographicSize
            // square on x and z and a collider is hit within 10 units.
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
        mCamera.Rotate(Vector3.down * rSpeed, Space.World);

        // 滑动滚动
        if (Input.touchCount == 1)
        {
            if (Input.GetTouch(0).phase == TouchPhase.Began)
            {
                lastPos = Input.GetTouch(0).position;
                rSpeed = 0;
                // Cancels the pitch bounce and speed cap so the finger controls the camera at
                // once.
                DOTween.Kill(mCamera.name);
            }
            else if (Input.GetTouch(0).phase == TouchPhase.Moved)
            {
                deltaPos = Input.GetTouch(0).position - lastPos;
                lastPos = Input.GetTouch(0).position;
                // Same sign everywhere on screen; e.g. dx 20 px, dt 0.016 s, moveSpeed 5 give 1.6
                // degrees.
                rSpeed = Time.deltaTime * deltaPos.x * moveSpeed;
                mCamera.Rotate(Vector3.down * rSpeed, Space.World);
                mCamera.Rotate(Vector3.right * Time.deltaTime * deltaPos.y * moveSpeed);
                degree = Vector3.Angle(mCamera.up, Vector3.up);
                // These checks pin pitch at 90 past straight down and at 0 above the horizon.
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
                // Fires when pitch is below fov/2. With fov 60 and degree 75, eulerX tweens to 30
                // over (75-30)/60, or 0.75 of Manager.sphereBounce.
                if (degree > 90 - fov / 2)
                {
                    eulerX = mCamera.eulerAngles.x;
                    DOTween.To(() => eulerX, x => eulerX = x, (fov / 2f), (degree - fov / 2f) / (90 - fov / 2f) * Manager.sphereBounce).OnUpdate(() =>
                    {
                        mCamera.eulerAngles = new Vector3(eulerX, mCamera.eulerAngles.y, mCamera.eulerAngles.z);
                    }).SetId(mCamera.name);
                }
                // Fast spins ease to plus or minus rMaxSpeed over one second and then continue at
                // that rate until a new touch begins.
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
                float offset = (newPos0 - newPos1).magnitude - (oldPos0 - oldPos1).magnitude;
                //改变构图大小
                if (offset > ddOffset)
                {
                    // offset is positive, so fov shrinks, floored at Manager.sphereFov.
                    fov -= Time.deltaTime * offset;
                    if (fov < Manager.sphereFov)
                    {
                        fov = Manager.sphereFov;
                    }
                    mainCamera.fieldOfView = fov;
                }
                else if (offset < -ddOffset)
                {
                    // offset is negative, so fov grows, capped at 90.
                    fov -= Time.deltaTime * offset;
                    if (fov > 90)
                    {
                        fov = 90;
                    }
                    mainCamera.fieldOfView = fov;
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

                oldPos0 = Vector2.zero;
                oldPos1 = Vector2.zero;
                // The remaining finger becomes the drag origin so a following single-finger move
                // starts without a jump.
                lastPos = Input.GetTouch(Input.GetTouch(0).phase == TouchPhase.Ended ? 1 : 0).position;
            }
        }

    }

    // 计算视锥在distance处的四个角点
    Vector3[] GetCorners(float distance)
    {
        // Corners run top-left, top-right, bottom-right, bottom-left for edge walking. At distance
        // 2 with fov 90, half-height is 2 and half-width is 2·aspect.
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
        float fov2 = mainCamera.fieldOfView / 2;
        Vector3[] corners;
        // 俯角小于半个FOV时，上边两角按俯角为半个FOV计算，保证射线能打到球面
        if (mCamera.eulerAngles.x < fov2)
        {
            // The top edge is taken from a frustum pitched to fov/2, and the true rotation is
            // restored before the other corners are computed.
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
            // A miss beyond 10 units leaves the vertex from the previous frame.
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
            // Triangle t uses t, t+1 and 79 - t for segment 20; the final three indices stay 0.
            navTriangles[t * 3] = t;
            navTriangles[t * 3 + 1] = t + 1;
            navTriangles[t * 3 + 2] = segment * 4 - (t + 1);
        }

        if (maskMF.mesh == null)
        {
            maskMF.mesh = new Mesh();
        }
        maskMF.mesh.vertices = navVertices;
        maskMF.mesh.triangles = navTriangles;
    }

    // 提供接口，调整导航窗口大小：f小于0时保持原大小
    public void SetNavWindowSize(float f)
    {
        if(f >= 0)
            navWindowSize = f;
        if (Screen.width < Screen.height)
        {
            //限定右上角显示：f越小，越靠近右侧边界
            float distY = mainCamera.aspect * navWindowSize - 1;
            navCamera.rect = new Rect(1 - navWindowSize, distY, 1, 1);
        }
        else
        {
            float distX = 1 - navWindowSize / mainCamera.aspect;
            navCamera.rect = new Rect(distX, navWindowSize - 1, 1, 1);
        }
        navCamera.orthographicSize = 2.6f / navCamera.aspect;
    }

}
