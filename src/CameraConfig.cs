/*
 * Snapshots a camera's projection, viewport and pose into plain fields so they can be put back
 * later. RecordCamera copies these values from a camera, and SetCamera writes the same set back.
 */
using UnityEngine;

public class CameraConfig
{
    public int cullingMask;
    public float nearClipPlane;
    public float farClipPlane;
    public float fieldOfView;
    public Rect rect;
    public float depth;
    public float aspect;
    public Vector3 position;
    public Quaternion rotation;

    /// <summary>
    /// 记录摄像机参数
    /// </summary>
    public void RecordCamera(Camera camera)
    {
        aspect = camera.aspect;
        cullingMask = camera.cullingMask;

        nearClipPlane = camera.nearClipPlane;
        farClipPlane = camera.farClipPlane;
        fieldOfView = camera.fieldOfView;
        rect = camera.rect;
        depth = camera.depth;

        // The pose is stored in world space, so a camera with a parent is restored to the same
        // world placement even if the parent has moved.
        var trans = camera.transform;
        position = trans.position;
        rotation = trans.rotation;
    }

    /// <summary>
    /// 设置摄像机参数
    /// </summary>
    public void SetCamera(Camera camera)
    {
        // Assigning aspect fixes the ratio to the recorded value instead of letting it follow the
        // screen size.
        camera.aspect = aspect;
        camera.cullingMask = cullingMask;

        camera.nearClipPlane = nearClipPlane;
        camera.farClipPlane = farClipPlane;
        camera.fieldOfView = fieldOfView;
        camera.rect = rect;
        camera.depth = depth;

        var trans = camera.transform;
        trans.position = position;
        trans.rotation = rotation;
    }
}
