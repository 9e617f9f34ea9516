/*
 * Drives an orthographic camera from keyboard, screen-edge and mouse-drag input, or makes it trail
 * a target. Each tick CameraUpdate runs from Update or from FixedUpdate, as useFixedUpdate picks.
 * It first moves the camera: it follows targetFollow when one is set and reads manual input
 * otherwise. It then maps zoomPos to the orthographic size and clamps the position so the visible
 * area stays inside the limit rectangle. Movement happens in the x-y plane, and the camera's z is
 * kept. DoShake briefly hands the position to a DOTween shake, and Start must have run before it
 * or any update, because Start caches the transform and Camera.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;
namespace RTS_Cam
{
    [AddComponentMenu("RTS Camera")]
    [RequireComponent(typeof(Camera))]
    public class RTS_Camera : MonoBehaviour
    {

        #region 其他
        /// <summary>
        /// When true, CameraUpdate runs in FixedUpdate instead of Update; Time.deltaTime there
        /// returns the fixed step, so speeds stay per second either way.
        /// </summary>
        public bool useFixedUpdate = false;
        #endregion

        #region 移动距离
        //键盘移动速度
        public float keyboardMovementSpeed = 5f;

        //屏幕边缘移动速度
        public float screenEdgeMovementSpeed = 3f;

        //跟随速度
        public float followingSpeed = 5f;

        //视角转动速度
        public float rotationSped = 3f;

        //平移速度
        public float panningSpeed = 10f;

        //鼠标旋转速度
        public float mouseRotationSpeed = 10f;
        #endregion

        #region 地图缩放
        //相机自动计算高度选项
        public bool autoHeight = true;

        //离地高度选项
        public LayerMask groundMask = -1;

        //地图大小
        public float maxHeight = 10f;

        //离地高度
        public float minHeight = 15f;

        public float heightDampening = 5f;

        //键盘
        public float keyboardZoomingSensitivity = 2f;

        //鼠标
        public float scrollWheelZoomingSensitivity = 25f;

        //最大值
        public float maxSize = 6.7f;

        //最小值
        public float minSize = 4f;

        //中间值
        public float zoomPos = 0.5f;
        #endregion

        #region 地图边界设置
        //是否开启
        public bool limitMap = true;

        //X轴最小值
        public float limitXMin = 0.0f;

        //X轴最大值
        public float limitXMax = 30.0f;

        //Y轴最小值
        public float limitYMin = -30.0f;

        //Y轴最大值
        public float limitYMax = 0.0f;
        #endregion

        #region 方向控制
        //鼠标边缘移动选项
        public bool useScreenEdgeInput = true;

        //鼠标边缘的大小
        public float screenEdgeBorder = 5f;

        //方向键选项
        public bool useKeyboardInput = true;

        //水平轴
        public string horizontalAxis = "Horizontal";

        //垂直轴
        public string verticalAxis = "Vertical";
        #endregion

        #region 平移
        //平移选项
        public bool usePanning = true;

        //平移按钮
        public KeyCode panningKey = KeyCode.Mouse2;
        #endregion

        #region 缩放
        //按键缩放选项
        public bool useKeyboardZooming = true;

        //放大按键
        public KeyCode zoomInKey = KeyCode.E;

        //缩小按键
        public KeyCode zoomOutKey = KeyCode.Q;

        //鼠标滚轮缩放选项
        public bool useScrollwheelZooming = true;

        //缩放轴
        public string zoomingAxis = "Mouse ScrollWheel";
        #endregion

        #region  中心视点旋转
        //按键旋转选项
        public bool useKeyboardRotation = true;

        //右旋转键
        public KeyCode rotateRightKey = KeyCode.X;

        //左旋转键
        public KeyCode rotateLeftKey = KeyCode.Z;

        //鼠标旋转选项
        public bool useMouseRotation = true;

        //鼠标旋转按键
        public KeyCode mouseRotationKey = KeyCode.Mouse1;
        #endregion

        /// <summary>
        /// Cached in Start; UpdateScale writes its orthographicSize, LimitPosition reads it, and
        /// DoShake shakes it.
        /// </summary>
        private Camera mCamera;

        //坐标实例
        private Transform m_Transform;

        //设置follow 的目标物体
        public Transform targetFollow; //定义一个跟随的目标

        //偏移值
        public Vector3 targetOffset;

        /// <summary>
        /// Set by DoShake and cleared when the shake tween completes; while it is true,
        /// CameraUpdate skips following and manual movement so they do not fight the tween.
        /// </summary>
        private bool Shaking = false;

        /// <summary>
        /// 判断目标是否为空
        /// </summary>
        public bool FollowingTarget
        {
            // Uses Unity's overloaded null check, so a destroyed target also counts as none and
            // control returns to manual movement.
            get { return targetFollow != null; }

        }

        /// <summary>
        /// 键盘输入控制
        /// </summary>
        private Vector2 KeyboardInput
        {
            get { return useKeyboardInput ? new Vector2(Input.GetAxis(horizontalAxis), Input.GetAxis(verticalAxis)) : Vector2.zero; }
        }

        /// <summary>
        /// 鼠标输入控制
        /// </summary>
        private Vector2 MouseInput
        {
            // Pixel coordinates with the origin at the bottom-left of the screen; the conversion
            // from Vector3 drops z, so the value can be tested against the edge rectangles in
            // Move.
            get { return Input.mousePosition; }
        }

        /// <summary>
        /// 滚轮控制输入
        /// </summary>
        private float ScrollWheel
        {
            get
            {
                // Wheel input is ignored while the pointer is over a UI element, so scrolling a UI
                // list does not zoom the map; this needs an EventSystem in the scene, because
                // EventSystem.current is dereferenced.
                if (!EventSystem.current.IsPointerOverGameObject())
                {
                    return Input.GetAxis(zoomingAxis);
                }
                else { return 0f; }
            }
        }

        /// <summary>
        /// 移动轨迹输入轴
        /// </summary>
        private Vector2 MouseAxis
        {
            get { return new Vector2(Input.GetAxis("Mouse X"), Input.GetAxis("Mouse Y")); }
        }

        /// <summary>
        /// 移动方向矩阵
        /// </summary>
        private int ZoomDirection
        {
            get
            {
                //zoom 控制方向（true or false)
                bool zoomIn = Input.GetKey(zoomInKey);
                // Both keys or neither give 0, only zoomOutKey gives 1 and only zoomInKey gives
                // -1; UpdateScale adds this to zoomPos, so 1 widens the view.
                bool zoomOut = Input.GetKey(zoomOutKey);

                //zoomIn and zoomOut 同时按下的话值返回 0 ； fasle 返回 1 true 返回 -1
                if (zoomIn & zoomOut) return 0;
                else return (!zoomIn && zoomOut) ? 1 : (zoomIn && !zoomOut) ? -1 : 0;
            }
        }

        /// <summary>
        /// 旋转方向矩阵
        /// </summary>
        private int RotationDirection
        {
            get
            {
                //Rotation 控制方向（true or false)
                bool rotateRight = Input.GetKey(rotateRightKey); //X
                bool rotateLeft = Input.GetKey(rotateLeftKey); //Z

                if (rotateLeft & rotateRight) return 0;
                else return (rotateLeft && !rotateRight) ? -1 : (!rotateLeft && rotateRight) ? 1 : 0;
            }
        }

        #region Unity方法

        /// <summary>
        /// 初始化赋值
        /// </summary>
        private void Start()
        {
            //赋值坐标实例
            m_Transform = transform;

            // RequireComponent guarantees the Camera, so GetComponent finds one here.
            mCamera = this.GetComponent<Camera>();
        }

        /// <summary>
        /// 时间帧默认调用
        /// </summary>
        private void Update()
        {
            if (!useFixedUpdate) CameraUpdate();  //调用摄像机更新
        }

        private void FixedUpdate()
        {
            if (useFixedUpdate) CameraUpdate();
        }

        /// <summary>
        /// 调用摄像机更新
        /// </summary>
        private void CameraUpdate()
        {
            // The movement step is skipped during a shake, but zoom and clamping still run every
            // tick.
            if (!Shaking)
            {
                // Following and manual input are exclusive: with a target set, keyboard, edge and
                // pan input are all ignored.
                if (FollowingTarget) FollowTarget(); //执行跟随目标方法
                else Move(); //执行移动方法
            }

            UpdateScale(); //执行缩放方法
            // Clamping runs last so it sees both this tick's move and this tick's new orthographic
            // size.
            LimitPosition(); //执行限制方法
        }
        #endregion
        public void DoShake()
        {
            Shaking = true;
            // Shakes the camera's transform for 0.1 seconds with strength 0.2; the tween is killed
            // once done, and its completion hands movement back to CameraUpdate.
            mCamera.DOShakePosition(0.1f, 0.2f).SetAutoKill(true).OnComplete(() =>
            {
                Shaking = false;
            });
        }
        #region 自定义方法
        /// <summary>
        /// 移动方法
        /// </summary>
        private void Move()
        {
            //判断键盘是否输入
            if (useKeyboardInput)
            {
                //实例化一个Vector3
                Vector3 desiredMove = new Vector3(KeyboardInput.x, KeyboardInput.y, 0);

                // Example: an axis value of 1 at speed 5 and 0.02 seconds per frame moves the
                // camera 0.1 units this frame.
                desiredMove *= keyboardMovementSpeed; //乘以键盘移动段落
                desiredMove *= Time.deltaTime; //乘以时间控制
                // Turns the direction by the camera's yaw, then expresses that world direction in
                // local axes so that Translate in Space.Self moves along it.
                desiredMove = Quaternion.Euler(new Vector3(0, transform.eulerAngles.y, 0)) * desiredMove;
                desiredMove = m_Transform.InverseTransformDirection(desiredMove);

                m_Transform.Translate(desiredMove, Space.Self);
            }

            if (useScreenEdgeInput)
            {
                //实例化一个Vector3
                Vector3 desiredMove = new Vector3();

                #region Rect Calculations
                // Strips screenEdgeBorder pixels wide run along each screen side; the bottom and
                // left strips start at pixel 0.
                Rect leftRect = new Rect(0, 0, screenEdgeBorder, Screen.height);
                Rect rightRect = new Rect(Screen.width - screenEdgeBorder, 0, screenEdgeBorder, Screen.height);
                Rect upRect = new Rect(0, Screen.height - screenEdgeBorder, Screen.width, screenEdgeBorder);
                Rect downRect = new Rect(0, 0, Screen.width, screenEdgeBorder);
                #endregion

                // Left wins over right and top over bottom, so in a corner the move is diagonal,
                // for example (-1, 1) at the top-left.
                desiredMove.x = leftRect.Contains(MouseInput) ? -1 : rightRect.Contains(MouseInput) ? 1 : 0;
                desiredMove.y = upRect.Contains(MouseInput) ? 1 : downRect.Contains(MouseInput) ? -1 : 0;

                desiredMove *= screenEdgeMovementSpeed; //乘以屏幕边缘移动速度
                desiredMove *= Time.deltaTime; //乘以时间控制
                desiredMove = Quaternion.Euler(new Vector3(0, transform.eulerAngles.y, 0)) * desiredMove;
                desiredMove = m_Transform.InverseTransformDirection(desiredMove);

                m_Transform.Translate(desiredMove, Space.Self);
            }

            //判断平移
            if (usePanning && Input.GetKey(panningKey) && MouseAxis != Vector2.zero)
            {
                // Negated so that dragging moves the view opposite to the mouse, making the map
                // appear to follow the cursor.
                Vector3 desiredMove = new Vector3(-MouseAxis.x, -MouseAxis.y, 0);

                desiredMove *= panningSpeed; //乘以平移速度
                desiredMove *= Time.deltaTime; //乘以时间控制
                desiredMove = Quaternion.Euler(new Vector3(0, transform.eulerAngles.y, 0)) * desiredMove;
                desiredMove = m_Transform.InverseTransformDirection(desiredMove);

                m_Transform.Translate(desiredMove, Space.Self);
            }

        }

        /// <summary>
        /// 高度计算方法
        /// </summary>
        private void HeightCalculation()
        {
            float distanceToGround = DistanceToGround();

            if (useScrollwheelZooming) zoomPos += ScrollWheel * Time.deltaTime * scrollWheelZoomingSensitivity;
            if (useKeyboardZooming) zoomPos += ZoomDirection * Time.deltaTime * keyboardZoomingSensitivity;

            zoomPos = Mathf.Clamp01(zoomPos);

            float targetHeight = Mathf.Lerp(minHeight, maxHeight, zoomPos);
            float difference = 0;

            if (distanceToGround != targetHeight)
                difference = targetHeight - distanceToGround;

            m_Transform.position = Vector3.Lerp(m_Transform.position,
                new Vector3(m_Transform.position.x, m_Transform.position.y, targetHeight + difference),
                Time.deltaTime * heightDampening);

        }
        private void UpdateScale()
        {
            float distanceToGround = mCamera.orthographicSize;

            // Scrolling forward gives a positive axis value and lowers zoomPos, which zooms in;
            // example: 0.1 of wheel at 0.02 seconds per frame and sensitivity 25 lowers zoomPos by
            // 0.05.
            if (useScrollwheelZooming) zoomPos -= ScrollWheel * Time.deltaTime * scrollWheelZoomingSensitivity;
            if (useKeyboardZooming) zoomPos += ZoomDirection * Time.deltaTime * keyboardZoomingSensitivity;

            // zoomPos is kept between 0 and 1, so the size below never leaves the range from
            // minSize to maxSize.
            zoomPos = Mathf.Clamp01(zoomPos);

            // Example: zoomPos 0.5 with the default sizes 4 and 6.7 gives 4 + 2.7 × 0.5 = 5.35
            // world units of half-height.
            float targetHeight = Mathf.Lerp(minSize, maxSize, zoomPos);

            mCamera.orthographicSize = targetHeight;

        }

        /// <summary>
        /// 旋转方法
        /// </summary>
        private void Rotation()
        {
            if (useKeyboardRotation) //判断是否通过键盘控制旋转
                transform.Rotate(Vector3.up, RotationDirection * Time.deltaTime * rotationSped, Space.World); //如果是键盘旋转的话做的操作

            if (useMouseRotation && Input.GetKey(mouseRotationKey)) //如果是鼠标按键按下的情况
                m_Transform.Rotate(Vector3.up, -MouseAxis.x * Time.deltaTime * mouseRotationSpeed, Space.World);  //平滑移动旋转
        } //旋转方法

        /// <summary>
        /// 判断重置目标
        /// </summary>
        private void FollowTarget()
        {
            // Only x and y come from the target; the camera keeps its own z before the offset is
            // added.
            Vector3 targetPosition = new Vector3(
                targetFollow.position.x,
                targetFollow.position.y,
                m_Transform.position.z) + targetOffset;//目标位置
            // Closes a fixed share of the gap each frame, about 4% at 0.02 seconds per frame, so
            // the camera eases toward the target and never jumps.
            m_Transform.position = Vector3.Lerp(m_Transform.position, targetPosition, Time.deltaTime * 2.0f);//线性插值实现从原始位置到目标位置的平滑过渡
        }//跟随目标方法

        /// <summary>
        /// 限制摄像机的移动
        /// </summary>
        private void LimitPosition()
        {
            if (!limitMap) return;

            // The orthographic size is the half-height of the view, so size times this aspect
            // ratio is the half-width.
            var one = Screen.width * 1.0f / Screen.height;  //屏幕宽高比

            //中心数值
            var center = mCamera.orthographicSize * one;

            //获得x y的值
            float xMax = limitXMin + center;
            // xMax ends up as the smallest allowed camera x and xMin as the largest, each keeping
            // half the view inside the limit; example: size 5 on a 16:9 screen gives a half-width
            // of 8.89, so x is held between 8.89 and 30 - 8.89 = 21.11.
            float xMin = limitXMax - center;
            // The same for y with the half-height: at size 5 the defaults give -30 + 5 = -25 and 0
            // - 5 = -5.
            float yMax = limitYMin + mCamera.orthographicSize;
            float yMin = limitYMax - mCamera.orthographicSize;

            //返回调整后的范围值
            float posX = xMax > xMin ? 0 : Mathf.Clamp(m_Transform.position.x, xMax, xMin);
            // When the view is larger than the limit on an axis, the lower bound exceeds the upper
            // one, and that coordinate is set to 0 instead of being clamped.
            float posY = yMax > yMin ? 0 : Mathf.Clamp(m_Transform.position.y, yMax, yMin);

            m_Transform.position = new Vector3(posX, posY, m_Transform.position.z);
        }

        /// <summary>
        /// 设置物体
        /// </summary>
        /// <param name="target">输入参数 target</param>
        public void SetTarget(Transform target)
        {
            targetFollow = target;

            if (targetFollow != null)
            {
                // Example: a target 6 units from the camera's current spot gives followingSpeed 6
                // / 0.3 = 20 units per second.
                Vector3 targetPosition = new Vector3(
                targetFollow.position.x,
                targetFollow.position.y,
                m_Transform.position.z) + targetOffset;//目标位置

                //计算移动距离计算出一个移动速度
                //目标移动速度为0.3秒到达
                followingSpeed = Vector3.Distance(m_Transform.position, targetPosition) / 0.3f;
            }
        }//设置目标 

        /// <summary>
        /// 重置物体目标
        /// </summary>
        public void ResetTarget()
        {
            targetFollow = null;
        }//重置目标

        /// <summary>
        /// 距离与地面的高度计算
        /// </summary>
        /// <returns></returns>
        private float DistanceToGround()
        {
            //创建射线
            Ray ray = new Ray(m_Transform.position, Vector3.down);

            //获取的碰撞的情况与物体碰撞的情况下执行的操作
            if (Physics.Raycast(ray, out RaycastHit hit, groundMask.value))
            {
                //赋值射线
                return (hit.point - m_Transform.position).magnitude;
            }

            return 0f;
        } //计算距离地面的高度方法
        #endregion
    }
}
