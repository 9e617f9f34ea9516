/*
 * Helpers for a perspective camera looking along world +z. They save and restore its settings
 * through CameraConfig, back it off along z so that a target area fills the view, and convert
 * between scene points and viewport coordinates on a plane at a given z. Most of the math uses
 * visible height = distance·2·tan(fov/2). The conversions read the camera's position but not its
 * rotation.
 */
using UnityEngine;

public static class CustomCameraUtil3D
{
    /// <summary>
    /// 获取摄像机当前状态参数
    /// </summary>
    public static CameraConfig RecordCameraConfig(Camera camera)
    {
        CameraConfig config = new CameraConfig();
        config.RecordCamera(camera);
        return config;
    }

    public static void LoadCameraConfig(Camera camera, CameraConfig config)
    {
        config.SetCamera(camera);
    }


    /// <summary>
    /// 使单位框完整出现在当前正对的视野中
    /// </summary>
    /// <param name="camera">调整的摄像机</param>
    /// <param name="TargetPos">想要摄像机看向位置</param>
    /// <param name="TargetBoundSize">想要完整看到的范围大小</param>
    public static void AdjustForwardCameraToContainView(Camera camera, Vector3 TargetPos, Vector2 TargetBoundSize)
    {
        // Grows the box to the camera's aspect so that only its height has to be fitted. With a
        // 16:9 camera, a 4×4 box becomes 7.11×4 and an 8×2 box becomes 8×4.5.
        float cameraAspect = camera.aspect;/* 长宽比: 摄像机视口长宽比 */
        float viewAspect = TargetBoundSize.x / TargetBoundSize.y;/* 长宽比: 这个最小视口长宽比(刚好能看到那么大的视野) */

        /* 比较长宽阈值（这里是往大了修正）*/
        if (cameraAspect > viewAspect)/*【修正最小视口大小(包含一定外框了)】 */
        {
            TargetBoundSize.x = TargetBoundSize.y * cameraAspect;
        }
        else if (cameraAspect < viewAspect)
        {
            TargetBoundSize.y = TargetBoundSize.x / cameraAspect;
        }

        //----2、修正视角
        float cNear = camera.nearClipPlane;
        float cFar = camera.farClipPlane;
        float tangent = Mathf.Tan(camera.fieldOfView * Mathf.Deg2Rad * 0.5f);/* 为了求 s1 的长度(不妨考虑着一个开口水桶, 顶点在范围的下方, 需要计算看多远视口底部的一条线长度) */
        // s1 is the visible height on the near plane. s2 is the distance at which the visible
        // height equals the box height. For example, fov 60°, near 0.3 and height 10 give s1≈0.346
        // and s2≈8.66.
        float s1 = cNear * tangent * 2;
        float s2 = (TargetBoundSize.y / s1) * cNear;
        // Widens the clip range only as far as needed to keep the target plane at distance s2 from
        // being clipped.
        camera.nearClipPlane = Mathf.Min(s2, cNear);
        camera.farClipPlane = Mathf.Max(s2, cFar);

        //----3、，现在近似视野被设置为单位视野为宽度的区域（依然在初始视角前提下处理）
        var trans = camera.transform;
        // Backs the camera off by s2 along -z, which assumes the view axis is world z.
        trans.position = new Vector3(TargetPos.x, TargetPos.y, TargetPos.z - s2);
        trans.LookAt(TargetPos, Vector3.up);
    }

    /// <summary>
    /// 使视野定位（可以用于镜头拉远或调近时候的镜头控制）
    /// </summary>
    public static void AdjustForwardCameraToAspectView(Camera camera, Vector3 TargetCenter, Vector2 TargetBoundSize)
    {
        //----1、设置最小视野
        camera.aspect = TargetBoundSize.x / TargetBoundSize.y;

        //----2、修正视角
        float cNear = camera.nearClipPlane;
        // This is the same distance fit, but because the aspect was already forced to the box's
        // ratio, both sides of the box fill the view exactly.
        float cFar = camera.farClipPlane;
        float tangent = Mathf.Tan(camera.fieldOfView * Mathf.Deg2Rad * 0.5f);
        float s1 = cNear * tangent * 2;
        float s2 = (TargetBoundSize.y / s1) * cNear;
        camera.nearClipPlane = Mathf.Min(s2, cNear);
        camera.farClipPlane = Mathf.Max(s2, cFar);

        var trans = camera.transform;
        trans.position = new Vector3(TargetCenter.x, TargetCenter.y, TargetCenter.z - s2);
        trans.LookAt(TargetCenter, Vector3.up);
    }


    //--------------------- 使用工具函数 ---------------------//


    /// <summary>
    /// 将正朝向的摄像机视野范围转换为rect（视口矩阵），在这个rect内部，都可以一一对应到scene内某个坐标（这个可以通过其他函数来转换过去）
    /// </summary>
    /// <param name="camera">正朝向的摄像机</param>
    /// <param name="TargetCenter">想要设置的scene中位置的中心位置</param>
    /// <param name="TargetSize">想要让视口覆盖的范围（x,y分别对齐比较）</param>
    public static Rect ForwardCameraSceneRectToViewRect(Camera camera, Vector3 TargetCenter, Vector2 TargetSize)
    {
        //----计算取值
        Rect CameraRect = Rect.zero;
        var trans = camera.transform;

        var CameraPos = trans.position;

        // Depth is measured along z only. verHalf holds the full visible height and horHalf the
        // full width; for a camera at z=-10 with fov 60° and aspect 2, these are 11.55 and 23.09.
        var Depth = Mathf.Abs(TargetCenter.z - CameraPos.z);
        var verHalf = Depth * Mathf.Tan(camera.fieldOfView * Mathf.Deg2Rad * 0.5f) * 2;
        var horHalf = verHalf * camera.aspect;
        Vector2 TargetLeftBottomPos = new Vector2(CameraPos.x - horHalf * 0.5f, CameraPos.y - verHalf * 0.5f);

        //----规划取值和坐标
        CameraRect.size = new Vector2(TargetSize.x / horHalf, TargetSize.y / verHalf);
        // Normalised from the lower-left corner. In that example, an 11.55×11.55 box centred at
        // the origin gives size (0.5,1) and centre (0.5,0.5).
        Vector2 Center = new Vector2((TargetCenter.x - TargetLeftBottomPos.x) / horHalf, (TargetCenter.y - TargetLeftBottomPos.y) / verHalf);
        CameraRect.center = Center;

        return CameraRect;
    }

    /// <summary>
    /// 将视野内的一点（rect对应的），根据目标z坐标计算到scene中的位置
    /// </summary>
    /// <param name="camera">视图的摄像机</param>
    public static Vector3 ForwardCameraViewPosToScenePos(Camera camera, Vector2 ViewPoint, float TargetDepth)
    {
        var trans = camera.transform;

        var CameraPos = trans.position;

        // Inverse of the rect mapping: the offset from (0.5,0.5) is scaled by the visible width
        // and height, so (1,0.5) maps to x=11.55.
        var ViewOffset = new Vector2(ViewPoint.x - 0.5f, ViewPoint.y - 0.5f);

        var Depth = Mathf.Abs(TargetDepth - CameraPos.z);
        var verHalf = Depth * Mathf.Tan(camera.fieldOfView * Mathf.Deg2Rad * 0.5f) * 2;
        var horHalf = verHalf * camera.aspect;
        var ScaleVector = new Vector2(ViewOffset.x * horHalf, ViewOffset.y * verHalf);

        return new Vector3(CameraPos.x + ScaleVector.x, CameraPos.y + ScaleVector.y, TargetDepth);
    }

    /// <summary>
    /// 将scene中一点转换到视口对应的里面（0-1.0）
    /// </summary>
    public static Vector2 ForwardCameraScenePosToViewPoint(Camera camera, Vector3 ScenePos)
    {
        // Uses Unity's projection, so rotation is honoured here; the viewport distance in z is
        // dropped by the conversion to Vector2.
        return camera.WorldToViewportPoint(ScenePos);
    }

    /// <summary>
    /// 视口变换中一个场景单位对应的长度（在目标深度平面上进行计算）
    /// </summary>
    public static float ForwardCameraLengthSceneToScreenRatio(Camera camera, float TargetDepth)
    {
        var trans = camera.transform;

        var CameraPos = trans.position;

        var Depth = Mathf.Abs(TargetDepth - CameraPos.z);
        var verHalf = Depth * Mathf.Tan(camera.fieldOfView * Mathf.Deg2Rad * 0.5f) * 2;

        // Gives viewport height per scene unit, e.g. 1/11.55≈0.087; a TargetDepth equal to the
        // camera's z yields infinity.
        return 1 / verHalf;
    }
}
