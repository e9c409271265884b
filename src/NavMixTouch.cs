/*
 * Drives two immersive cameras and an overhead navigation camera from touch input, and draws where
 * the active immersive camera is looking as a mask mesh. Each frame, Update spins every immersive
 * camera by its stored rSpeed, then finds which immersive or navigation viewport holds the first
 * touch. While a touch is inside one, the mask is rebuilt, a tap on the navigation view aims the
 * camera, and drags or pinches rotate or zoom it. When the touch leaves, SingleTouchEnd eases the
 * pitch back and limits the leftover spin, using tweens whose id is the camera name. SetCameraRect
 * lays out every viewport.
 */
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;
/// <summary>
/// 混合触控,用于面罩UI类型模板。
/// </summary>
public class NavMixTouch : MonoBehaviour
{
    /// <summary>
    /// Indexed in step with the two-slot rSpeed, fov and eulerX arrays; SingleTouchEnd and
    /// SetCameraRect address slots 0 and 1 directly.
    /// </summary>
    public Camera[] immCams;
    public MeshFilter maskMF;
    public Camera navCamera;
    public Camera planeCamera;
    public Camera blCamera;
    public Camera trCamera;

    /// <summary>
    /// Scales drag pixels into degrees: 20 px moved in one frame at 60 fps gives 20 / 60 * 5 ≈ 1.67
    /// degrees.
    /// </summary>
    private float moveSpeed = 5;
    /// <summary>
    /// Zoom per immersive camera, kept between Manager.sphereFov and 90 by the pinch handling.
    /// </summary>
    private float[] fov = { 90, 90 };
    /// <summary>
    /// Pinch dead zone in pixels; smaller spread changes leave the zoom alone.
    /// </summary>
    private float ddOffset = 5;
    private float rMaxSpeed = 1;
    /// <summary>
    /// Yaw in degrees applied every frame by Update, so a released drag keeps spinning; only a new
    /// touch or OnDisable sets it to zero.
    /// </summary>
    private float[] rSpeed = new float[2];
    /// <summary>
    /// Tween targets for pitch; the tween's OnUpdate copies them onto the camera rotation.
    /// </summary>
    private float[] eulerX = new float[2];

    private Vector2 mPos;
    private Vector2 nPos;
    private Vector2 deltaPos;
    private Vector2 lastPos;
    private Vector2 oldPos0;
    private Vector2 oldPos1;
    private Vector2 newPos0;
    private Vector2 newPos1;
    /// <summary>
    /// Makes the no-touch cleanup in Update run once after contact is lost, not every idle frame.
    /// </summary>
    private bool once = true;

    /// <summary>
    /// Each side of the view rectangle gets 20 sample points, so the mask has 80 outline vertices.
    /// </summary>
    private int segment = 20;
    private Vector3[] navVertices;
    private int[] navTriangles;

    private float degree;
    private bool navTouch;

    private int camID;
    private Transform tCam;
    private Camera immCamera;

    private void Start()
    {
        // Camera 0 is the active camera until a touch selects another.
        immCamera = immCams[0];
        tCam = immCamera.transform;
        eulerX[0] = tCam.eulerAngles.x;
        eulerX[1] = immCams[1].transform.eulerAngles.x;
        OnEnable();

        // Sized from segment before any Update, which is the only path into NavMaskMesh.
        navVertices = new Vector3[segment * 4];
        navTriangles = new int[segment * 4 * 3];
    }

    public void OnEnable()
    {
        SetCameraRect();
    }

    void OnDisable()
    {
        // Stops the inertial spin; running tweens are left alone.
        rSpeed[0] = rSpeed[1] = 0;
    }

    private void Update()
    {
        for (int i = 0; i < immCams.Length; i++)
        {
            immCams[i].transform.Rotate(Vector3.down * rSpeed[i], Space.World);
        }

        navTouch = false;
        if (Input.touchCount > 0)
        {
            for (int i = 0; i < immCams.Length; i++)
            {
                // The first immersive viewport holding the touch wins. On a switch, SingleTouchEnd
                // runs before camID changes, so the old camera gets its pitch correction and spin
                // limit.
                mPos = immCams[i].ScreenToViewportPoint(Input.GetTouch(0).position);
                if (mPos.x > 0 && mPos.x < 1 && mPos.y > 0 && mPos.y < 1)
                {
                    if (camID != i)
                    {
                        SingleTouchEnd();
                    }
                    camID = i;
                    immCamera = immCams[i];
                    tCam = immCamera.transform;
                    navTouch = true;
                    once = true;
                    break;
                }
            }

            // Checked after the immersive cameras, so a touch on the navigation view keeps the
            // last chosen immersive camera as target.
            mPos = navCamera.ScreenToViewportPoint(Input.GetTouch(0).position);
            if (mPos.x > 0 && mPos.x < 1 && mPos.y > 0 && mPos.y < 1)
            {
                navTouch = true;
                once = true;
            }

        }

        if (navTouch)
        {
            NavMaskMesh();

            NavCameraTouch();

            ImmCameraTouch();
        }
        else
        {
            if (once)
            {
                // Drops the mask outline and ends the drag once the finger is no longer over any
                // handled viewport.
                maskMF.mesh.Clear();
                SingleTouchEnd();
                once = false;
            }
        }
    }


    void NavCameraTouch()
    {
        if (Input.touchCount > 0)
        {
            RaycastHit hit;
            // The ray origin must fall inside a square of half-size orthographicSize around the
            // world origin on X and Z; a hit within 10 units turns the active camera to face that
            // point.
            Ray ray = navCamera.ScreenPointToRay(Input.GetTouch(0).position);

            if (ray.origin.x > -navCamera.orthographicSize && ray.origin.x < navCamera.orthographicSize && ray.origin.z > -navCamera.orthographicSize && ray.origin.z < navCamera.orthographicSize)
            {
                if (Physics.Raycast(ray, out hit, 10))
                {
                    Quaternion q = Quaternion.LookRotation(hit.point - tCam.position);
                    tCam.rotation = q;
                }
            }
        }
    }

    void ImmCameraTouch()
    {
        #region 多设备拖拽
        // One finger drags; two fingers pinch-zoom.
        if (Input.touchCount == 1)
        {
            mPos = immCamera.ScreenToViewportPoint(Input.GetTouch(0).position);

            if (mPos.x > 0 && mPos.x < 1 && mPos.y > 0 && mPos.y < 1)
            {

                if (Input.GetTouch(0).phase == TouchPhase.Began)
                {
                    lastPos = Input.GetTouch(0).position;
                    rSpeed[camID] = 0;
                    // Tweens started in SingleTouchEnd or at a pinch's end carry the camera name as
                    // their id. Killing them here stops leftover easing from fighting the new drag.
                    DOTween.Kill(tCam.name);
                }
                else if (Input.GetTouch(0).phase == TouchPhase.Moved)
                {
                    deltaPos = Input.GetTouch(0).position - lastPos;
                    lastPos = Input.GetTouch(0).position;
                    // Stored as the spin speed, so the last frame's horizontal motion becomes the
                    // inertia after release.
                    rSpeed[camID] = Time.deltaTime * deltaPos.x * moveSpeed;
                    tCam.Rotate(Vector3.down * rSpeed[camID], Space.World);
                    // Vertical motion pitches about the camera's own right axis, while yaw uses
                    // the world axis.
                    tCam.Rotate(Vector3.right * Time.deltaTime * deltaPos.y * moveSpeed);

                    // If the camera has tipped over past straight down, the pitch is forced to 90.
                    degree = Vector3.Angle(tCam.up, Vector3.up);
                    if (degree > 90)
                    {
                        tCam.eulerAngles = new Vector3(90, tCam.eulerAngles.y, tCam.eulerAngles.z);
                    }

                    // If the camera looks above the horizon, the pitch is forced to 0, so the
                    // pitch stays between level and straight down.
                    degree = Vector3.Angle(tCam.forward, Vector3.down);
                    if (degree > 90)
                    {
                        tCam.eulerAngles = new Vector3(0, tCam.eulerAngles.y, tCam.eulerAngles.z);

                    }
                }
                else if (Input.GetTouch(0).phase == TouchPhase.Ended)
                {
                    SingleTouchEnd();
                }
            }
            else
            {
                // A finger sliding out of the viewport ends the drag as if it had lifted.
                SingleTouchEnd();
            }
        }
        else if (Input.touchCount > 1)
        {
            mPos = immCamera.ScreenToViewportPoint(Input.GetTouch(0).position);
            nPos = immCamera.ScreenToViewportPoint(Input.GetTouch(1).position);

            if (mPos.x > 0 && mPos.x < 1 && mPos.y > 0 && mPos.y < 1 && nPos.x > 0 && nPos.x < 1 && nPos.y > 0 && nPos.y < 1)
            {
                // The baseline is only taken when a finger lands, so ddValue measures the change
                // since the pinch began and zoom speeds up as the spread grows.
                if (Input.GetTouch(0).phase == TouchPhase.Began || Input.GetTouch(1).phase == TouchPhase.Began)
                {
                    oldPos0 = Input.GetTouch(0).position;
                    oldPos1 = Input.GetTouch(1).position;
                }
                if (Input.GetTouch(0).phase == TouchPhase.Moved || Input.GetTouch(1).phase == TouchPhase.Moved)
                {
                    newPos0 = Input.GetTouch(0).position;
                    newPos1 = Input.GetTouch(1).position;

                    // Example: fingers 200 px apart at the start and 260 px now give 60; at 60 fps
                    // the FOV drops by 1 degree per frame until it reaches Manager.sphereFov.
                    float ddValue = (newPos0 - newPos1).magnitude - (oldPos0 - oldPos1).magnitude;
                    if (ddValue > ddOffset) //缩小
                    {
                        fov[camID] -= Time.deltaTime * ddValue;
                        if (fov[camID] < Manager.sphereFov) fov[camID] = Manager.sphereFov;
                        immCamera.fieldOfView = fov[camID];
                    }
                    else if (ddValue < -ddOffset)  //放大
                    {
                        fov[camID] -= Time.deltaTime * ddValue;
                        if (fov[camID] > 90) fov[camID] = 90;
                        immCamera.fieldOfView = fov[camID];
                    }
                }

                // Either finger lifting applies the same pitch correction as SingleTouchEnd,
                // without the spin limit.
                if (Input.GetTouch(0).phase == TouchPhase.Ended || Input.GetTouch(1).phase == TouchPhase.Ended)
                {
                    degree = Vector3.Angle(tCam.forward, Vector3.down);
                    if (degree > 90 - fov[camID] / 2)
                    {
                        if (camID == 0)
                        {
                            eulerX[0] = immCams[0].transform.eulerAngles.x;

                            DOTween.To(() => eulerX[0], x => eulerX[0] = x, fov[0] / 2, (degree - fov[0] / 2) / (90 - fov[0] / 2) * Manager.sphereBounce)
                            .OnUpdate(() => { immCams[0].transform.eulerAngles = new Vector3(eulerX[0], immCams[0].transform.eulerAngles.y, immCams[0].transform.eulerAngles.z); }).SetId(immCams[0].name);
                        }
                        else
                        {
                            eulerX[1] = immCams[1].transform.eulerAngles.x;

                            DOTween.To(() => eulerX[1], x => eulerX[1] = x, fov[1] / 2, (degree - fov[1] / 2) / (90 - fov[1] / 2) * Manager.sphereBounce)
                            .OnUpdate(() => { immCams[1].transform.eulerAngles = new Vector3(eulerX[1], immCams[1].transform.eulerAngles.y, immCams[1].transform.eulerAngles.z); }).SetId(immCams[1].name);
                        }
                    }

                    oldPos0 = oldPos1 = Vector2.zero;
                    // Moves the drag anchor to the finger that stays, so the next one-finger move
                    // does not jump.
                    lastPos = Input.GetTouch(Input.GetTouch(0).phase == TouchPhase.Ended ? 1 : 0).position;
                }
            }
        }
        #endregion
    }

    /// <summary>
    /// A view whose top edge rises above the horizon has degree greater than 90 - fov/2. Its pitch
    /// is tweened to fov/2 over a time that grows with degree. Example: fov 90 and degree 80 give a
    /// threshold of 45 and a duration of (80 - 45) / 45 ≈ 0.78 × Manager.sphereBounce.
    /// </summary>
    private void SingleTouchEnd()
    {
        degree = Vector3.Angle(tCam.forward, Vector3.down);
        if (degree > 90 - fov[camID] / 2)
        {
            if (camID == 0)
            {
                eulerX[0] = immCams[0].transform.eulerAngles.x;

                DOTween.To(() => eulerX[0], x => eulerX[0] = x, fov[0] / 2, (degree - fov[0] / 2) / (90 - fov[0] / 2) * Manager.sphereBounce).OnUpdate(() =>
                {
                    immCams[0].transform.eulerAngles = new Vector3(eulerX[0], immCams[0].transform.eulerAngles.y, immCams[0].transform.eulerAngles.z);
                }).SetId(immCams[0].name);
            }
            else
            {
                eulerX[1] = immCams[1].transform.eulerAngles.x;
                DOTween.To(() => eulerX[1], x => eulerX[1] = x, fov[1] / 2, (degree - fov[1] / 2) / (90 - fov[1] / 2) * Manager.sphereBounce).OnUpdate(() =>
                {
                    immCams[1].transform.eulerAngles = new Vector3(eulerX[1], immCams[1].transform.eulerAngles.y, immCams[1].transform.eulerAngles.z);
                }).SetId(immCams[1].name);
            }

        }

        // A spin faster than rMaxSpeed eases to ±rMaxSpeed over one second and then keeps turning
        // at that rate; slower spins are left unchanged.
        if (rSpeed[camID] > rMaxSpeed)
        {
            if (camID == 0)
            {
                DOTween.To(() => rSpeed[0], x => rSpeed[0] = x, rMaxSpeed, 1).SetId(immCams[0].name);
            }
            else
            {
                DOTween.To(() => rSpeed[1], x => rSpeed[1] = x, rMaxSpeed, 1).SetId(immCams[1].name);
            }
        }
        else if (rSpeed[camID] < -rMaxSpeed)
        {
            if (camID == 0)
            {
                DOTween.To(() => rSpeed[0], x => rSpeed[0] = x, -rMaxSpeed, 1).SetId(immCams[0].name);
            }
            else
            {
                DOTween.To(() => rSpeed[1], x => rSpeed[1] = x, -rMaxSpeed, 1).SetId(immCams[1].name);
            }
        }
    }

    /// <summary>
    /// Returns top-left, top-right, bottom-right and bottom-left points at the given distance in
    /// front of the active camera, so consecutive indices walk the rectangle's edge. With fov 90
    /// and distance 2, height = 2 · tan 45° = 2 is the half-height, and width is that times the
    /// aspect.
    /// </summary>
    Vector3[] GetCorners(float distance)
    {
        Vector3[] corners = new Vector3[4];
        float halfFOV = (immCamera.fieldOfView * 0.5f) * Mathf.Deg2Rad;
        float aspect = immCamera.aspect;
        float height = distance * Mathf.Tan(halfFOV);
        float width = height * aspect;

        corners[0] = tCam.position - tCam.right * width;
        corners[0] += tCam.up * height;
        corners[0] += tCam.forward * distance;

        corners[1] = tCam.position + tCam.right * width;
        corners[1] += tCam.up * height;
        corners[1] += tCam.forward * distance;

        corners[3] = tCam.position - tCam.right * width;
        corners[3] -= tCam.up * height;
        corners[3] += tCam.forward * distance;

        corners[2] = tCam.position + tCam.right * width;
        corners[2] -= tCam.up * height;
        corners[2] += tCam.forward * distance;

        return corners;
    }

    void NavMaskMesh()
    {
        float fv = immCamera.fieldOfView / 2;
        Vector3[] corners;
        // When the pitch is below half the FOV, the top corners are taken as if the camera were
        // pitched down to fv, where the top edge is level, and the real rotation is then restored.
        // This keeps the top edge from pointing at the sky.
        if (tCam.eulerAngles.x < fv)
        {
            Vector3 v = tCam.eulerAngles;
            tCam.eulerAngles = new Vector3(fv, v.y, v.z);

            Vector3[] p1 = GetCorners(2);

            tCam.eulerAngles = v;
            corners = GetCorners(2);
            corners[0] = p1[0];
            corners[1] = p1[1];

        }
        else
        {
            corners = GetCorners(2);
        }

        RaycastHit hit;
        for (int v = 0; v < 4; v++)
        {
            Vector3 tempStep = (corners[(v + 1) % 4] - corners[v]) / segment;
            // Rays reach 10 units; on a miss the vertex keeps its value from an earlier frame, or
            // zero at first.
            if (Physics.Raycast(tCam.position, corners[v] - tCam.position, out hit, 10))
            {
                navVertices[v * segment] = hit.point;
            }

            for (int i = 1; i < segment; i++)
            {
                if (Physics.Raycast(tCam.position, corners[v] + tempStep * i - tCam.position, out hit, 10))
                {
                    navVertices[v * segment + i] = hit.point;
                }
            }
        }

        // Joins each outline vertex v to v+1 and to index 80 - (v+1). Example: v = 0 gives (0, 1,
        // 79) and v = 10 gives (10, 11, 69). The last triple is never written and stays (0, 0, 0).
        for (int v = 0; v < segment * 4 - 1; v++)
        {
            navTriangles[v * 3] = v;
            navTriangles[v * 3 + 1] = v + 1;
            navTriangles[v * 3 + 2] = segment * 4 - (v + 1);
        }

        if (maskMF.mesh == null)
        {
            maskMF.mesh = new Mesh();
        }
        maskMF.mesh.vertices = navVertices;
        maskMF.mesh.triangles = navTriangles;
    }

    /// <summary>
    /// Portrait example at 1080×1920: height = 1.1 × 0.5625 ≈ 0.619, y ≈ 0.191 and iHeight ≈ 0.206.
    /// The plane camera takes the lowest third of that band, the two immersive cameras stack at the
    /// right, and the border cameras fill below and above.
    /// </summary>
    void SetCameraRect()
    {
        if (Screen.width < Screen.height)
        {
            float height = 1.1f * Screen.width / Screen.height;//计算画布高
            float y = (1 - height) / 2;//计算两头偏移
            float iHeight = height / 3;//单个相机的高
            navCamera.rect = new Rect(-1 / 3f, y + iHeight, 1, height - iHeight);
            immCams[0].rect = new Rect(2 / 3f, y + iHeight * 2, 1, height - iHeight * 2);
            immCams[1].rect = new Rect(2 / 3f, y + iHeight, 1, iHeight);
            planeCamera.rect = new Rect(0, y, 1, iHeight);
            blCamera.rect = new Rect(0, 0, 1, y);
            trCamera.rect = new Rect(0, y + height, 1, 1);
        }
        else
        {
            // Landscape example at 1920×1080: width = 0.5625 and x ≈ 0.219. This centres a square
            // region with the navigation view on its left, the immersive cameras on its right, the
            // plane camera along its bottom third, and the border cameras filling the side bars.
            float width = (float)Screen.height / Screen.width;
            float x = (1 - width) / 2;
            navCamera.rect = new Rect(x, 1 / 3f, width * 2 / 3, 1);
            immCams[0].rect = new Rect(x + width * 2 / 3, 2 / 3f, width / 3, 1);
            immCams[1].rect = new Rect(x + width * 2 / 3, 1 / 3f, width / 3, 1 / 3f);
            planeCamera.rect = new Rect(x, 0, width, 1 / 3f);
            blCamera.rect = new Rect(0, 0, x, 1);
            trCamera.rect = new Rect(x + width, 0, 1, 1);
        }
    }

}
